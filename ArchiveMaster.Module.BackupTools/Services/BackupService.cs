/*
 * The backup engine of a task: full, virtual full and incremental snapshots, the file state as of a
 * snapshot, browsing, save-as and organizing the backup folder.
 */
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;
using FzLib.Extension;
using Microsoft.EntityFrameworkCore;

namespace ArchiveMaster.Services;

public class BackupService(BackupTask task)
{
    private BackupDbContext Open() => new(Directory.CreateDirectory(task.BackupDir).FullName);

    public void MakeBackup(SnapshotType type, CancellationToken token)
    {
        FileHelper.CheckDir(task.SourceDir, "需要备份的目录");
        if (string.IsNullOrWhiteSpace(task.BackupDir))
        {
            throw new ArgumentException("备份文件存放目录为空");
        }

        using var db = Open();
        var last = db.Snapshots.Where(s => s.IsFinished).OrderByDescending(s => s.Id).FirstOrDefault();
        if (type == SnapshotType.Increment && last == null)
        {
            throw new InvalidOperationException("不存在全量备份，无法进行增量备份");
        }

        var snapshot = new BackupSnapshotEntity { BeginTime = DateTime.Now, Type = type };
        db.Snapshots.Add(snapshot);
        Log(db, snapshot, LogType.Info, $"开始{type.GetDescription()}");
        var state = type == SnapshotType.Increment ? GetState(db, last.Id) : new Dictionary<string, BackupFileEntity>();
        var records = new List<BackupFileEntity>();
        try
        {
            foreach (var file in FileHelper.EnumerateFiles(task.SourceDir, task.Filter))
            {
                token.ThrowIfCancellationRequested();
                var path = Path.GetRelativePath(task.SourceDir, file.FullName);
                var old = state.GetValueOrDefault(path);
                state.Remove(path);
                if (old != null && old.Length == file.Length && old.Time == file.LastWriteTime)
                {
                    continue;
                }

                var record = new BackupFileEntity
                {
                    RawFileRelativePath = path, Length = file.Length, Time = file.LastWriteTime, Snapshot = snapshot,
                    Hash = FileHelper.GetSha1(file.FullName), Type = old == null ? FileRecordType.Created : FileRecordType.Modified,
                };
                if (type != SnapshotType.VirtualFull)
                {
                    record.BackupFileName = Guid.NewGuid().ToString("N");
                    File.Copy(file.FullName, Path.Combine(task.BackupDir, record.BackupFileName));
                }

                records.Add(record);
            }
        }
        catch (OperationCanceledException)
        {
            Log(db, snapshot, LogType.Warning, "备份已取消");
            db.SaveChanges();
            throw;
        }

        records.AddRange(state.Values.Select(old => new BackupFileEntity
        {
            RawFileRelativePath = old.RawFileRelativePath, Length = old.Length, Time = old.Time, Hash = old.Hash,
            Type = FileRecordType.Deleted, Snapshot = snapshot,
        }));
        db.Files.AddRange(records);
        snapshot.EndTime = DateTime.Now;
        snapshot.IsFinished = true;
        Log(db, snapshot, LogType.Info, $"备份完成：新增{records.Count(r => r.Type == FileRecordType.Created)}个文件，" +
                                        $"修改{records.Count(r => r.Type == FileRecordType.Modified)}个文件，删除{state.Count}个文件");
        db.SaveChanges();
    }

    /// <summary>Every file as of a snapshot: the last full one before it, then the increments up to it.</summary>
    public List<BackupFile> GetState(int snapshotId)
    {
        using var db = Open();
        return GetState(db, snapshotId).Values.OrderBy(f => f.RawFileRelativePath).Select(f => new BackupFile(f)).ToList();
    }

    private static Dictionary<string, BackupFileEntity> GetState(BackupDbContext db, int snapshotId)
    {
        var fullId = db.Snapshots.Where(s => s.IsFinished && s.Id <= snapshotId && s.Type != SnapshotType.Increment)
            .Max(s => (int?)s.Id) ?? 0;
        var state = new Dictionary<string, BackupFileEntity>();
        foreach (var file in db.Files.Include(f => f.Snapshot)
                     .Where(f => f.SnapshotId >= fullId && f.SnapshotId <= snapshotId).OrderBy(f => f.SnapshotId))
        {
            if (file.Type == FileRecordType.Deleted)
            {
                state.Remove(file.RawFileRelativePath);
            }
            else
            {
                state[file.RawFileRelativePath] = file;
            }
        }

        return state;
    }

