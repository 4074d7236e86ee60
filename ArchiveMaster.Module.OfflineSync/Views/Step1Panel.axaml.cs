/*
 * Code-behind panel whose behaviour comes entirely from the XAML bindings loaded by
 * InitializeComponent.
 */
using ArchiveMaster.ViewModels.Module;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace ArchiveMaster.Views;

public partial class Step1Panel : TwoStepPanelBase
{
    public Step1Panel()
    {
        InitializeComponent();
    }
}
