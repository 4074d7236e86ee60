/*
 * Code-behind whose constructor only loads the panel's markup-defined layout through
 * InitializeComponent.
 */
namespace ArchiveMaster.Views;

public partial class BackupTasksPanel : PanelBase
{
    public BackupTasksPanel()
    {
        InitializeComponent();
    }
}
