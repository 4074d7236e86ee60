/*
 * Code-behind that builds the panel by loading its markup-defined layout when constructed.
 */
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace ArchiveMaster.Views;

public partial class DuplicateFileCleanupPanel : TwoStepPanelBase
{
    public DuplicateFileCleanupPanel()
    {
        this.InitializeComponent();
    }
}
