/*
 * Code-behind whose constructor builds the panel's controls from its markup.
 */
using Avalonia.Controls;

namespace ArchiveMaster.Views;

public partial class RepairModifiedTimePanel: TwoStepPanelBase
{
    public RepairModifiedTimePanel()
    {
        InitializeComponent();
    }
}
