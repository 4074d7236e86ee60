/*
 * Disc packages, disc files and the rebuilt tree of the disc archive panels.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

/// <summary>A file on a disc: DiscName in DiscDir, Path and RelativePath its original relative path.</summary>
public class DiscFile : SimpleFileInfo
{
    public DiscFile()
    {
    }

    public DiscFile(FileInfo file, string topDir) : base(file, topDir)
    {
    }

    public string DiscName { get; set; }
    public string DiscDir { get; set; }
    public string Hash { get; set; }
}

/// <summary>The files of one disc; Index -1 holds the files larger than a disc.</summary>
public partial class DiscFilePackage : ObservableObject
{
    public int Index { get; init; }
    [ObservableProperty] public partial bool IsChecked { get; set; } = true;
    public List<DiscFile> Files { get; } = new();
    public long TotalLength => Files.Sum(f => f.Length);
    public DateTime EarliestTime => Files.Min(f => f.Time);
    public DateTime LatestTime => Files.Max(f => f.Time);
}

public class FileSystemTree
{
    public string Name { get; init; }
    public DiscFile File { get; init; }
    public bool IsFile => File != null;
    public List<FileSystemTree> All { get; } = new();
}

public record RebuildError(DiscFile File, string Error);
