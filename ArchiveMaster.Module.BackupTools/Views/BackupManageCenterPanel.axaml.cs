/*
 * Code-behind whose constructor only builds the panel from its paired markup.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class BackupManageCenterPanel : PanelBase
{
    public BackupManageCenterPanel()
    {
        // Creates the panel's controls from the markup before the panel is used.
        InitializeComponent();
    }
}
