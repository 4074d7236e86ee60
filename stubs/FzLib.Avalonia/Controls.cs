/*
 * Stand-in for the outside FzLib.Avalonia library (not served by any registry): the form layout
 * controls the views use, a labelled item and its vertical and wrapping groups.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Styling;

namespace FzLib.Avalonia.Controls;

/// <summary>
/// FormItem's template puts the label in an auto-width column to the left of the content, with the
/// description on a second row under the content that stays hidden while it is empty. The stack
/// group spaces its children 8 apart, and the wrap group gives each child a 16 right and 4 bottom
/// margin.
/// </summary>
public class FormItem : ContentControl
{
    public static readonly StyledProperty<string> LabelProperty =
        AvaloniaProperty.Register<FormItem, string>(nameof(Label));

    public static readonly StyledProperty<string> DescriptionProperty =
        AvaloniaProperty.Register<FormItem, string>(nameof(Description));

    public static readonly StyledProperty<double> LabelWidthProperty =
        AvaloniaProperty.Register<FormItem, double>(nameof(LabelWidth), double.NaN);

    public FormItem()
    {
        Template = new FuncControlTemplate<FormItem>((item, _) =>
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*"), RowDefinitions = new RowDefinitions("Auto,Auto") };
            grid.Children.Add(new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 8, 0),
                [!TextBlock.TextProperty] = item[!LabelProperty],
                [!WidthProperty] = item[!LabelWidthProperty],
            });
            var presenter = new ContentPresenter
            {
                Name = "PART_ContentPresenter",
                [!ContentPresenter.ContentProperty] = item[!ContentProperty],
                [!ContentPresenter.ContentTemplateProperty] = item[!ContentTemplateProperty],
            };
            Grid.SetColumn(presenter, 1);
            grid.Children.Add(presenter);
            var description = new TextBlock
            {
                Opacity = 0.7,
                TextWrapping = global::Avalonia.Media.TextWrapping.Wrap,
                [!TextBlock.TextProperty] = item[!DescriptionProperty],
                [!IsVisibleProperty] = new Binding(nameof(Description)) { Source = item, Converter = StringConverters.IsNotNullOrEmpty },
            };
            Grid.SetRow(description, 1);
            Grid.SetColumn(description, 1);
            grid.Children.Add(description);
            return grid;
        });
    }

    public string Label
    {
        get => GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }

    public string Description
    {
        get => GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public double LabelWidth
    {
        get => GetValue(LabelWidthProperty);
        set => SetValue(LabelWidthProperty, value);
    }
}

public class StackFormItemGroup : StackPanel
{
    public StackFormItemGroup()
    {
        Spacing = 8;
    }
}

public class WrapFormItemGroup : WrapPanel
{
    public WrapFormItemGroup()
    {
        Styles.Add(new Style(x => x.OfType<WrapFormItemGroup>().Child())
        {
            Setters = { new Setter(MarginProperty, new Thickness(0, 0, 16, 4)) }
        });
    }
}
