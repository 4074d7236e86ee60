/*
 * Rows of the file tools panels beyond the plain file row.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

public partial class BatchCommandLineFileInfo : SimpleFileInfo
{
    public BatchCommandLineFileInfo(FileSystemInfo file, string topDir) : base(file, topDir)
    {
    }

    [ObservableProperty] public partial string CommandLine { get; set; }
    [ObservableProperty] public partial string AutoCreateDir { get; set; }
    [ObservableProperty] public partial string ProcessOutput { get; set; }
    [ObservableProperty] public partial string ProcessError { get; set; }
}

public class ExifTimeFileInfo(FileInfo file, string topDir) : SimpleFileInfo(file, topDir)
{
    public DateTime ExifTime { get; init; }
}
