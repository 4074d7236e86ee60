/*
 * Configs of the packing and rebuild panels.
 */
using ArchiveMaster.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class PackingConfig : ObservableObject
{
    [ObservableProperty] public partial string SourceDir { get; set; }
    [ObservableProperty] public partial string TargetDir { get; set; }
    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    /// <summary>
    /// Only files whose LastWriteTime is at or after this moment are packed; the default admits any
    /// file written since the start of 1970.
    /// </summary>
    [ObservableProperty] public partial DateTime EarliestTime { get; set; } = new(1970, 1, 1);
    [ObservableProperty] public partial PackingType PackingType { get; set; }
    /// <summary>
    /// This is the most numbered packages allowed. Once the limit is reached the packing scan
    /// stops, so all newer files are left out.
    /// </summary>
    [ObservableProperty] public partial int MaxDiscCount { get; set; } = 1000;
    /// <summary>
    /// The packing service turns this into bytes by multiplying by 1024 × 1024. The default is one
    /// of the values in the view model's DiscSizes.
    /// </summary>
    [ObservableProperty] public partial int DiscSizeMB { get; set; } = 23500;
}

public partial class RebuildConfig : ObservableObject
{
    /// <summary>Disc folders separated by '|'.</summary>
    [ObservableProperty] public partial string DiscDirs { get; set; }

    [ObservableProperty] public partial string TargetDir { get; set; }
    /// <summary>
    /// This is the largest absolute gap, in seconds, allowed between a disc file's write time and
    /// the time in its list before the file is reported.
    /// </summary>
    [ObservableProperty] public partial double MaxTimeToleranceSecond { get; set; } = 3;
    [ObservableProperty] public partial bool SkipIfExisted { get; set; }
    /// <summary>
    /// When set, files are only verified, including their hashes. Nothing is written, and TargetDir
    /// may be empty.
    /// </summary>
    [ObservableProperty] public partial bool CheckOnly { get; set; }
}
