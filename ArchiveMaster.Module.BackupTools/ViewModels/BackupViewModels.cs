/*
 * View models of the backup tasks panel and the backup manage center.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using FzLib.Avalonia.Messages;

namespace ArchiveMaster.ViewModels;

public partial class BackupTasksPanelViewModel : ObservableObject
{
    public BackupConfig Config { get; } = AppConfig.Get<BackupConfig>();

    public IList<BackupTask> Tasks => Config.Tasks;

    [ObservableProperty] public partial BackupTask SelectedTask { get; set; }

    [RelayCommand]
    private void AddTask()
    {
        Tasks.Add(new BackupTask { Name = "新任务" });
        SelectedTask = Tasks[^1];
    }

    [RelayCommand]
    private void DeleteSelectedTask() => Tasks.Remove(SelectedTask);

    [RelayCommand]
    private void Save()
    {
        AppConfig.Save();
        BackupBackgroundService.Restart(Config);
    }
}

public partial class BackupManageCenterPanelViewModel : ObservableObject
{
    private CancellationTokenSource cancellation;

    public BackupManageCenterPanelViewModel() => LoadTasks();

    public BackupConfig Config { get; } = AppConfig.Get<BackupConfig>();

    public IList<BackupTask> Tasks => Config.Tasks;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsTaskOperationEnable))]
    public partial BackupTask SelectedTask { get; set; }

    [ObservableProperty] public partial int SelectedTabIndex { get; set; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(MakeBackupCommand), nameof(CancelMakingBackupCommand), nameof(OrganizeFilesCommand))]
    public partial bool CanMakeBackup { get; set; } = true;

    [ObservableProperty] public partial BackupLogEntity LastLog { get; set; }

    [ObservableProperty] public partial List<SnapshotItem> Snapshots { get; set; }
    [ObservableProperty] public partial SnapshotItem SelectedSnapshot { get; set; }
    [ObservableProperty] public partial List<BackupFile> CreatedFiles { get; set; }
    [ObservableProperty] public partial List<BackupFile> ModifiedFiles { get; set; }
    [ObservableProperty] public partial List<BackupFile> DeletedFiles { get; set; }
    [ObservableProperty] public partial List<SimpleFileInfo> TreeFiles { get; set; }
    [ObservableProperty] public partial BackupFile SelectedFile { get; set; }
    [ObservableProperty] public partial List<BackupFile> FileHistory { get; set; }
    [ObservableProperty] public partial List<BackupLogEntity> Logs { get; set; }

    public bool IsTaskOperationEnable => SelectedTask != null;

    private BackupService Service => new(SelectedTask);

    [RelayCommand]
    private void LoadTasks()
    {
        foreach (var task in Tasks)
        {
            new BackupService(task).UpdateFigures();
        }

        SelectedTask = null;
    }

    [RelayCommand(CanExecute = nameof(CanMakeBackup))]
    private Task MakeBackupAsync(SnapshotType type) => RunAsync((task, token) =>
    {
        task.Status = BackupTaskStatus.BackingUp;
        try
        {
            new BackupService(task).MakeBackup(type, token);
            task.Status = BackupTaskStatus.Ready;
        }
        catch
        {
            task.Status = BackupTaskStatus.Error;
            throw;
        }
    });

    [RelayCommand(CanExecute = nameof(IsBackingUp))]
    private void CancelMakingBackup() => cancellation?.Cancel();

    private bool IsBackingUp() => !CanMakeBackup;

    [RelayCommand(CanExecute = nameof(CanMakeBackup))]
    private Task OrganizeFilesAsync() => RunAsync((task, _) => new BackupService(task).OrganizeFiles());

    [RelayCommand]
    private async Task SaveAsAsync(SimpleFileInfo row)
    {
        if (row is not BackupFile file || await WeakReferenceMessenger.Default.Send(new SaveFilePickerMessage("另存为", file.Name)) is not { } path)
        {
            return;
        }

        try
        {
            Service.SaveAs(file.Entity, path);
        }
        catch (Exception ex)
        {
            SelectedTask.Message = ex.Message;
        }
    }

    [RelayCommand]
    private Task CopyAsync(string text) => WeakReferenceMessenger.Default.Send(new ClipboardMessage(text)).Response;

    partial void OnSelectedTaskChanged(BackupTask value)
    {
        bool hasDir = !string.IsNullOrWhiteSpace(value?.BackupDir);
        Snapshots = hasDir ? Service.GetSnapshots() : null;
        LastLog = hasDir ? Service.GetLogs(null).LastOrDefault() : null;
    }

    partial void OnSelectedSnapshotChanged(SnapshotItem value)
    {
        var id = value?.Entity.Id ?? 0;
        CreatedFiles = value == null ? null : Service.GetChanges(id, FileRecordType.Created);
        ModifiedFiles = value == null ? null : Service.GetChanges(id, FileRecordType.Modified);
        DeletedFiles = value == null ? null : Service.GetChanges(id, FileRecordType.Deleted);
        Logs = value == null ? null : Service.GetLogs(id);
        var root = new SimpleDirInfo();
        foreach (var file in value == null ? [] : Service.GetState(id))
        {
            root.AddFile(file);
        }

        TreeFiles = value == null ? null : root.Subs;
    }

    partial void OnSelectedFileChanged(BackupFile value) =>
        FileHistory = value == null ? null : Service.GetHistory(value.Entity.RawFileRelativePath);

    /// <summary>Runs an operation of the selected task off the UI thread; its failure becomes the task's message and last log.</summary>
    private async Task RunAsync(Action<BackupTask, CancellationToken> action)
    {
        var task = SelectedTask;
        string error = null;
        CanMakeBackup = false;
        cancellation = new CancellationTokenSource();
        try
        {
            await Task.Run(() =>
            {
                // One operation at a time on a task, as the background backup takes it.
                lock (task)
                {
                    action(task, cancellation.Token);
                }
            });
        }
        catch (Exception ex)
        {
            error = ex is OperationCanceledException ? "备份已取消" : ex.Message;
        }

        CanMakeBackup = true;
        task.Message = error;
        new BackupService(task).UpdateFigures();
        OnSelectedTaskChanged(SelectedTask);
        if (error != null)
        {
            LastLog = new BackupLogEntity { Time = DateTime.Now, Type = LogType.Error, Message = error };
        }
    }
}
