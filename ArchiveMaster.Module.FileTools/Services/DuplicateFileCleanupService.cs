/*
 * Finds files of the cleaning folder that have matches in the reference folder and moves the
 * checked ones into the recycle folder.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class DuplicateFileCleanupService(DuplicateFileCleanupConfig config) : TwoStepServiceBase<DuplicateFileCleanupConfig>(config)
{
    /// <summary>One group per cleaning file that has matches; its Subs are the matching reference files.</summary>
    public List<SimpleDirInfo> Groups { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.CleaningDir, "待清理目录");
        FileHelper.CheckDir(Config.ReferenceDir, "参考目录");
        if (!Config.CompareName && !Config.CompareLength && !Config.CompareTime)
        {
            throw new ArgumentException("至少选择一个匹配条件");
        }

        // Reference files are grouped by the same key, so each cleaning file finds its matches
        // with one lookup.
        var references = FileHelper.EnumerateFiles(Config.ReferenceDir).ToLookup(Key);
        // Each cleaning file becomes a group of its matches, excluding itself by full path when
        // the two folders overlap. Cleaning files without matches are dropped.
        Groups = FileHelper.EnumerateFiles(Config.CleaningDir)
            .Select(file => new SimpleDirInfo(file, Config.CleaningDir)
            {
                Length = file.Length,
                Subs = references[Key(file)].Where(r => r.FullName != file.FullName)
                    .Select(r => new SimpleFileInfo(r, Config.ReferenceDir)).ToList(),
            })
            .Where(g => g.Subs.Count > 0)
            .ToList();
        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(Config.RecycleBin))
        {
            throw new ArgumentException("删除文件位置为空");
        }

        ForEach(Groups.Where(g => g.IsChecked).ToList(), group =>
        {
            // The relative path is kept under the recycle folder. A unique name keeps an earlier
            // moved file from being overwritten.
            var target = FileHelper.GetUniqueFileName(Path.Combine(Config.RecycleBin, group.RelativePath));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Move(group.Path, target);
        }, token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A part that is switched off is a constant. For example, with only CompareLength on, every
    /// pair of 1024-byte files matches.
    /// </summary>
    private (string, long, DateTime) Key(FileInfo file) => (
        Config.CompareName ? file.Name : null,
        Config.CompareLength ? file.Length : 0,
        Config.CompareTime ? file.LastWriteTime : default);
}
