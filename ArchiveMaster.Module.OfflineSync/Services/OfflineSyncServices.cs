/*
 * The three offsite sync steps: record the offsite folders, export a patch of the local changes,
 * apply the patch offsite.
 */
using System.Text;
using System.Text.Json;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

/// <summary>
/// Writes the snapshot, which is the relative file list of each sync folder as JSON, and
/// ReadSnapshot in step 2 reads it back.
/// </summary>
public class Step1Service(OfflineSyncStep1Config config) : TwoStepServiceBase<OfflineSyncStep1Config>(config)
{
    public override Task ExecuteAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(Config.OutputFile) || Config.SyncDirs.Count == 0)
        {
            throw new ArgumentException("未设置保存位置或备份目录");
        }

        // Step 3 runs on this side with its own config and keeps deleted files in this folder of each synced folder.
        var deleteDir = AppConfig.Get<OfflineSyncStep3Config>().DeleteDir + Path.DirectorySeparatorChar;
        var dirs = Config.SyncDirs.Select(dir =>
        {
            FileHelper.CheckDir(dir, "备份目录");
            // The separator appended to deleteDir means only files inside the deleted-files folder
            // are dropped, not a file whose name merely begins with that folder's name.
            return new OffsiteSnapshotDir(dir, FileHelper.EnumerateFiles(dir).Select(f => new SimpleFileInfo(f, dir))
                .Where(f => !f.RelativePath.StartsWith(deleteDir)).ToList());
        }).ToList();
        // Overwrites any existing file at OutputFile.
        File.WriteAllText(Config.OutputFile, JsonSerializer.Serialize(dirs));
        return Task.CompletedTask;
    }
}

public class Step2Service(OfflineSyncStep2Config config) : TwoStepServiceBase<OfflineSyncStep2Config>(config)
{
    /// <summary>
    /// Step3Service looks for the manifest under this same name in the patch folder.
    /// </summary>
    public const string ManifestFileName = "patch.json";

    /// <summary>
    /// Null until InitializeAsync runs; ExecuteAsync reads it.
    /// </summary>
    public List<SyncFileInfo> Files { get; private set; }

    public static List<OffsiteSnapshotDir> ReadSnapshot(string file) =>
        File.Exists(file) ? JsonSerializer.Deserialize<List<OffsiteSnapshotDir>>(File.ReadAllText(file))
            : throw new FileNotFoundException("异地快照文件不存在");

