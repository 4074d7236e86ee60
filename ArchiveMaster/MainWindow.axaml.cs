/*
 * Lists the modules' panels, creates a chosen panel with its view model once and shows it, and
 * answers the dialog messages the view models send while the window is open.
 */
using ArchiveMaster.ViewModels.Module;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.Messaging;
using FzLib.Avalonia.Controls;
using FzLib.Avalonia.Messages;

namespace ArchiveMaster.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Keyed by PanelInfo, so each panel and its view model are made once and keep their state when
    /// the user switches away and back.
    /// </summary>
    private readonly Dictionary<PanelInfo, Control> panels = new();

    public MainWindow()
    {
        InitializeComponent();
        tree.ItemsSource = Modules;
        foreach (var module in Modules)
        {
            // Each module's optional startup hook runs once, in the order of Modules.
            module.Startup?.Invoke();
        }
    }

    /// <summary>
    /// Modules appear in the tree in this order.
    /// </summary>
    public static IReadOnlyList<ModuleInfo> Modules { get; } =
    [
        FileToolsModule.Info,
        BackupToolsModule.Info,
        OfflineSyncModule.Info,
        DiscArchiveModule.Info,
    ];

    /// <summary>Shows the panel, made with its view model the first time.</summary>
    public Control OpenPanel(PanelInfo info)
    {
        if (!panels.TryGetValue(info, out var panel))
        {
            // Both the panel and its view model are made by reflection, so each type needs a
            // public parameterless constructor.
            panel = (Control)Activator.CreateInstance(info.PanelType)!;
            panel.DataContext = Activator.CreateInstance(info.ViewModelType);
            panels[info] = panel;
        }

        content.Content = panel;
        return panel;
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        var messenger = WeakReferenceMessenger.Default;
        // Each handler replies with a task that the sending view model awaits. The window
        // registers once per message type when it opens, so it can own the dialogs.
        messenger.Register<MainWindow, FolderPickerMessage>(this, (w, m) => m.Reply(w.PickFolderAsync(m.Title)));
        messenger.Register<MainWindow, SaveFilePickerMessage>(this, (w, m) => m.Reply(w.PickSaveFileAsync(m)));
        messenger.Register<MainWindow, InputDialogMessage>(this, (w, m) => m.Reply(w.InputAsync(m.Title)));
        messenger.Register<MainWindow, ClipboardMessage>(this, (w, m) => m.Reply(w.SetClipboardAsync(m.Text)));
    }

    protected override void OnClosed(EventArgs e)
    {
        // Once closed, the window stops answering the dialog messages.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        base.OnClosed(e);
    }

    private void Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (tree.SelectedItem is PanelInfo info)
        {
            OpenPanel(info);
        }
    }

    private async Task<string> PickFolderAsync(string title)
    {
        var folders = await StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions { Title = title });
        // Gives null when the picker is cancelled, which returns an empty list, or when the folder
        // has no local path.
        return folders.FirstOrDefault()?.TryGetLocalPath();
    }

    private async Task<string> PickSaveFileAsync(SaveFilePickerMessage message)
    {
        var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            { Title = message.Title, SuggestedFileName = message.SuggestedFileName });
        return file?.TryGetLocalPath();
    }

    private async Task<string> InputAsync(string title)
    {
        var box = new TextBox();
        var dialog = new Window
        {
            Title = title,
            Width = 480,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        var ok = new Button { Content = "确定", IsDefault = true };
        // The box's text becomes the dialog result; closing the window another way yields null.
        ok.Click += (_, _) => dialog.Close(box.Text);
        dialog.Content = new StackFormItemGroup { Margin = new Avalonia.Thickness(16), Children = { new FormItem { Label = title, Content = box }, ok } };
        return await dialog.ShowDialog<string>(this);
    }

    private async Task<bool> SetClipboardAsync(string text)
    {
        // Always reports true once the text is set.
        await Clipboard!.SetTextAsync(text);
        return true;
    }
}
