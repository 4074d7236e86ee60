/*
 * View model of the twin-file cleaner panel.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.ViewModels;

public partial class TwinFileCleanerPanelViewModel : TwoStepViewModelBase<TwinFileCleanerService, TwinFileCleanerConfig>
{
    [ObservableProperty] public partial List<SimpleFileInfo> DeletingJpgFiles { get; set; }

    protected override void OnInitialized() => DeletingJpgFiles = Service.DeletingFiles;

    protected override void OnReset() => DeletingJpgFiles = null;
}
