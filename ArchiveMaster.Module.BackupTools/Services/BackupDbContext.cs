/*
 * The SQLite database in a task's BackupDir: snapshots, file records and logs; created on first use.
 */
using ArchiveMaster.Models;
using Microsoft.EntityFrameworkCore;

namespace ArchiveMaster.Services;

public class BackupDbContext : DbContext
{
    public const string DbFileName = "backup.db";
    private readonly string backupDir;

    public BackupDbContext(string backupDir)
    {
        this.backupDir = backupDir;
        Database.EnsureCreated();
    }

    public DbSet<BackupSnapshotEntity> Snapshots => Set<BackupSnapshotEntity>();
    public DbSet<BackupFileEntity> Files => Set<BackupFileEntity>();
    public DbSet<BackupLogEntity> Logs => Set<BackupLogEntity>();

    protected override void OnConfiguring(DbContextOptionsBuilder options) =>
        options.UseSqlite($"Data Source={Path.Combine(backupDir, DbFileName)};Pooling=False");
}
