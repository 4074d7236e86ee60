/*
 * View models of the three offsite sync steps.
 */
using System.Collections.ObjectModel;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FzLib.Avalonia.Messages;

namespace ArchiveMaster.ViewModels;

public partial class Step1ViewModel() : TwoStepViewModelBase<Step1Service, OfflineSyncStep1Config>(false)
{
    /// <summary>
    /// Today's date as yyyyMMdd goes into the name offered in the save dialog.
    /// </summary>
    public string SnapshotSuggestedFileName => $"异地快照_{DateTime.Now:yyyyMMdd}.os1";

    [ObservableProperty] public partial string SelectedSyncDir { get; set; }

    /// <summary>
    /// The main window replies with the entered text, or null on cancel, which Add ignores.
    /// </summary>
    [RelayCommand]
    private async Task InputDirAsync() => Add(await WeakReferenceMessenger.Default.Send(new InputDialogMessage("备份目录")));

    [RelayCommand]
    private async Task BrowseDirAsync() => Add(await WeakReferenceMessenger.Default.Send(new FolderPickerMessage("备份目录")));

    /// <summary>
    /// Does nothing when nothing is selected, since Remove finds no match.
    /// </summary>
    [RelayCommand]
    private void RemoveSelected() => Config.SyncDirs.Remove(SelectedSyncDir);

    [RelayCommand]
    private void RemoveAll() => Config.SyncDirs.Clear();

    /// <summary>
    /// Blank entries and exact duplicates are skipped; Contains is case-sensitive, so "D:\A" and
    /// "d:\a" are both kept.
    /// </summary>
    private void Add(string dir)
    {
        if (!string.IsNullOrWhiteSpace(dir) && !Config.SyncDirs.Contains(dir))
        {
            Config.SyncDirs.Add(dir);
        }
    }
}

/// <summary>Steps 2 and 3: the sync file list and the counts under it.</summary>
public abstract partial class SyncFilesViewModelBase<TService, TConfig> : TwoStepViewModelBase<TService, TConfig>
    where TService : TwoStepServiceBase<TConfig>
    where TConfig : class, new()
{
    /// <summary>
    /// Always replaced as a whole through ShowFiles, which recomputes the counts below.
    /// </summary>
    [ObservableProperty] public partial List<SyncFileInfo> Files { get; set; }
    [ObservableProperty] public partial int AddedFileCount { get; set; }
    [ObservableProperty] public partial long AddedFileLength { get; set; }
    [ObservableProperty] public partial int ModifiedFileCount { get; set; }
    [ObservableProperty] public partial long ModifiedFileLength { get; set; }
    [ObservableProperty] public partial int MovedFileCount { get; set; }
    [ObservableProperty] public partial int DeletedFileCount { get; set; }

    /// <summary>
    /// Added and modified rows get a count and a byte total; moves and deletions only get a count.
    /// </summary>
    protected void ShowFiles(List<SyncFileInfo> files)
    {
        Files = files;
        var added = Files.Where(f => f.UpdateType == FileUpdateType.Add).ToList();
        var modified = Files.Where(f => f.UpdateType == FileUpdateType.Modify).ToList();
        (AddedFileCount, AddedFileLength) = (added.Count, added.Sum(f => f.Length));
        (ModifiedFileCount, ModifiedFileLength) = (modified.Count, modified.Sum(f => f.Length));
        MovedFileCount = Files.Count(f => f.UpdateType == FileUpdateType.Move);
        DeletedFileCount = Files.Count(f => f.UpdateType == FileUpdateType.Delete);
    }

    /// <summary>
    /// An empty list zeroes every count.
    /// </summary>
    protected override void OnReset() => ShowFiles([]);
}

public partial class Step2ViewModel : SyncFilesViewModelBase<Step2Service, OfflineSyncStep2Config>
{
    public ExportMode[] ExportModes { get; } = Enum.GetValues<ExportMode>();

    [RelayCommand]
    private async Task BrowseLocalDirAsync()
    {
        var dir = await WeakReferenceMessenger.Default.Send(new FolderPickerMessage("本地搜索目录"));
        if (dir != null)
        {
            // Appends the picked folder as a new line, so "D:\A" plus a pick of "E:\B" gives
            // "D:\A\nE:\B", the form MatchDirs splits on '\n'.
            Config.LocalDir = string.IsNullOrWhiteSpace(Config.LocalDir) ? dir : Config.LocalDir.TrimEnd() + "\n" + dir;
        }
    }

    [RelayCommand]
    private void MatchDirs()
    {
        try
        {
            // Replaces the whole collection; a failure such as a missing snapshot goes to Message
            // instead of propagating.
            Config.MatchingDirs = new ObservableCollection<LocalAndOffsiteDir>(Step2Service.MatchDirs(Config.OffsiteSnapshot, Config.LocalDir));
            Message = null;
        }
        catch (Exception ex)
        {
            Message = ex.Message;
        }
    }

    /// <summary>
    /// Shows the list the service built in InitializeAsync.
    /// </summary>
    protected override void OnInitialized() => ShowFiles(Service.Files);
}

public partial class Step3ViewModel : SyncFilesViewModelBase<Step3Service, OfflineSyncStep3Config>
{
    public DeleteMode[] DeleteModes { get; } = Enum.GetValues<DeleteMode>();

    /// <summary>
    /// Shows the manifest rows the service read, with missing patch files already unchecked.
    /// </summary>
    protected override void OnInitialized() => ShowFiles(Service.Files);
}
