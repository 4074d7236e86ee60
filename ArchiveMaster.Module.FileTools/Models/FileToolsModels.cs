/*
 * Rows of the file tools panels beyond the plain file row.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

public partial class BatchCommandLineFileInfo : SimpleFileInfo
{
    /// <summary>
    /// The constructor takes a FileSystemInfo, so a row can stand for a folder as well as a file.
    /// </summary>
    public BatchCommandLineFileInfo(FileSystemInfo file, string topDir) : base(file, topDir)
    {
    }

    /// <summary>
    /// This holds the Arguments template with this entry's placeholders filled in; AutoCreateDir
    /// below is filled the same way.
    /// </summary>
    [ObservableProperty] public partial string CommandLine { get; set; }
    [ObservableProperty] public partial string AutoCreateDir { get; set; }
    /// <summary>
    /// These hold the standard output and standard error captured from this entry's run.
    /// </summary>
    [ObservableProperty] public partial string ProcessOutput { get; set; }
    [ObservableProperty] public partial string ProcessError { get; set; }
}

public class ExifTimeFileInfo(FileInfo file, string topDir) : SimpleFileInfo(file, topDir)
{
    public DateTime ExifTime { get; init; }
}

public partial class EncryptorFileInfo(FileInfo file, string topDir) : SimpleFileInfo(file, topDir)
{
    /// <summary>
    /// The encryption state and the target name and path are observable, so the grid updates as
    /// rows are changed.
    /// </summary>
    [ObservableProperty] public partial bool IsEncrypted { get; set; }
    [ObservableProperty] public partial string TargetName { get; set; }
    [ObservableProperty] public partial string TargetRelativePath { get; set; }
}

public partial class RenameFileInfo(FileSystemInfo file, string topDir) : SimpleFileInfo(file, topDir)
{
    [ObservableProperty] public partial bool IsMatched { get; set; }
    [ObservableProperty] public partial bool HasUniqueNameProcessed { get; set; }
    [ObservableProperty] public partial string NewName { get; set; }
}

/// <summary>One of the photo slimming lists: the files to process and those skipped.</summary>
public class SlimmingFilesInfo
{
    public List<SimpleFileInfo> ProcessingFiles { get; } = new();

    /// <summary>
    /// A new list is built on every read, so changes to it never reach ProcessingFiles.
    /// </summary>
    public List<string> ProcessingFilesRelativePaths => ProcessingFiles.Select(f => f.RelativePath).ToList();

    public List<SimpleFileInfo> SkippedFiles { get; } = new();
}
