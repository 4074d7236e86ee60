/*
 * Finds files of the deleting extension that have a same-name twin of the search extension in the
 * same folder, and deletes the checked ones.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class TwinFileCleanerService(TwinFileCleanerConfig config) : TwoStepServiceBase<TwinFileCleanerConfig>(config)
{
    public List<SimpleFileInfo> DeletingFiles { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.Dir, "目录");
        var files = FileHelper.EnumerateFiles(Config.Dir).ToList();
        // The key is folder plus name without extension, so twins must share both folder and base
        // name.
        var twins = files.Where(f => HasExtension(f, Config.SearchExtension))
            .Select(f => Path.Combine(f.DirectoryName!, Path.GetFileNameWithoutExtension(f.Name)))
            .ToHashSet();
        // With search extension cr2 and deleting extension jpg, "d/IMG_1.jpg" is listed only if
        // "d/IMG_1.cr2" exists.
        DeletingFiles = files
            .Where(f => HasExtension(f, Config.DeletingExtension)
                        && twins.Contains(Path.Combine(f.DirectoryName!, Path.GetFileNameWithoutExtension(f.Name))))
            .Select(f => new SimpleFileInfo(f, Config.Dir))
            .ToList();
        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        ForEach(DeletingFiles.Where(f => f.IsChecked).ToList(), f => File.Delete(f.Path), token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Both sides drop leading dots and ignore case, so "jpg" matches ".JPG". A null configured
    /// extension matches nothing.
    /// </summary>
    private static bool HasExtension(FileInfo file, string extension) =>
        file.Extension.TrimStart('.').Equals(extension?.TrimStart('.'), StringComparison.OrdinalIgnoreCase);
}
