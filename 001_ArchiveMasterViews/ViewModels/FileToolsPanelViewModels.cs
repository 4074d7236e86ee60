/*
 * View models of the file tools panels that only take their service's results.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.ViewModels;

public partial class DirStructureClonePanelViewModel : TwoStepViewModelBase<DirStructureCloneService, DirStructureCloneConfig>
{
    [ObservableProperty] public partial List<SimpleFileInfo> TreeFiles { get; set; }

    protected override void OnInitialized() => TreeFiles = Service.Root.Subs;

    protected override void OnReset() => TreeFiles = null;
}

public partial class DuplicateFileCleanupPanelViewModel : TwoStepViewModelBase<DuplicateFileCleanupService, DuplicateFileCleanupConfig>
{
    [ObservableProperty] public partial List<SimpleDirInfo> Groups { get; set; }

    protected override void OnInitialized() => Groups = Service.Groups;

    protected override void OnReset() => Groups = null;
}

public partial class TimeClassifyPanelViewModel : TwoStepViewModelBase<TimeClassifyService, TimeClassifyConfig>
{
    [ObservableProperty] public partial List<SimpleDirInfo> SameTimePhotosDirs { get; set; }

    protected override void OnInitialized() => SameTimePhotosDirs = Service.Groups;

    protected override void OnReset() => SameTimePhotosDirs = null;
}

public partial class RepairModifiedTimePanelViewModel : TwoStepViewModelBase<RepairModifiedTimeService, RepairModifiedTimeConfig>
{
    [ObservableProperty] public partial List<ExifTimeFileInfo> Files { get; set; }

    protected override void OnInitialized() => Files = Service.Files;

    protected override void OnReset() => Files = null;
}

public partial class TwinFileCleanerPanelViewModel : TwoStepViewModelBase<TwinFileCleanerService, TwinFileCleanerConfig>
{
    [ObservableProperty] public partial List<SimpleFileInfo> DeletingJpgFiles { get; set; }

    protected override void OnInitialized() => DeletingJpgFiles = Service.DeletingFiles;

    protected override void OnReset() => DeletingJpgFiles = null;
}
