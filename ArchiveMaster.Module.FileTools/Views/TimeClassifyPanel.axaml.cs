/*
 * Code-behind for the time-grouping panel: it loads its XAML layout into the two-step base panel,
 * then finds the directory list box by name.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using ArchiveMaster.Enums;
using ArchiveMaster.Services;
using ArchiveMaster.ViewModels;
using FzLib.Avalonia.Controls;
using FzLib.Extension;

namespace ArchiveMaster.Views
{
    public class TimeClassifyPanel : TwoStepPanelBase
    {
        /// <summary>
        /// Stays null if no name scope or matching list box is found.
        /// </summary>
        internal ListBox lstDirs;

        public TimeClassifyPanel()
        {
            InitializeComponent();
        }

        public void InitializeComponent(bool loadXaml = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            lstDirs = this.FindNameScope()?.Find<ListBox>(nameof(lstDirs));
        }
    }
}
