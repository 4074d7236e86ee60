/*
 * Code-behind for the rebuild panel; the XAML markup defines its layout and bindings.
 */
namespace ArchiveMaster.Views
{
    public partial class RebuildPanel : TwoStepPanelBase
    {
        public RebuildPanel()
        {
            // Without this call, the panel shows none of its markup-defined controls.
            InitializeComponent();
        }
    }
}
