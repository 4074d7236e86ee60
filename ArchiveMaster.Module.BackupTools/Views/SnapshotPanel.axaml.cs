/*
 * Code-behind that only loads the markup: the selected task's snapshots, bound to SelectedSnapshot.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class SnapshotPanel : UserControl
{
    public SnapshotPanel()
    {
        InitializeComponent();
    }
}
