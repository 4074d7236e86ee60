/*
 * Builds the panel by loading its XAML layout over the two-step base panel.
 */
using ArchiveMaster.ViewModels;
using Avalonia.Controls;

namespace ArchiveMaster.Views
{
    public partial class PhotoSlimmingPanel : TwoStepPanelBase
    {
        public PhotoSlimmingPanel() : base()
        {
            // Loads the XAML-defined config and result content; without it the panel stays empty.
            InitializeComponent();
        }
    }
}
