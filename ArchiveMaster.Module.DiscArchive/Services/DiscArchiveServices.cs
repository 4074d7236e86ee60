/*
 * Packs files into disc-sized folders with a file list each, and rebuilds or verifies the original
 * tree from those folders.
 */
using System.Text.Json;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class PackingService(PackingConfig config) : TwoStepServiceBase<PackingConfig>(config)
{
    /// <summary>
    /// Both packing and RebuildService read and write this name, so a package folder is found by
    /// it.
    /// </summary>
    public const string FileListName = "filelist.json";

    public List<DiscFilePackage> Packages { get; private set; }

    /// <summary>Fills packages oldest first up to DiscSizeMB each, at most MaxDiscCount; larger files go to package -1.</summary>
    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.SourceDir, "源目录");
        // The 1024L keeps the product in long. With the default, 23500 × 1048576 gives 24641536000
        // bytes, which would overflow int.
        long size = Config.DiscSizeMB * 1024L * 1024;
        var oversize = new DiscFilePackage { Index = -1 };
        Packages = new List<DiscFilePackage>();
        // Files are taken oldest first, so each package covers one unbroken time range, and the
        // folder name shows that range.
        foreach (var file in FileHelper.EnumerateFiles(Config.SourceDir, Config.Filter)
                     .Where(f => f.LastWriteTime >= Config.EarliestTime).OrderBy(f => f.LastWriteTime))
        {
            var row = new DiscFile(file, Config.SourceDir);
            // A file larger than a disc can never fit into a numbered package. It goes to the -1
            // package and does not count toward MaxDiscCount.
            if (file.Length > size)
            {
                oversize.Files.Add(row);
                continue;
            }

            // A package opens when none exists yet or when this file would push the last one past
            // the size. For example, with size 100, a package holding 70 and a 40-byte file starts
            // the next package. Earlier packages are never back-filled.
            if (Packages.Count == 0 || Packages[^1].TotalLength + file.Length > size)
            {
                // Hitting the limit ends the whole loop, not just this file, so every later and
                // newer file is dropped.
                if (Packages.Count == Config.MaxDiscCount)
                {
                    break;
                }

                // Indexes start at 1, which lets ExecuteAsync tell real packages from the -1
                // package.
                Packages.Add(new DiscFilePackage { Index = Packages.Count + 1 });
            }

            Packages[^1].Files.Add(row);
        }

        if (oversize.Files.Count > 0)
        {
            Packages.Add(oversize);
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(Config.TargetDir))
        {
            throw new ArgumentException("导出目录为空");
        }

        // Only checked packages with a positive Index are written; the package of oversize files
        // is never exported.
        foreach (var package in Packages.Where(p => p.IsChecked && p.Index > 0))
        {
            // The folder name comes from the index and the date span. For example, "3
            // 20200101-20200315". The package always holds at least one file here, so Min and Max
            // have input.
            var dir = Directory.CreateDirectory(Path.Combine(Config.TargetDir,
                $"{package.Index} {package.EarliestTime:yyyyMMdd}-{package.LatestTime:yyyyMMdd}")).FullName;
            // An empty list file is created before any file is copied. A source file that is
            // itself named like the list then gets a unique name rather than the list's name.
            File.Create(Path.Combine(dir, FileListName)).Dispose();
            ForEach(package.Files, file =>
            {
                // Files from different source folders land in one flat folder, so same-named files
                // get unique names. DiscName records the name actually used.
                var target = FileHelper.GetUniqueFileName(Path.Combine(dir, file.Name));
                // The hash of the source is stored in the list; the rebuild compares it in
                // CheckOnly mode.
                file.Hash = FileHelper.GetSha1(file.Path);
                if (Config.PackingType == PackingType.HardLink)
                {
                    FileHelper.CreateHardLink(target, file.Path);
                }
                else
                {
                    File.Copy(file.Path, target);
                }

                // DiscName is assigned only after the copy or link returns. The list below keeps
                // only files that have a DiscName.
                file.DiscName = Path.GetFileName(target);
            }, token);
            // The placeholder is overwritten with five fields per file, which RebuildService reads
            // back as DiscFile objects.
            File.WriteAllText(Path.Combine(dir, FileListName), JsonSerializer.Serialize(package.Files.Where(f => f.DiscName != null)
                .Select(f => new { f.DiscName, f.RelativePath, f.Length, f.Time, f.Hash })));
        }

        return Task.CompletedTask;
    }
}

