/*
 * A text box for one or more file or folder paths with a browse button that uses the top level's
 * StorageProvider, and an optional filter button.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Platform.Storage;

namespace ArchiveMaster.Views;

public class FilePickerTextBox : UserControl
{
    public static readonly StyledProperty<string> FileNamesProperty =
        AvaloniaProperty.Register<FilePickerTextBox, string>(nameof(FileNames), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<FilePickerType> TypeProperty =
        AvaloniaProperty.Register<FilePickerTextBox, FilePickerType>(nameof(Type));

    public static readonly StyledProperty<bool> AllowMultipleProperty =
        AvaloniaProperty.Register<FilePickerTextBox, bool>(nameof(AllowMultiple));

    public static readonly StyledProperty<string> MultipleFilesSeparatorProperty =
        AvaloniaProperty.Register<FilePickerTextBox, string>(nameof(MultipleFilesSeparator), "|");

    public static readonly StyledProperty<string> SaveFileSuggestedFileNameProperty =
        AvaloniaProperty.Register<FilePickerTextBox, string>(nameof(SaveFileSuggestedFileName));

    /// <summary>"name;*.ext;mime;" groups.</summary>
    public static readonly StyledProperty<string> StringFileTypeFilterProperty =
        AvaloniaProperty.Register<FilePickerTextBox, string>(nameof(StringFileTypeFilter));

    public static readonly StyledProperty<object> ButtonContentProperty =
        AvaloniaProperty.Register<FilePickerTextBox, object>(nameof(ButtonContent), "浏览..");

    public static readonly StyledProperty<FileFilterConfig> FilterProperty =
        AvaloniaProperty.Register<FilePickerTextBox, FileFilterConfig>(nameof(Filter), defaultBindingMode: BindingMode.TwoWay);

    public static readonly StyledProperty<bool> IsFilterButtonVisibleProperty =
        AvaloniaProperty.Register<FilePickerTextBox, bool>(nameof(IsFilterButtonVisible));

    public FilePickerTextBox()
    {
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto,Auto") };
        grid.Children.Add(new TextBox { [!TextBox.TextProperty] = this[!!FileNamesProperty] });
        var filter = new FileFilterControl
        {
            Margin = new Thickness(8, 0, 0, 0),
            [!FileFilterControl.FilterProperty] = this[!!FilterProperty],
            [!IsVisibleProperty] = this[!IsFilterButtonVisibleProperty],
        };
        Grid.SetColumn(filter, 1);
        grid.Children.Add(filter);
        var browse = new Button { Margin = new Thickness(8, 0, 0, 0), [!ContentProperty] = this[!ButtonContentProperty] };
        browse.Click += async (_, _) => await BrowseAsync();
        Grid.SetColumn(browse, 2);
        grid.Children.Add(browse);
        Content = grid;
    }

    public string FileNames { get => GetValue(FileNamesProperty); set => SetValue(FileNamesProperty, value); }
    public FilePickerType Type { get => GetValue(TypeProperty); set => SetValue(TypeProperty, value); }
    public bool AllowMultiple { get => GetValue(AllowMultipleProperty); set => SetValue(AllowMultipleProperty, value); }
    public string MultipleFilesSeparator { get => GetValue(MultipleFilesSeparatorProperty); set => SetValue(MultipleFilesSeparatorProperty, value); }
    public string SaveFileSuggestedFileName { get => GetValue(SaveFileSuggestedFileNameProperty); set => SetValue(SaveFileSuggestedFileNameProperty, value); }
    public string StringFileTypeFilter { get => GetValue(StringFileTypeFilterProperty); set => SetValue(StringFileTypeFilterProperty, value); }
    public object ButtonContent { get => GetValue(ButtonContentProperty); set => SetValue(ButtonContentProperty, value); }
    public FileFilterConfig Filter { get => GetValue(FilterProperty); set => SetValue(FilterProperty, value); }
    public bool IsFilterButtonVisible { get => GetValue(IsFilterButtonVisibleProperty); set => SetValue(IsFilterButtonVisibleProperty, value); }

    private async Task BrowseAsync()
    {
        var storage = TopLevel.GetTopLevel(this)?.StorageProvider;
        if (storage == null)
        {
            return;
        }

        IEnumerable<IStorageItem> items = Type switch
        {
            FilePickerType.OpenFolder => await storage.OpenFolderPickerAsync(new FolderPickerOpenOptions { AllowMultiple = AllowMultiple }),
            FilePickerType.OpenFile => await storage.OpenFilePickerAsync(new FilePickerOpenOptions
                { AllowMultiple = AllowMultiple, FileTypeFilter = FileTypes() }),
            _ => [await storage.SaveFilePickerAsync(new FilePickerSaveOptions
                { SuggestedFileName = SaveFileSuggestedFileName, FileTypeChoices = FileTypes() })],
        };
        var paths = items.Where(i => i != null).Select(i => i.TryGetLocalPath()).ToList();
        if (paths.Count > 0)
        {
            FileNames = string.Join(MultipleFilesSeparator, paths);
        }
    }

    private List<FilePickerFileType> FileTypes()
    {
        var parts = (StringFileTypeFilter ?? "").Split(';');
        return Enumerable.Range(0, parts.Length / 3).Select(i => new FilePickerFileType(parts[i * 3])
        {
            Patterns = parts[i * 3 + 1].Split(',', StringSplitOptions.RemoveEmptyEntries),
            MimeTypes = parts[i * 3 + 2].Split(',', StringSplitOptions.RemoveEmptyEntries),
        }).ToList();
    }
}
