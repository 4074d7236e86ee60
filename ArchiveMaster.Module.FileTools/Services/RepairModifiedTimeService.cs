/*
 * Lists files whose modified time differs from their EXIF original time beyond the tolerance and
 * sets the checked ones' modified time to it.
 */
using System.Collections.Concurrent;
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;
using MetadataExtractor;
using MetadataExtractor.Formats.Exif;

namespace ArchiveMaster.Services;

public class RepairModifiedTimeService(RepairModifiedTimeConfig config) : TwoStepServiceBase<RepairModifiedTimeConfig>(config)
{
    public List<ExifTimeFileInfo> Files { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.Dir, "目录");
        var found = new ConcurrentBag<ExifTimeFileInfo>();
        // Scanned in parallel with at least one thread, so results go into a thread-safe bag.
        Parallel.ForEach(FileHelper.EnumerateFiles(Config.Dir),
            new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Config.ThreadCount), CancellationToken = token },
            file =>
            {
                // Duration makes the gap absolute. With a 1-minute tolerance, a write time of
                // 10:05 against an EXIF time of 10:00 is 5 minutes off, so the file is listed.
                if (GetExifTime(file.FullName) is { } exifTime
                    && (file.LastWriteTime - exifTime).Duration() > Config.MaxDurationTolerance)
                {
                    found.Add(new ExifTimeFileInfo(file, Config.Dir) { ExifTime = exifTime });
                }
            });
        // Sorted because the bag returns items in no fixed order.
        Files = found.OrderBy(f => f.RelativePath).ToList();
        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        ForEach(Files.Where(f => f.IsChecked).ToList(), f => File.SetLastWriteTime(f.Path, f.ExifTime), token);
        return Task.CompletedTask;
    }

    private static DateTime? GetExifTime(string path)
    {
        try
        {
            // Reads DateTimeOriginal from the first Exif SubIFD. Files without that directory or
            // tag give null.
            return ImageMetadataReader.ReadMetadata(path).OfType<ExifSubIfdDirectory>().FirstOrDefault() is { } exif
                   && exif.TryGetDateTime(ExifDirectoryBase.TagDateTimeOriginal, out var time)
                ? time
                : null;
        }
        catch (Exception ex) when (ex is ImageProcessingException or IOException)
        {
            // Unsupported or unreadable files give null as well, so they are left out instead of
            // stopping the scan.
            return null;
        }
    }
}
