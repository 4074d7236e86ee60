/*
 * Code-behind whose constructor only loads the markup layout; all panel behaviour comes from
 * bindings to the view model.
 */
using ArchiveMaster.Enums;
using ArchiveMaster.ViewModels;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster.Views
{
    public partial class EncryptorPanel : TwoStepPanelBase
    {
        public EncryptorPanel()
        {
            InitializeComponent();
        }
    }
}