public class RebuildService(RebuildConfig config) : TwoStepServiceBase<RebuildConfig>(config)
{
    public List<DiscFile> Files { get; private set; }

    public List<FileSystemTree> Tree { get; private set; }

    public List<RebuildError> Errors { get; } = new();

    public override Task InitializeAsync(CancellationToken token)
    {
        Files = new List<DiscFile>();
        // The disc folders are split on '|' with blanks and spaces dropped. A null setting gives
        // no folders and an empty Files.
        foreach (var dir in (Config.DiscDirs ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            FileHelper.CheckDir(dir, "光盘目录");
            foreach (var file in JsonSerializer.Deserialize<List<DiscFile>>(File.ReadAllText(Path.Combine(dir, PackingService.FileListName))))
            {
                (file.DiscDir, file.Path, file.Name) = (dir, file.RelativePath, Path.GetFileName(file.RelativePath));
                Files.Add(file);
            }
        }

        var root = new FileSystemTree();
        foreach (var file in Files)
        {
            var node = root;
            // Both separators are accepted. A file at the top of the tree has an empty directory
            // part, so it is added to the root.
            foreach (var part in Path.GetDirectoryName(file.RelativePath)!.Split('/', '\\', StringSplitOptions.RemoveEmptyEntries))
            {
                // An existing folder node of that name is reused, but never a file node. For
                // example, "a/b/c.txt" and "a/d.txt" share node "a".
                node = node.All.FirstOrDefault(n => n.Name == part && !n.IsFile) ?? Add(node, new FileSystemTree { Name = part });
            }

            Add(node, new FileSystemTree { Name = file.Name, File = file });
        }

        // The root has no name, so its children become the top level shown in the view.
        Tree = root.All;
        return Task.CompletedTask;

        // Add returns the child, which lets it sit on the right of ?? and be assigned to node.
        static FileSystemTree Add(FileSystemTree parent, FileSystemTree child)
        {
            parent.All.Add(child);
            return child;
        }
    }

    /// <summary>Copies each file back with its time, or with CheckOnly verifies the disc files and writes nothing.</summary>
    public override Task ExecuteAsync(CancellationToken token)
    {
        // A target folder is needed only when files are copied.
        if (!Config.CheckOnly && string.IsNullOrWhiteSpace(Config.TargetDir))
        {
            throw new ArgumentException("重建目录为空");
        }

        ForEach(Files, file =>
        {
            var source = new FileInfo(Path.Combine(file.DiscDir, file.DiscName));
            // The checks run in order and the first failure wins: existence, length, write time,
            // then the hash only in CheckOnly. For example, a 5-second gap with tolerance 3 is a
            // time error; Duration makes the gap absolute.
            var error = !source.Exists ? "光盘文件不存在"
                : source.Length != file.Length ? "文件大小不一致"
                : (source.LastWriteTime - file.Time).Duration().TotalSeconds > Config.MaxTimeToleranceSecond ? "修改时间不一致"
                : Config.CheckOnly && FileHelper.GetSha1(source.FullName) != file.Hash ? "文件哈希不一致"
                : null;
            if (error != null)
            {
                Errors.Add(new RebuildError(file, error));
                file.Error(error);
                return;
            }

            // The empty fallback matters only in CheckOnly mode, which returns on the next line.
            var target = Path.Combine(Config.TargetDir ?? "", file.RelativePath);
            // Because && binds tighter than ||, CheckOnly always returns here. Otherwise a file is
            // skipped only when SkipIfExisted is on and the target exists.
            if (Config.CheckOnly || Config.SkipIfExisted && File.Exists(target))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            // Overwriting is allowed, so an existing target is replaced when SkipIfExisted is off.
            source.CopyTo(target, true);
            // The time recorded in the list is set on the rebuilt file.
            File.SetLastWriteTime(target, file.Time);
        }, token);
        return Task.CompletedTask;
    }
}
