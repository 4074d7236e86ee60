/*
 * Backs up by itself while EnableBackgroundBackup is on: each ByTimeInterval task every TimeInterval,
 * each ByWatching task shortly after a change in its SourceDir.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;

namespace ArchiveMaster.Services;

public static class BackupBackgroundService
{
    private static readonly TimeSpan WatchDelay = TimeSpan.FromSeconds(2);
    private static readonly List<IDisposable> running = new();
    private static bool initialized;

    /// <summary>Starts now when the switch is on, and follows the switch from then on.</summary>
    public static void Initialize()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;
        var config = AppConfig.Get<BackupConfig>();
        config.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(BackupConfig.EnableBackgroundBackup))
            {
                Restart(config);
            }
        };
        Restart(config);
    }

    public static void Restart(BackupConfig config)
    {
        lock (running)
        {
            running.ForEach(r => r.Dispose());
            running.Clear();
            if (!config.EnableBackgroundBackup)
            {
                return;
            }

            foreach (var task in config.Tasks)
            {
                if (task.ByTimeInterval && task.TimeInterval > TimeSpan.Zero)
                {
                    running.Add(new Timer(_ => Backup(task), null, task.TimeInterval, task.TimeInterval));
                }

                if (task.ByWatching && Directory.Exists(task.SourceDir))
                {
                    var delay = new Timer(_ => Backup(task));
                    var watcher = new FileSystemWatcher(task.SourceDir) { IncludeSubdirectories = true };
                    FileSystemEventHandler changed = (_, _) => delay.Change(WatchDelay, Timeout.InfiniteTimeSpan);
                    watcher.Created += changed;
                    watcher.Changed += changed;
                    watcher.Deleted += changed;
                    watcher.Renamed += (s, e) => changed(s, e);
                    watcher.EnableRaisingEvents = true;
                    running.Add(watcher);
                    running.Add(delay);
                }
            }
        }
    }

    private static void Backup(BackupTask task)
    {
        lock (task)
        {
            var service = new BackupService(task);
            try
            {
                task.Status = BackupTaskStatus.BackingUp;
                service.MakeBackup(service.GetAutoBackupType(), CancellationToken.None);
                (task.Status, task.Message) = (BackupTaskStatus.Ready, null);
            }
            catch (Exception ex)
            {
                (task.Status, task.Message) = (BackupTaskStatus.Error, ex.Message);
            }

            service.UpdateFigures();
        }
    }
}
