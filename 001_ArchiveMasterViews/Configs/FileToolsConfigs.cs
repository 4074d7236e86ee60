/*
 * Configs of the file tools panels: what each view binds as Config.X.
 */
using ArchiveMaster.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class BatchCommandLineConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    [ObservableProperty] public partial string Program { get; set; }
    [ObservableProperty] public partial string Arguments { get; set; }
    [ObservableProperty] public partial string AutoCreateDir { get; set; }
    [ObservableProperty] public partial BatchTarget Target { get; set; }
    [ObservableProperty] public partial int Level { get; set; } = 1;
}

public partial class DirStructureCloneConfig : ObservableObject
{
    [ObservableProperty] public partial string SourceDir { get; set; }
    [ObservableProperty] public partial string TargetDir { get; set; }
    [ObservableProperty] public partial string TargetFile { get; set; }
}

public partial class DuplicateFileCleanupConfig : ObservableObject
{
    [ObservableProperty] public partial string CleaningDir { get; set; }
    [ObservableProperty] public partial string ReferenceDir { get; set; }
    [ObservableProperty] public partial string RecycleBin { get; set; }
    [ObservableProperty] public partial bool CompareName { get; set; } = true;
    [ObservableProperty] public partial bool CompareLength { get; set; } = true;
    [ObservableProperty] public partial bool CompareTime { get; set; } = true;
}

public partial class TimeClassifyConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial TimeSpan MinTimeInterval { get; set; } = TimeSpan.FromMinutes(60);
}

public partial class RepairModifiedTimeConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial int ThreadCount { get; set; } = 2;
    [ObservableProperty] public partial TimeSpan MaxDurationTolerance { get; set; } = TimeSpan.FromSeconds(1);
}

public partial class TwinFileCleanerConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial string SearchExtension { get; set; } = "dng";
    [ObservableProperty] public partial string DeletingExtension { get; set; } = "jpg";
}
