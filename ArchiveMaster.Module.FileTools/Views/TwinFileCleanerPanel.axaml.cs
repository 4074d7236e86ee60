/*
 * Code-behind for the panel that lists same-name files of another extension for deletion; it only
 * loads its XAML layout into the two-step base panel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using ArchiveMaster.Enums;
using ArchiveMaster.Services;
using ArchiveMaster.ViewModels;
using FzLib.Avalonia.Controls;

namespace ArchiveMaster.Views
{
    public class TwinFileCleanerPanel : TwoStepPanelBase
    {
        public TwinFileCleanerPanel()
        {
            InitializeComponent();
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }
        }
    }
}
