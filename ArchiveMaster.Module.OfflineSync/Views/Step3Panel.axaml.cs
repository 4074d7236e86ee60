/*
 * Code-behind for a two-step panel; its constructor only loads the panel's markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster.Views;

public partial class Step3Panel : TwoStepPanelBase
{
    public Step3Panel()
    {
        this.InitializeComponent();
    }
}
