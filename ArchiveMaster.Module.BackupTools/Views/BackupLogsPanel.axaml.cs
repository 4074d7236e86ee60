/*
 * Code-behind that only loads the markup: the log records of the selected snapshot.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class BackupLogsPanel : UserControl
{
    public BackupLogsPanel()
    {
        InitializeComponent();
    }
}
