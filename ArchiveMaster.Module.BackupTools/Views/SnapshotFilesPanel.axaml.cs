/*
 * Loads the panel's markup, whose bindings carry all search and row actions.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster.Views;

public partial class SnapshotFilesPanel : UserControl
{
    public SnapshotFilesPanel()
    {
        this.InitializeComponent();
    }
}
