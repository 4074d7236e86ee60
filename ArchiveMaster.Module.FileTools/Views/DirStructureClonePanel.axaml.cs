/*
 * Code-behind whose constructor loads the markup-defined folder pickers and result grid.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster.Views;

public partial class DirStructureClonePanel : TwoStepPanelBase
{
    public DirStructureClonePanel()
    {
        InitializeComponent();
    }
}
