/*
 * Base of a two-step panel's view model: loads the config, runs the service's steps off the UI
 * thread, enables the commands by state and shows a step's failure as the panel's message.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Services;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ArchiveMaster.ViewModels;

public abstract partial class TwoStepViewModelBase<TService, TConfig> : ObservableObject
    where TService : TwoStepServiceBase<TConfig>
    where TConfig : class, new()
{
    private CancellationTokenSource cancellation;

    protected TwoStepViewModelBase(bool enableInitialize = true)
    {
        Config = AppConfig.Get<TConfig>();
        EnableInitialize = enableInitialize;
    }

    public TConfig Config { get; }

    /// <summary>False for a panel that has no initialize step; its execute is always open.</summary>
    public bool EnableInitialize { get; }

    protected TService Service { get; private set; }

    [ObservableProperty] public partial string Message { get; set; }

    [ObservableProperty] public partial double Progress { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(InitializeCommand), nameof(ExecuteCommand), nameof(ResetCommand), nameof(CancelCommand))]
    public partial bool IsWorking { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ExecuteCommand))]
    public partial bool IsInitialized { get; set; }

    [RelayCommand(CanExecute = nameof(CanInitialize))]
    private async Task InitializeAsync()
    {
        OnReset();
        IsInitialized = false;
        if (await RunAsync(token => NewService().InitializeAsync(token)))
        {
            OnInitialized();
            IsInitialized = true;
        }
    }

    private bool CanInitialize() => EnableInitialize && !IsWorking;

    [RelayCommand(CanExecute = nameof(CanExecute))]
    private async Task ExecuteAsync()
    {
        var service = EnableInitialize ? Service : NewService();
        if (await RunAsync(service.ExecuteAsync))
        {
            OnExecuted();
            IsInitialized = false;
        }
    }

    private bool CanExecute() => !IsWorking && (IsInitialized || !EnableInitialize);

    [RelayCommand(CanExecute = nameof(IsNotWorking))]
    private void Reset()
    {
        IsInitialized = false;
        Message = null;
        Progress = 0;
        OnReset();
    }

    private bool IsNotWorking() => !IsWorking;

    [RelayCommand(CanExecute = nameof(IsWorking))]
    private void Cancel() => cancellation?.Cancel();

    /// <summary>The service for the next run, over the panel's config.</summary>
    protected virtual TService CreateService() => (TService)Activator.CreateInstance(typeof(TService), Config);

    /// <summary>Takes the results of a successful initialize into the view model.</summary>
    protected virtual void OnInitialized()
    {
    }

    protected virtual void OnExecuted()
    {
    }

    /// <summary>Clears the results.</summary>
    protected virtual void OnReset()
    {
    }

    private TService NewService()
    {
        Service = CreateService();
        Service.ProgressUpdate += (progress, message) => Dispatcher.UIThread.Invoke(() =>
        {
            Progress = progress ?? Progress;
            Message = message ?? Message;
        });
        return Service;
    }

    private async Task<bool> RunAsync(Func<CancellationToken, Task> step)
    {
        IsWorking = true;
        Message = null;
        Progress = 0;
        cancellation = new CancellationTokenSource();
        try
        {
            await Task.Run(() => step(cancellation.Token));
            Message ??= "完成";
            return true;
        }
        catch (OperationCanceledException)
        {
            Message = "已取消";
            return false;
        }
        catch (Exception ex)
        {
            Message = ex.Message;
            return false;
        }
        finally
        {
            IsWorking = false;
            AppConfig.Save();
        }
    }
}