    public List<SnapshotItem> GetSnapshots()
    {
        using var db = Open();
        return db.Snapshots.Where(s => s.IsFinished).OrderByDescending(s => s.Id).Select(s => new SnapshotItem
        {
            Entity = s,
            CreatedFileCount = db.Files.Count(f => f.SnapshotId == s.Id && f.Type == FileRecordType.Created),
            ModifiedFileCount = db.Files.Count(f => f.SnapshotId == s.Id && f.Type == FileRecordType.Modified),
            DeletedFileCount = db.Files.Count(f => f.SnapshotId == s.Id && f.Type == FileRecordType.Deleted),
        }).ToList();
    }

    public List<BackupFile> GetChanges(int snapshotId, FileRecordType type)
    {
        using var db = Open();
        return db.Files.Include(f => f.Snapshot).Where(f => f.SnapshotId == snapshotId && f.Type == type)
            .OrderBy(f => f.RawFileRelativePath).AsEnumerable().Select(f => new BackupFile(f)).ToList();
    }

    /// <summary>Every recorded version of a file across the valid snapshots, oldest first.</summary>
    public List<BackupFile> GetHistory(string relativePath)
    {
        using var db = Open();
        return db.Files.Include(f => f.Snapshot).Where(f => f.RawFileRelativePath == relativePath && f.Snapshot.IsFinished)
            .OrderBy(f => f.SnapshotId).AsEnumerable().Select(f => new BackupFile(f)).ToList();
    }

    public List<BackupLogEntity> GetLogs(int? snapshotId)
    {
        using var db = Open();
        return db.Logs.Where(l => snapshotId == null || l.SnapshotId == snapshotId).OrderBy(l => l.Id).ToList();
    }

    /// <summary>Writes a version's bytes; one with no copy of its own takes a backed-up file of the same hash.</summary>
    public void SaveAs(BackupFileEntity file, string path)
    {
        using var db = Open();
        var name = file.BackupFileName ?? db.Files.Where(f => f.Hash == file.Hash && f.BackupFileName != null)
            .Select(f => f.BackupFileName).FirstOrDefault() ?? throw new FileNotFoundException("没有该文件内容的备份（虚拟全量备份不复制文件）");
        File.Copy(Path.Combine(task.BackupDir, name), path, true);
    }

    /// <summary>Deletes files in BackupDir that no record refers to.</summary>
    public void OrganizeFiles()
    {
        using var db = Open();
        var used = db.Files.Where(f => f.BackupFileName != null).Select(f => f.BackupFileName).ToHashSet();
        var unused = Directory.EnumerateFiles(task.BackupDir)
            .Where(f => !Path.GetFileName(f).StartsWith(BackupDbContext.DbFileName) && !used.Contains(Path.GetFileName(f))).ToList();
        unused.ForEach(File.Delete);
        Log(db, null, LogType.Info, $"整理文件：删除{unused.Count}个未被引用的文件");
        db.SaveChanges();
    }

    public void UpdateFigures()
    {
        if (string.IsNullOrWhiteSpace(task.BackupDir) || !File.Exists(Path.Combine(task.BackupDir, BackupDbContext.DbFileName)))
        {
            (task.SnapshotCount, task.ValidSnapshotCount, task.LastBackupTime, task.LastFullBackupTime) = (0, 0, null, null);
            return;
        }

        using var db = Open();
        task.SnapshotCount = db.Snapshots.Count();
        task.ValidSnapshotCount = db.Snapshots.Count(s => s.IsFinished);
        task.LastBackupTime = db.Snapshots.Where(s => s.IsFinished).Max(s => (DateTime?)s.EndTime);
        task.LastFullBackupTime = db.Snapshots.Where(s => s.IsFinished && s.Type != SnapshotType.Increment).Max(s => (DateTime?)s.EndTime);
    }

    /// <summary>The type an automatic backup takes: a full one when none is there yet or enough increments follow it.</summary>
    public SnapshotType GetAutoBackupType()
    {
        using var db = Open();
        var types = db.Snapshots.Where(s => s.IsFinished).OrderByDescending(s => s.Id).Select(s => s.Type).ToList();
        return types.TakeWhile(t => t == SnapshotType.Increment).Count() is var increments
               && (increments == types.Count || increments >= task.MaxAutoIncrementBackupCount)
            ? task.IsDefaultVirtualBackup ? SnapshotType.VirtualFull : SnapshotType.Full
            : SnapshotType.Increment;
    }

    private static void Log(BackupDbContext db, BackupSnapshotEntity snapshot, LogType type, string message) =>
        db.Logs.Add(new BackupLogEntity { Time = DateTime.Now, Type = type, Message = message, Snapshot = snapshot });
}
