/*
 * Configs of the three offsite sync steps.
 */
using System.Collections.ObjectModel;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class OfflineSyncStep1Config : ObservableObject
{
    /// <summary>
    /// Path where Step1Service writes the snapshot JSON; a blank value makes step 1 throw before
    /// anything is scanned.
    /// </summary>
    [ObservableProperty] public partial string OutputFile { get; set; }
    /// <summary>
    /// Folders scanned in step 1; an empty list makes step 1 throw, and the view model's Add skips
    /// blank and duplicate entries.
    /// </summary>
    public ObservableCollection<string> SyncDirs { get; set; } = new();
}

public partial class OfflineSyncStep2Config : ObservableObject
{
    [ObservableProperty] public partial string OffsiteSnapshot { get; set; }

    /// <summary>Folders to search for the offsite folders' local copies, one a line.</summary>
    [ObservableProperty] public partial string LocalDir { get; set; }

    /// <summary>
    /// Each pair with a blank LocalDir is skipped in step 2, and every other OffsiteDir must equal
    /// a Dir in the snapshot, or the dictionary lookup throws.
    /// </summary>
    [ObservableProperty] public partial ObservableCollection<LocalAndOffsiteDir> MatchingDirs { get; set; } = new();
    [ObservableProperty] public partial string PatchDir { get; set; }
    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    [ObservableProperty] public partial ExportMode ExportMode { get; set; }
    /// <summary>
    /// Seconds two timestamps may differ in either direction and still count as equal; with 3,
    /// times 2 seconds apart are unchanged and 5 seconds apart are modified.
    /// </summary>
    [ObservableProperty] public partial int MaxTimeToleranceSecond { get; set; } = 3;
    [ObservableProperty] public partial bool CheckMoveIgnoreFileName { get; set; }
}

public partial class OfflineSyncStep3Config : ObservableObject
{
    [ObservableProperty] public partial string PatchDir { get; set; }
    [ObservableProperty] public partial DeleteMode DeleteMode { get; set; } = DeleteMode.MoveToDeletedFolder;
    /// <summary>
    /// Folder inside each offsite folder that receives removed files; step 1 leaves it out of the
    /// snapshot.
    /// </summary>
    [ObservableProperty] public partial string DeleteDir { get; set; } = "异地备份已删除文件";
}
