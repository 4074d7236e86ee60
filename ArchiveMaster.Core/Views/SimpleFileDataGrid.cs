/*
 * A DataGrid of file rows with built-in columns (checked, status, name, path, length, time) that
 * ColumnXxxIndex places among the XAML-declared columns (declared column i stands at i; -1 hides),
 * and a footer with the row count under the grid.
 */
using System.Collections;
using ArchiveMaster.Converters;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;

namespace ArchiveMaster.Views;

public class SimpleFileDataGrid : DataGrid
{
    public static readonly StyledProperty<double> ColumnIsCheckedIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnIsCheckedIndex), -0.6);

    public static readonly StyledProperty<double> ColumnStatusIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnStatusIndex), -0.5);

    public static readonly StyledProperty<double> ColumnNameIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnNameIndex), -0.4);

    public static readonly StyledProperty<double> ColumnPathIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnPathIndex), -0.3);

    public static readonly StyledProperty<double> ColumnLengthIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnLengthIndex), -0.2);

    public static readonly StyledProperty<double> ColumnTimeIndexProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, double>(nameof(ColumnTimeIndex), -0.1);

    public static readonly StyledProperty<string> ColumnNameHeaderProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, string>(nameof(ColumnNameHeader), "文件名");

    public static readonly StyledProperty<string> ColumnPathHeaderProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, string>(nameof(ColumnPathHeader), "路径");

    public static readonly StyledProperty<bool> ShowCountProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, bool>(nameof(ShowCount), true);

    public static readonly StyledProperty<object> FooterProperty =
        AvaloniaProperty.Register<SimpleFileDataGrid, object>(nameof(Footer));

    public SimpleFileDataGrid()
    {
        AutoGenerateColumns = false;
        CanUserReorderColumns = true;
    }

    public double ColumnIsCheckedIndex { get => GetValue(ColumnIsCheckedIndexProperty); set => SetValue(ColumnIsCheckedIndexProperty, value); }
    public double ColumnStatusIndex { get => GetValue(ColumnStatusIndexProperty); set => SetValue(ColumnStatusIndexProperty, value); }
    public double ColumnNameIndex { get => GetValue(ColumnNameIndexProperty); set => SetValue(ColumnNameIndexProperty, value); }
    public double ColumnPathIndex { get => GetValue(ColumnPathIndexProperty); set => SetValue(ColumnPathIndexProperty, value); }
    public double ColumnLengthIndex { get => GetValue(ColumnLengthIndexProperty); set => SetValue(ColumnLengthIndexProperty, value); }
    public double ColumnTimeIndex { get => GetValue(ColumnTimeIndexProperty); set => SetValue(ColumnTimeIndexProperty, value); }
    public string ColumnNameHeader { get => GetValue(ColumnNameHeaderProperty); set => SetValue(ColumnNameHeaderProperty, value); }
    public string ColumnPathHeader { get => GetValue(ColumnPathHeaderProperty); set => SetValue(ColumnPathHeaderProperty, value); }
    public bool ShowCount { get => GetValue(ShowCountProperty); set => SetValue(ShowCountProperty, value); }
    public object Footer { get => GetValue(FooterProperty); set => SetValue(FooterProperty, value); }

    protected override Type StyleKeyOverride => typeof(DataGrid);

    protected override void OnInitialized()
    {
        base.OnInitialized();
        var columns = Columns.Select((c, i) => (Key: (double)i, BuiltIn: 1, Column: c)).ToList();
        (double Index, Func<DataGridColumn> Create)[] builtIns =
        [
            (ColumnIsCheckedIndex, () => Template("IsChecked", "", () => new CheckBox
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                [!ToggleButton.IsCheckedProperty] = new Binding("IsChecked"),
            })),
            (ColumnStatusIndex, () => Text("状态", "Status", new DescriptionConverter())),
            (ColumnNameIndex, CreateNameColumn),
            (ColumnPathIndex, () => Text(ColumnPathHeader, "RelativePath")),
            (ColumnLengthIndex, CreateLengthColumn),
            (ColumnTimeIndex, () => Text("修改时间", "Time", new DateTimeConverter())),
        ];
        columns.AddRange(builtIns.Where(b => b.Index != -1).Select(b => (b.Index, 0, b.Create())));
        Columns.Clear();
        foreach (var column in columns.OrderBy(c => c.Key).ThenBy(c => c.BuiltIn))
        {
            Columns.Add(column.Column);
        }
    }

    /// <summary>Puts the footer (its content, then the row count) under the grid.</summary>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        if (e.NameScope.Find<Border>("DataGridBorder") is not { Child: { } grid } border)
        {
            return;
        }

        border.Child = null;
        var footer = new StackPanel { Margin = new Thickness(8, 4) };
        footer.Children.Add(new ContentControl { [!ContentControl.ContentProperty] = this[!FooterProperty] });
        footer.Children.Add(new TextBlock
        {
            [!TextBlock.TextProperty] = new Binding("ItemsSource.Count") { Source = this, StringFormat = "共{0}项" },
            [!IsVisibleProperty] = this[!ShowCountProperty],
        });
        DockPanel.SetDock(footer, Dock.Bottom);
        border.Child = new DockPanel { Children = { footer, grid } };
    }

    protected virtual DataGridColumn CreateNameColumn() => Text(ColumnNameHeader, "Name");

    protected virtual DataGridColumn CreateLengthColumn() =>
        Text("大小", "Length", new FileLength2StringConverter());

    /// <summary>A read-only text column; its binding is one-way, as the grid would make it two-way.</summary>
    protected static DataGridColumn Text(string header, string path, IValueConverter converter = null) =>
        new DataGridTextColumn
        {
            Header = header,
            Binding = new Binding(path, BindingMode.OneWay) { Converter = converter },
            IsReadOnly = true,
        };

    protected static DataGridColumn Template(string sortPath, string header, Func<Control> build) =>
        new DataGridTemplateColumn
        {
            Header = header,
            SortMemberPath = sortPath,
            CellTemplate = new FuncDataTemplate<object>((_, _) => build()),
        };
}
