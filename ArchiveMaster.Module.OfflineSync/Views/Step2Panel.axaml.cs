/*
 * Code-behind whose constructor builds this two-step panel from its paired XAML markup.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class Step2Panel : TwoStepPanelBase
{
    public Step2Panel()
    {
        InitializeComponent();
    }
}
