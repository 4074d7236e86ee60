/*
 * Which files a job takes: file-name patterns to include and exclude, folder names to exclude,
 * as wildcards or regular expressions.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class FileFilterConfig : ObservableObject
{
    [ObservableProperty] public partial bool UseRegex { get; set; }

    /// <summary>One pattern a line; empty takes every file.</summary>
    [ObservableProperty] public partial string IncludeFiles { get; set; }

    [ObservableProperty] public partial string ExcludeFiles { get; set; }

    [ObservableProperty] public partial string ExcludeFolders { get; set; }
}
