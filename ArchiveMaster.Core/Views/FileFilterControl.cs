/*
 * A button that opens an editor of a FileFilterConfig: wildcards or regex, file names to include
 * and exclude, folder names to exclude, one pattern a line.
 */
using ArchiveMaster.Configs;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace ArchiveMaster.Views;

public class FileFilterControl : UserControl
{
    public static readonly StyledProperty<FileFilterConfig> FilterProperty =
        AvaloniaProperty.Register<FileFilterControl, FileFilterConfig>(nameof(Filter), defaultBindingMode: BindingMode.TwoWay);

    public FileFilterControl()
    {
        var editor = new StackPanel { Spacing = 8, Width = 320, [!DataContextProperty] = this[!FilterProperty] };
        editor.Children.Add(new CheckBox { Content = "使用正则表达式", [!CheckBox.IsCheckedProperty] = new Binding("UseRegex") });
        foreach (var (path, watermark) in new[]
                 {
                     ("IncludeFiles", "包含的文件名（一行一项，空为全部）"),
                     ("ExcludeFiles", "排除的文件名（一行一项）"),
                     ("ExcludeFolders", "排除的文件夹名（一行一项）"),
                 })
        {
            editor.Children.Add(new TextBox
            {
                AcceptsReturn = true,
                MinHeight = 64,
                Watermark = watermark,
                [!TextBox.TextProperty] = new Binding(path),
            });
        }

        Content = new Button { Content = "筛选..", Flyout = new Flyout { Content = editor } };
    }

    public FileFilterConfig Filter
    {
        get => GetValue(FilterProperty);
        set => SetValue(FilterProperty, value);
    }
}
