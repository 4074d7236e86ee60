/*
 * Backup tasks and the manage center, run through their panels and view models.
 */
using System.Text.Json.Nodes;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Services;
using ArchiveMaster.ViewModels;
using ArchiveMaster.Views;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using CommunityToolkit.Mvvm.Messaging;
using FzLib.Avalonia.Messages;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

/// <summary>
/// Drives backups through the view models, with temporary folders for each test.
/// </summary>
public class BackupTests
{
    /// <summary>
    /// Adds a task through the tasks panel, points its source at a new folder and its backup at a
    /// subfolder of another new folder, and selects it in the manage center.
    /// </summary>
    private static (BackupManageCenterPanelViewModel, BackupTask) NewTask()
    {
        var (_, tasksVm) = Open<BackupTasksPanelViewModel>();
        tasksVm.AddTaskCommand.Execute(null);
        var task = tasksVm.SelectedTask;
        (task.SourceDir, task.BackupDir) = (NewDir(), Path.Combine(NewDir(), "backup"));
        var (_, vm) = Open<BackupManageCenterPanelViewModel>();
        vm.SelectedTask = task;
        return (vm, task);
    }

    /// <summary>
    /// Leaves out entries whose names begin with the database file name, so the count covers
    /// backed-up copies only.
    /// </summary>
    private static string[] Copies(BackupTask task) =>
        Files(task.BackupDir).Where(f => !f.StartsWith(BackupDbContext.DbFileName)).ToArray();

    [AvaloniaFact]
    public async Task FullThenIncrementRecordsChanges()
    {
        var (vm, task) = NewTask();
        task.Name = "任务" + Guid.NewGuid();
        var (_, tasksVm) = Open<BackupTasksPanelViewModel>();
        tasksVm.SaveCommand.Execute(null);
        // Reads the saved config file to check that the task was written to it.
        var saved = JsonNode.Parse(File.ReadAllText(AppConfig.FilePath))!["BackupConfig"]!["Tasks"]!.AsArray();
        Assert.Contains(saved, t => (string)t!["Name"] == task.Name && (string)t["SourceDir"] == task.SourceDir);

        Write(task.SourceDir, "a.txt", "old a");
        Write(task.SourceDir, "b.txt", "b");
        Write(task.SourceDir, "sub/c.txt", "c");
        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Full);
        Assert.Equal(3, Copies(task).Length);

