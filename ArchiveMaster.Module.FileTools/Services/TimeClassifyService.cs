/*
 * Groups the files of a folder by gaps in their modified times and moves each group into a folder
 * named from its first file's time.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class TimeClassifyService(TimeClassifyConfig config) : TwoStepServiceBase<TimeClassifyConfig>(config)
{
    public List<SimpleDirInfo> Groups { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.Dir, "目录");
        Groups = new List<SimpleDirInfo>();
        SimpleFileInfo last = null;
        // Only files directly in Dir are used, sorted by modified time.
        foreach (var file in new DirectoryInfo(Config.Dir).EnumerateFiles().OrderBy(f => f.LastWriteTime)
                     .Select(f => new SimpleFileInfo(f, Config.Dir)))
        {
            // The gap is measured from the previous file, not from the group's start. With a
            // 10-minute interval, 10:00, 10:08, 10:16 and 11:00 form the groups [10:00, 10:08,
            // 10:16] and [11:00].
            if (last == null || file.Time - last.Time > Config.MinTimeInterval)
            {
                // The time part uses hyphens, which keeps the name valid as a folder name on
                // Windows.
                Groups.Add(new SimpleDirInfo { Name = file.Time.ToString("yyyy-MM-dd HH-mm-ss") });
            }

            Groups[^1].Subs.Add(file);
            last = file;
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        ForEach(Groups, group =>
        {
            // CreateDirectory also returns a folder that already exists.
            var dir = Directory.CreateDirectory(Path.Combine(Config.Dir, group.Name)).FullName;
            foreach (var file in group.Subs)
            {
                File.Move(file.Path, Path.Combine(dir, file.Name));
            }
        }, token);
        return Task.CompletedTask;
    }
}
