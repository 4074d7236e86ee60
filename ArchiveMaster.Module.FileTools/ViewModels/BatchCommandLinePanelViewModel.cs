/*
 * View model of the batch command line panel.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ArchiveMaster.ViewModels;

public partial class BatchCommandLinePanelViewModel : TwoStepViewModelBase<BatchCommandLineService, BatchCommandLineConfig>
{
    public BatchCommandLinePanelViewModel()
    {
        // ShowLevels is computed from Config.Target, so a change to Target has to raise its change
        // notification.
        Config.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(Config.Target))
            {
                OnPropertyChanged(nameof(ShowLevels));
            }
        };
    }

    /// <summary>
    /// Depends on enum order: true for SpecialLevelFiles and any member declared after it.
    /// </summary>
    public bool ShowLevels => Config.Target >= BatchTarget.SpecialLevelFiles;

    [ObservableProperty] public partial List<BatchCommandLineFileInfo> Files { get; set; }

    [ObservableProperty] public partial string ProcessOutput { get; set; }

    /// <summary>
    /// Lets the view set the program to run from a preset value.
    /// </summary>
    [RelayCommand]
    private void SetProcess(string program) => Config.Program = program;

    protected override void OnInitialized() => Files = Service.Files;

    protected override void OnExecuted() => ProcessOutput = Service.ProcessOutput;

    /// <summary>
    /// Clears both results, so the view shows nothing from the previous run.
    /// </summary>
    protected override void OnReset()
    {
        Files = null;
        ProcessOutput = null;
    }
}
