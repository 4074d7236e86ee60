/*
 * Code-behind for the packing panel; its constructor only loads the markup layout.
 */
using ArchiveMaster.Enums;
using ArchiveMaster.ViewModels;
using CommunityToolkit.Mvvm.Messaging;

namespace ArchiveMaster.Views;
public partial class PackingPanel : TwoStepPanelBase
{
    public PackingPanel()
    {
        // Builds the markup's controls and bindings; without it the panel stays empty.
        InitializeComponent();
    }
}
