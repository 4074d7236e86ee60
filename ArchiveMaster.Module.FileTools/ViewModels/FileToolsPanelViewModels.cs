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

    /// <summary>
    /// Only the top-level entries of the service's Root are bound.
    /// </summary>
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

    /// <summary>
    /// The service's Groups are exposed under the name the view binds to.
    /// </summary>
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

    /// <summary>
    /// The service's DeletingFiles are exposed under the property name the view binds to.
    /// </summary>
    protected override void OnInitialized() => DeletingJpgFiles = Service.DeletingFiles;

    protected override void OnReset() => DeletingJpgFiles = null;
}

public partial class PhotoSlimmingPanelViewModel : TwoStepViewModelBase<PhotoSlimmingService, PhotoSlimmingConfig>
{
    [ObservableProperty] public partial SlimmingFilesInfo CopyFiles { get; set; }
    [ObservableProperty] public partial SlimmingFilesInfo CompressFiles { get; set; }
    [ObservableProperty] public partial SlimmingFilesInfo DeleteFiles { get; set; }
    [ObservableProperty] public partial List<string> ErrorMessages { get; set; }

    /// <summary>
    /// All three lists are set together from the same service instance.
    /// </summary>
    protected override void OnInitialized() =>
        (CopyFiles, CompressFiles, DeleteFiles) = (Service.CopyFiles, Service.CompressFiles, Service.DeleteFiles);

    /// <summary>
    /// Takes a copy, so later additions to the service's list do not appear in the bound list.
    /// </summary>
    protected override void OnExecuted() => ErrorMessages = Service.ErrorMessages.ToList();

    protected override void OnReset() => (CopyFiles, CompressFiles, DeleteFiles, ErrorMessages) = (null, null, null, null);
}

public partial class RenamePanelViewModel : TwoStepViewModelBase<RenameService, RenameConfig>
{
    /// <summary>
    /// The full result list. Files shows either this list or its matched subset.
    /// </summary>
    private List<RenameFileInfo> allFiles;

    [ObservableProperty] public partial List<RenameFileInfo> Files { get; set; }
    [ObservableProperty] public partial bool ShowMatchedOnly { get; set; }
    [ObservableProperty] public partial int TotalCount { get; set; }
    [ObservableProperty] public partial int MatchedCount { get; set; }

    /// <summary>
    /// Before initialization allFiles is null, so Files also becomes null.
    /// </summary>
    partial void OnShowMatchedOnlyChanged(bool value) => Files = value ? allFiles?.Where(f => f.IsMatched).ToList() : allFiles;

    protected override void OnInitialized()
    {
        allFiles = Service.Files;
        (TotalCount, MatchedCount) = (allFiles.Count, allFiles.Count(f => f.IsMatched));
        // Applies the current filter to the new results, since the setting may not change and so
        // would not run the handler itself.
        OnShowMatchedOnlyChanged(ShowMatchedOnly);
    }

    /// <summary>
    /// Counts return to 0 together with the cleared lists.
    /// </summary>
    protected override void OnReset() => (allFiles, Files, TotalCount, MatchedCount) = (null, null, 0, 0);
}
