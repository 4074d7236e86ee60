/*
 * View models of the packing and rebuild panels.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ArchiveMaster.ViewModels;

public partial class DiscArchiveViewModel : TwoStepViewModelBase<PackingService, PackingConfig>
{
    /// <summary>Sizes in MB of common discs: CD, DVD, DVD DL, BD, BD DL, BDXL.</summary>
    public int[] DiscSizes { get; } = [700, 4480, 8140, 23500, 47500, 95500];

    /// <summary>
    /// This holds the same list instance as Service.Packages, so IsChecked changes made in the
    /// panel decide which packages ExecuteAsync writes.
    /// </summary>
    [ObservableProperty] public partial List<DiscFilePackage> DiscFilePackages { get; set; }
    [ObservableProperty] public partial DiscFilePackage SelectedPackage { get; set; }

    [RelayCommand]
    private void SetDiscSize(int size) => Config.DiscSizeMB = size;

    [RelayCommand]
    private void SelectAll() => DiscFilePackages?.ForEach(p => p.IsChecked = true);

    [RelayCommand]
    private void SelectNone() => DiscFilePackages?.ForEach(p => p.IsChecked = false);

    /// <summary>
    /// This takes the packages once the service's initialize step has filled them.
    /// </summary>
    protected override void OnInitialized() => DiscFilePackages = Service.Packages;

    /// <summary>
    /// Both are cleared so the view shows no stale packages or selection.
    /// </summary>
    protected override void OnReset() => (DiscFilePackages, SelectedPackage) = (null, null);
}

public partial class RebuildPanelViewModel : TwoStepViewModelBase<RebuildService, RebuildConfig>
{
    [ObservableProperty] public partial List<FileSystemTree> FileTree { get; set; }
    [ObservableProperty] public partial List<RebuildError> RebuildErrors { get; set; }

    protected override void OnInitialized() => FileTree = Service.Tree;

    /// <summary>
    /// This exposes the service's error list instance after a run.
    /// </summary>
    protected override void OnExecuted() => RebuildErrors = Service.Errors;

    protected override void OnReset() => (FileTree, RebuildErrors) = (null, null);
}
