/*
 * Base of every panel: a header row with RightTopContent at its right, above PanelContent.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace ArchiveMaster.Views;

public class PanelBase : UserControl
{
    public static readonly StyledProperty<object> PanelContentProperty =
        AvaloniaProperty.Register<PanelBase, object>(nameof(PanelContent));

    public static readonly StyledProperty<object> RightTopContentProperty =
        AvaloniaProperty.Register<PanelBase, object>(nameof(RightTopContent));

    public PanelBase()
    {
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,8,*"), Margin = new Thickness(8) };
        grid.Children.Add(new ContentControl
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            [!ContentProperty] = this[!RightTopContentProperty],
        });
        var content = new ContentControl { [!ContentProperty] = this[!PanelContentProperty] };
        Grid.SetRow(content, 2);
        grid.Children.Add(content);
        Content = grid;
    }

    public object PanelContent
    {
        get => GetValue(PanelContentProperty);
        set => SetValue(PanelContentProperty, value);
    }

    public object RightTopContent
    {
        get => GetValue(RightTopContentProperty);
        set => SetValue(RightTopContentProperty, value);
    }
}
