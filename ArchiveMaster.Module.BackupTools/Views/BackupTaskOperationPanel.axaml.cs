/*
 * Code-behind that only loads the panel's markup; its buttons and text bind to whatever data
 * context the panel receives.
 */
using ArchiveMaster.Enums;
using Avalonia.Controls;
using Avalonia.Threading;
using FzLib.Avalonia.Messages;

namespace ArchiveMaster.Views;

public partial class BackupTaskOperationPanel : UserControl
{
    public BackupTaskOperationPanel()
    {
        InitializeComponent();
    }

}
