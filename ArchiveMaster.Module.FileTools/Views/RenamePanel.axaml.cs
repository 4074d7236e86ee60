/*
 * Loads the rename screen's XAML layout into this panel when it is constructed.
 */
using System.Diagnostics.CodeAnalysis;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster.Views;

public class RenamePanel : TwoStepPanelBase
{
    public RenamePanel()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Passing false leaves the panel without its XAML content.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
