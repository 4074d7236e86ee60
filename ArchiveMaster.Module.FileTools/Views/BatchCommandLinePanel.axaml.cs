/*
 * Code-behind whose only work is loading the panel's paired XAML layout.
 */
namespace ArchiveMaster.Views;

public partial class BatchCommandLinePanel : TwoStepPanelBase
{
    public BatchCommandLinePanel()
    {
        InitializeComponent();
    }
}
