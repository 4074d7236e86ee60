/*
 * Rows of the offsite sync steps: a folder pair, a snapshot folder, and a file difference.
 */
using ArchiveMaster.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

public partial class LocalAndOffsiteDir : ObservableObject
{
    [ObservableProperty] public partial string OffsiteDir { get; set; }
    [ObservableProperty] public partial string LocalDir { get; set; }
}

/// <summary>One offsite folder in the .os1 snapshot file, with its files.</summary>
public record OffsiteSnapshotDir(string Dir, List<SimpleFileInfo> Files);

/// <summary>A difference; RelativePath is under OffsiteDir, and it is also a row of the patch manifest.</summary>
public partial class SyncFileInfo : SimpleFileInfo
{
    public SyncFileInfo()
    {
    }

    public SyncFileInfo(FileInfo file, string topDir) : base(file, topDir)
    {
    }

    [ObservableProperty] public partial string OffsiteDir { get; set; }
    [ObservableProperty] public partial string TempName { get; set; }
    [ObservableProperty] public partial string OldRelativePath { get; set; }
    [ObservableProperty] public partial FileUpdateType UpdateType { get; set; }
}
