/*
 * Base of a two-step panel: its configs, a button row (initialize, execute, reset, cancel) bound to
 * the view model's commands, a progress bar and message, then the results.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Metadata;

namespace ArchiveMaster.Views;

public class TwoStepPanelBase : PanelBase
{
    public static readonly StyledProperty<object> ConfigsContentProperty =
        AvaloniaProperty.Register<TwoStepPanelBase, object>(nameof(ConfigsContent));

    public static readonly StyledProperty<object> ResultsContentProperty =
        AvaloniaProperty.Register<TwoStepPanelBase, object>(nameof(ResultsContent));

    public static readonly StyledProperty<object> InitializeButtonContentProperty =
        AvaloniaProperty.Register<TwoStepPanelBase, object>(nameof(InitializeButtonContent), "初始化");

    public static readonly StyledProperty<object> ExecuteButtonContentProperty =
        AvaloniaProperty.Register<TwoStepPanelBase, object>(nameof(ExecuteButtonContent), "执行");

    public TwoStepPanelBase()
    {
        var grid = new Grid { RowDefinitions = new RowDefinitions("Auto,8,Auto,8,Auto,Auto,8,*") };
        Add(grid, new ContentControl { [!ContentProperty] = this[!ConfigsContentProperty] }, 0);
        var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        buttons.Children.Add(new Button
        {
            [!ContentProperty] = this[!InitializeButtonContentProperty],
            [!Button.CommandProperty] = new Binding("InitializeCommand"),
            [!IsVisibleProperty] = new Binding("EnableInitialize"),
        });
        buttons.Children.Add(new Button
        {
            [!ContentProperty] = this[!ExecuteButtonContentProperty],
            [!Button.CommandProperty] = new Binding("ExecuteCommand"),
        });
        buttons.Children.Add(new Button { Content = "重置", [!Button.CommandProperty] = new Binding("ResetCommand") });
        buttons.Children.Add(new Button { Content = "取消", [!Button.CommandProperty] = new Binding("CancelCommand") });
        Add(grid, buttons, 2);
        Add(grid, new ProgressBar
        {
            Maximum = 1,
            [!ProgressBar.ValueProperty] = new Binding("Progress"),
            [!IsVisibleProperty] = new Binding("IsWorking"),
        }, 4);
        Add(grid, new SelectableTextBlock { TextWrapping = TextWrapping.Wrap, [!TextBlock.TextProperty] = new Binding("Message") }, 5);
        Add(grid, new ContentControl { [!ContentProperty] = this[!ResultsContentProperty] }, 7);
        PanelContent = grid;
    }

    [Content]
    public object ConfigsContent
    {
        get => GetValue(ConfigsContentProperty);
        set => SetValue(ConfigsContentProperty, value);
    }

    public object ResultsContent
    {
        get => GetValue(ResultsContentProperty);
        set => SetValue(ResultsContentProperty, value);
    }

    public object InitializeButtonContent
    {
        get => GetValue(InitializeButtonContentProperty);
        set => SetValue(InitializeButtonContentProperty, value);
    }

    public object ExecuteButtonContent
    {
        get => GetValue(ExecuteButtonContentProperty);
        set => SetValue(ExecuteButtonContentProperty, value);
    }

    private static void Add(Grid grid, Control control, int row)
    {
        Grid.SetRow(control, row);
        grid.Children.Add(control);
    }
}
