/*
 * The backup task, the records its SQLite database keeps, and the rows the panels show.
 */
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

public partial class BackupTask : ObservableObject
{
    [ObservableProperty] public partial string Name { get; set; }
    [ObservableProperty] public partial string SourceDir { get; set; }
    [ObservableProperty] public partial string BackupDir { get; set; }
    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    [ObservableProperty] public partial bool ByTimeInterval { get; set; }
    [ObservableProperty] public partial TimeSpan TimeInterval { get; set; } = TimeSpan.FromHours(1);
    [ObservableProperty] public partial int MaxAutoIncrementBackupCount { get; set; } = 10;
    [ObservableProperty] public partial bool IsDefaultVirtualBackup { get; set; }
    [ObservableProperty] public partial bool ByWatching { get; set; }
    [JsonIgnore] [ObservableProperty] public partial BackupTaskStatus Status { get; set; }
    [JsonIgnore] [ObservableProperty] public partial int SnapshotCount { get; set; }
    [JsonIgnore] [ObservableProperty] public partial int ValidSnapshotCount { get; set; }
    [JsonIgnore] [ObservableProperty] public partial DateTime? LastBackupTime { get; set; }
    [JsonIgnore] [ObservableProperty] public partial DateTime? LastFullBackupTime { get; set; }
    [JsonIgnore] [ObservableProperty] public partial string Message { get; set; }
}

public partial class BackupConfig : ObservableObject
{
    [ObservableProperty] public partial bool EnableBackgroundBackup { get; set; }
    public ObservableCollection<BackupTask> Tasks { get; set; } = new();
}

/// <summary>A snapshot; one that is not finished (cancelled or failed) is not valid.</summary>
public class BackupSnapshotEntity
{
    public int Id { get; set; }
    public DateTime BeginTime { get; set; }
    public DateTime EndTime { get; set; }
    public SnapshotType Type { get; set; }
    public bool IsFinished { get; set; }
}

public class BackupFileEntity
{
    public int Id { get; set; }
    public string RawFileRelativePath { get; set; }

    /// <summary>The copy's name in BackupDir; null for a deleted file or a virtual full backup.</summary>
    public string BackupFileName { get; set; }

    public long Length { get; set; }
    public DateTime Time { get; set; }
    public string Hash { get; set; }
    public FileRecordType Type { get; set; }
    public int SnapshotId { get; set; }
    public BackupSnapshotEntity Snapshot { get; set; }
}

public class BackupLogEntity
{
    public int Id { get; set; }
    public DateTime Time { get; set; }
    public LogType Type { get; set; }
    public string Message { get; set; }
    public int? SnapshotId { get; set; }
    public BackupSnapshotEntity Snapshot { get; set; }
}

public class SnapshotItem
{
    public BackupSnapshotEntity Entity { get; init; }
    public DateTime BeginTime => Entity.BeginTime;
    public DateTime EndTime => Entity.EndTime;
    public SnapshotType Type => Entity.Type;
    public int CreatedFileCount { get; init; }
    public int ModifiedFileCount { get; init; }
    public int DeletedFileCount { get; init; }
}

/// <summary>A recorded file version as a file row; Path is the source file's relative path.</summary>
public class BackupFile : SimpleFileInfo
{
    public BackupFile(BackupFileEntity entity)
    {
        Entity = entity;
        Name = System.IO.Path.GetFileName(entity.RawFileRelativePath);
        Path = RelativePath = entity.RawFileRelativePath;
        Length = entity.Length;
        Time = entity.Time;
    }

    public BackupFileEntity Entity { get; }
}
