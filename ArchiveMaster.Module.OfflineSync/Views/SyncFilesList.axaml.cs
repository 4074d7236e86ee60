/*
 * Code-behind for the pending-changes grid, whose columns, details and footer come from its
 * markup.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class SyncFilesList : SimpleFileDataGrid
{
    public SyncFilesList()
    {
        // Loads the markup that defines this grid's contents.
        InitializeComponent();
    }
}