    /// <summary>Pairs each offsite folder with the first local folder of the same name under the search folders.</summary>
    public static List<LocalAndOffsiteDir> MatchDirs(string snapshotFile, string searchDirs)
    {
        // Each line is trimmed, and blank or missing folders are dropped; each root is listed
        // before all of its subfolders, so a match on a root wins over a deeper one.
        var locals = (searchDirs ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Where(Directory.Exists)
            .SelectMany(d => new[] { d }.Concat(Directory.EnumerateDirectories(d, "*", SearchOption.AllDirectories))).ToList();
        // Matches are by last folder name only, after trailing slashes are trimmed, and compared
        // case-sensitively: offsite "D:\Photos\" pairs with local "E:\bak\Photos". With no match,
        // LocalDir is null and step 2 skips the pair.
        return ReadSnapshot(snapshotFile).Select(s => new LocalAndOffsiteDir
        {
            OffsiteDir = s.Dir,
            LocalDir = locals.FirstOrDefault(l => Path.GetFileName(l.TrimEnd('/', '\\')) == Path.GetFileName(s.Dir.TrimEnd('/', '\\'))),
        }).ToList();
    }

    public override Task InitializeAsync(CancellationToken token)
    {
        // Throws if the snapshot lists the same Dir twice.
        var snapshot = ReadSnapshot(Config.OffsiteSnapshot).ToDictionary(s => s.Dir);
        var tolerance = TimeSpan.FromSeconds(Config.MaxTimeToleranceSecond);
        Files = new List<SyncFileInfo>();
        foreach (var pair in Config.MatchingDirs.Where(p => !string.IsNullOrWhiteSpace(p.LocalDir)))
        {
            FileHelper.CheckDir(pair.LocalDir, "本地目录");
            // The offsite list passes the same filter as the local scan, so filtered-out files are
            // not reported as deletions; entries left after the loop are missing locally.
            var offsite = snapshot[pair.OffsiteDir].Files.Where(f => Config.Filter.IsMatched(f.RelativePath)).ToDictionary(f => f.RelativePath);
            var added = new List<SyncFileInfo>();
            foreach (var file in FileHelper.EnumerateFiles(pair.LocalDir, Config.Filter))
            {
                var row = new SyncFileInfo(file, pair.LocalDir) { OffsiteDir = pair.OffsiteDir };
                // Remove both tests for the file and consumes the offsite entry; unmatched local
                // files wait in added so the deletion pass can turn them into moves.
                if (!offsite.Remove(row.RelativePath, out var old))
                {
                    row.UpdateType = FileUpdateType.Add;
                    added.Add(row);
                }
                else if (old.Length != row.Length || (old.Time - row.Time).Duration() > tolerance)
                {
                    // A file that matches in length and within tolerance in time gets no row at
                    // all.
                    row.UpdateType = FileUpdateType.Modify;
                    Files.Add(row);
                }
            }

            foreach (var deleted in offsite.Values)
            {
                // A file still marked Add can claim only one deletion, because claiming it changes
                // its type. Length must be equal, time within tolerance and the name equal unless
                // CheckMoveIgnoreFileName; the first candidate in scan order wins.
                var moved = added.FirstOrDefault(a => a.UpdateType == FileUpdateType.Add && a.Length == deleted.Length && (a.Time - deleted.Time).Duration() <= tolerance
                                                      && (Config.CheckMoveIgnoreFileName || a.Name == deleted.Name));
                if (moved != null)
                {
                    (moved.UpdateType, moved.OldRelativePath) = (FileUpdateType.Move, deleted.RelativePath);
                    continue;
                }

                // The deletion row is built from the snapshot, so Path points into the offsite
                // folder and not the local one.
                var row = new SyncFileInfo { OffsiteDir = pair.OffsiteDir, UpdateType = FileUpdateType.Delete };
                (row.Name, row.Path, row.RelativePath, row.Length, row.Time) =
                    (deleted.Name, Path.Combine(pair.OffsiteDir, deleted.RelativePath), deleted.RelativePath, deleted.Length, deleted.Time);
                Files.Add(row);
            }

            // Within each pair the list holds modifications and deletions first, then the added
            // and moved rows.
            Files.AddRange(added);
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(Config.PatchDir))
        {
            throw new ArgumentException("导出补丁目录为空");
        }

        Directory.CreateDirectory(Config.PatchDir);
        // Only checked rows are exported, and only they go into the manifest.
        var rows = Files.Where(f => f.IsChecked).ToList();
        // chcp 65001 switches cmd to the UTF-8 code page, matching the UTF-8 that
        // File.WriteAllText writes by default, so non-ASCII paths survive.
        var (bat, ps1) = (new StringBuilder("chcp 65001\r\n"), new StringBuilder());
        // Only added and modified rows carry content; move and delete rows keep a null TempName,
        // which step 3 uses to skip its patch-file check.
        ForEach(rows.Where(f => f.UpdateType is FileUpdateType.Add or FileUpdateType.Modify).ToList(), file =>
        {
            // A random 32-hex-digit name keeps same-named files from different folders apart; the
            // manifest maps it back to RelativePath.
            file.TempName = Guid.NewGuid().ToString("N");
            var target = Path.Combine(Config.PatchDir, file.TempName);
            switch (Config.ExportMode)
            {
                case ExportMode.Copy:
                    File.Copy(file.Path, target);
                    break;
                case ExportMode.HardLink:
                    FileHelper.CreateHardLink(target, file.Path);
                    break;
                case ExportMode.PreferHardLink:
                    try
                    {
                        FileHelper.CreateHardLink(target, file.Path);
                    }
                    catch (IOException)
                    {
                        File.Copy(file.Path, target);
                    }

                    break;
                // Script mode copies nothing now. %~dp0 and $PSScriptRoot resolve to the script's
                // own folder, and doubling ' escapes it inside a PowerShell literal.
                default:
                    bat.Append($"copy /Y \"{file.Path}\" \"%~dp0{file.TempName}\"\r\n");
                    ps1.Append($"Copy-Item -LiteralPath '{file.Path.Replace("'", "''")}' -Destination (Join-Path $PSScriptRoot '{file.TempName}') -Force\r\n");
                    break;
            }
        }, token);
        if (Config.ExportMode == ExportMode.Script)
        {
            File.WriteAllText(Path.Combine(Config.PatchDir, "复制补丁文件.bat"), bat.ToString());
            // Encoding.UTF8 writes a byte order mark, so Windows PowerShell reads the non-ASCII
            // paths as UTF-8.
            File.WriteAllText(Path.Combine(Config.PatchDir, "复制补丁文件.ps1"), ps1.ToString(), Encoding.UTF8);
        }

        // Written after the copies so each content row's TempName is filled in.
        File.WriteAllText(Path.Combine(Config.PatchDir, ManifestFileName), JsonSerializer.Serialize(rows));
        return Task.CompletedTask;
    }
}

public class Step3Service(OfflineSyncStep3Config config) : TwoStepServiceBase<OfflineSyncStep3Config>(config)
{
    public List<SyncFileInfo> Files { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.PatchDir, "本地补丁目录");
        var manifest = Path.Combine(Config.PatchDir, Step2Service.ManifestFileName);
        Files = File.Exists(manifest)
            ? JsonSerializer.Deserialize<List<SyncFileInfo>>(File.ReadAllText(manifest))
            : throw new FileNotFoundException("补丁目录中没有补丁清单");
        foreach (var file in Files)
        {
            // For added and modified rows the manifest Path is the local source, so the target
            // path is rebuilt inside the offsite folder.
            file.Path = Path.Combine(file.OffsiteDir, file.RelativePath);
            // Rows whose patch file is missing are unchecked and marked, so ExecuteAsync skips
            // them.
            if (file.TempName != null && !File.Exists(Path.Combine(Config.PatchDir, file.TempName)))
            {
                file.IsChecked = false;
                file.Error("补丁文件不存在");
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>Moves and deletions first, then added and modified files copied into place with their times.</summary>
    public override Task ExecuteAsync(CancellationToken token)
    {
        // Moves run first, then deletions, then copies, and OrderBy keeps manifest order within
        // each group. If a.txt moved to b/a.txt and a new a.txt was added, the move frees a.txt
        // before the copy needs it.
        ForEach(Files.Where(f => f.IsChecked).OrderBy(f => f.UpdateType switch
        {
            FileUpdateType.Move => 0,
            FileUpdateType.Delete => 1,
            _ => 2,
        }).ToList(), file =>
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file.Path)!);
            switch (file.UpdateType)
            {
                case FileUpdateType.Move:
                    // File.Move throws if the destination already exists.
                    File.Move(Path.Combine(file.OffsiteDir, file.OldRelativePath), file.Path);
                    break;
                case FileUpdateType.Delete:
                    Remove(file);
                    break;
                default:
                    // File.Copy without overwrite throws on an existing target, so the old version
                    // is removed first, following DeleteMode.
                    if (File.Exists(file.Path))
                    {
                        Remove(file);
                    }

                    File.Copy(Path.Combine(Config.PatchDir, file.TempName), file.Path);
                    // Taking the local file's time means the next snapshot compares equal in step
                    // 2 within the tolerance.
                    File.SetLastWriteTime(file.Path, file.Time);
                    break;
            }
        }, token);
        return Task.CompletedTask;
    }

    private void Remove(SyncFileInfo file)
    {
        if (Config.DeleteMode == DeleteMode.MoveToDeletedFolder)
        {
            // Keeps the relative layout under DeleteDir: RelativePath 2020\a.jpg in D:\Photos goes
            // to D:\Photos\DeleteDir\2020\a.jpg before GetUniqueFileName; step 1 leaves this
            // folder out of snapshots.
            var target = FileHelper.GetUniqueFileName(Path.Combine(file.OffsiteDir, Config.DeleteDir, file.RelativePath));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Move(file.Path, target);
        }
        else
        {
            File.Delete(file.Path);
        }
    }
}