        // The new content is longer and the time is a minute later, so a.txt counts as modified;
        // b.txt is deleted and d.txt is new.
        Write(task.SourceDir, "a.txt", "new a!", DateTime.Now.AddMinutes(1));
        File.Delete(Path.Combine(task.SourceDir, "b.txt"));
        Write(task.SourceDir, "d.txt", "d");
        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Increment);
        // The full backup made 3 copies and the increment adds only a.txt and d.txt, giving 5; the
        // deletion copies nothing.
        Assert.Equal(5, Copies(task).Length);
        Assert.Equal((2, 2), (task.SnapshotCount, task.ValidSnapshotCount));

        // Snapshots[0] is the increment, as the change lists below show.
        vm.SelectedSnapshot = vm.Snapshots[0];
        Assert.Equal(["d.txt"], vm.CreatedFiles.Select(f => f.Name));
        Assert.Equal(["a.txt"], vm.ModifiedFiles.Select(f => f.Name));
        Assert.Equal(["b.txt"], vm.DeletedFiles.Select(f => f.Name));
        Assert.Equal(["a.txt", "d.txt", "sub"], vm.TreeFiles.Select(f => f.Name).Order());
        Assert.Contains("新增1个文件，修改1个文件，删除1个文件", vm.Logs[^1].Message);
        var logs = new BackupLogsPanel { DataContext = vm };
        // The panel is shown in a window so its text blocks exist to search for the log time.
        new Window { Content = logs }.Show();
        Assert.Contains(logs.GetVisualDescendants().OfType<TextBlock>(), t => t.Text == vm.Logs[0].Time.ToString("yyyy-MM-dd HH:mm:ss"));

        // Snapshots[1] is the full backup, which still lists b.txt.
        vm.SelectedSnapshot = vm.Snapshots[1];
        Assert.Equal(["a.txt", "b.txt", "sub"], vm.TreeFiles.Select(f => f.Name).Order());
        await vm.SaveAsCommand.ExecuteAsync(vm.TreeFiles.Single(f => f.IsDir));
        vm.SelectedFile = (BackupFile)vm.TreeFiles.First(f => f.Name == "a.txt");
        Assert.Equal(2, vm.FileHistory.Count);
        var savedAs = Path.Combine(NewDir(), "old.txt");
        // Replies to the save dialog with a fixed path instead of a picker, and is unregistered
        // right after so no other message gets it.
        WeakReferenceMessenger.Default.Register<SaveFilePickerMessage>(this, (_, m) => m.Reply(savedAs));
        await vm.SaveAsCommand.ExecuteAsync(vm.FileHistory[0]);
        WeakReferenceMessenger.Default.UnregisterAll(this);
        // FileHistory[0] holds the full backup's version of a.txt.
        Assert.Equal("old a", File.ReadAllText(savedAs));
    }

    [AvaloniaFact]
    public async Task IncrementNeedsFullAndVirtualFullCopiesNothing()
    {
        var (vm, task) = NewTask();
        Write(task.SourceDir, "a.txt", "a");
        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Increment);
        // An increment with no full backup logs an error instead of throwing.
        Assert.Equal("不存在全量备份，无法进行增量备份", vm.LastLog.Message);

        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.VirtualFull);
        Assert.Empty(Copies(task));
        vm.SelectedSnapshot = vm.Snapshots[0];
        var virtualVersion = vm.CreatedFiles[0].Entity;
        var target = Path.Combine(NewDir(), "a.txt");
        // A virtual full backup records files without copying them, so saving its version fails
        // until a later full backup supplies a copy.
        Assert.Throws<FileNotFoundException>(() => new BackupService(task).SaveAs(virtualVersion, target));

        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Full);
        new BackupService(task).SaveAs(virtualVersion, target);
        Assert.Equal("a", File.ReadAllText(target));

        task.SourceDir = "";
        await vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Full);
        // An empty source folder reports through the task's Message and does not throw.
        Assert.Equal("需要备份的目录为空", task.Message);
    }

    [AvaloniaFact]
    public async Task CancelLeavesNoValidSnapshotAndOrganizeRemovesOrphans()
    {
        var (vm, task) = NewTask();
        Write(task.SourceDir, "a.txt", "a");
        // The backup is not awaited, so the task list reloads while it runs; the task is selected
        // again afterwards.
        var run = vm.MakeBackupCommand.ExecuteAsync(SnapshotType.Full);
        vm.LoadTasksCommand.Execute(null);
        await run;
        Assert.Equal((BackupTaskStatus.Ready, null), (task.Status, task.Message));
        vm.SelectedTask = task;
        var service = new BackupService(task);
        // A token that is already cancelled makes MakeBackup throw, and the result is a snapshot
        // that counts but is not valid: 2 in all, 1 valid.
        Assert.Throws<OperationCanceledException>(() => service.MakeBackup(SnapshotType.Full, new CancellationToken(true)));
        service.UpdateFigures();
        Assert.Equal((2, 1), (task.SnapshotCount, task.ValidSnapshotCount));

        var kept = Copies(task);
        // A file in the backup folder that no snapshot refers to; organizing must delete just this
        // one and keep every real copy.
        Write(task.BackupDir, "orphan", "left by a cancelled backup");
        await vm.OrganizeFilesCommand.ExecuteAsync(null);
        Assert.Equal(kept, Copies(task));
        Assert.StartsWith("整理文件：删除1个", vm.LastLog.Message);
    }

    [AvaloniaFact]
    public async Task WatchedChangeTriggersBackup()
    {
        var (vm, task) = NewTask();
        vm.Config.EnableBackgroundBackup = true;
        task.ByWatching = true;
        // Saving persists the watch settings for the background backup.
        Open<BackupTasksPanelViewModel>().ViewModel.SaveCommand.Execute(null);
        await vm.OrganizeFilesCommand.ExecuteAsync(null);
        for (int i = 0; i < 2000; i++)
        {
            // 2000 files of 16 << 10 = 16384 bytes each, 32,768,000 bytes in all.
            File.WriteAllBytes(Path.Combine(task.SourceDir, $"{i}.bin"), new byte[16 << 10]);
        }

        // Organizing while the background backup copies waits for it and keeps its copies.
        SpinWait.SpinUntil(() => Copies(task).Length > 0, 30000);
        await vm.OrganizeFilesCommand.ExecuteAsync(null);
        var service = new BackupService(task);
        // Polls up to 100 times at 100 ms, about 10 seconds, refreshing the figures until a valid
        // snapshot appears.
        for (int i = 0; i < 100 && task.ValidSnapshotCount == 0; i++)
        {
            await Task.Delay(100);
            service.UpdateFigures();
        }

        // Turned off before the assertions, so it is off even when one of them fails.
        vm.Config.EnableBackgroundBackup = false;
        Assert.Equal(1, task.ValidSnapshotCount);
        // All 2000 files land in one valid snapshot, and organizing during the run deleted none of
        // them.
        Assert.Equal(2000, Copies(task).Length);
    }
}
