/*
 * Configs of the file tools panels: what each view binds as Config.X.
 */
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using ArchiveMaster.Enums;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class BatchCommandLineConfig : ObservableObject
{
    /// <summary>
    /// The entries under this folder, at any depth, are the candidates for the command.
    /// </summary>
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    /// <summary>
    /// The first space-separated word is the executable. Any further words are passed as separate
    /// arguments before the argument line.
    /// </summary>
    [ObservableProperty] public partial string Program { get; set; }
    /// <summary>
    /// This template's placeholders, such as &lt;Path&gt; or &lt;RelativePath&gt;, are replaced per
    /// entry to form that entry's command line.
    /// </summary>
    [ObservableProperty] public partial string Arguments { get; set; }
    /// <summary>
    /// This uses the same placeholders as Arguments. When the result is not blank, that folder is
    /// created before the program runs.
    /// </summary>
    [ObservableProperty] public partial string AutoCreateDir { get; set; }
    [ObservableProperty] public partial BatchTarget Target { get; set; }
    /// <summary>
    /// Depth is the number of segments in the entry's relative path, so 1 means direct children of
    /// Dir. It is used only by the SpecialLevel targets.
    /// </summary>
    [ObservableProperty] public partial int Level { get; set; } = 1;
}

public partial class DirStructureCloneConfig : ObservableObject
{
    [ObservableProperty] public partial string SourceDir { get; set; }
    /// <summary>
    /// At least one of TargetDir and TargetFile must be set. TargetDir receives zero-length copies
    /// of the files.
    /// </summary>
    [ObservableProperty] public partial string TargetDir { get; set; }
    /// <summary>
    /// The folder tree is written here as indented JSON.
    /// </summary>
    [ObservableProperty] public partial string TargetFile { get; set; }
}

public partial class DuplicateFileCleanupConfig : ObservableObject
{
    [ObservableProperty] public partial string CleaningDir { get; set; }
    [ObservableProperty] public partial string ReferenceDir { get; set; }
    /// <summary>
    /// Matched cleaning files are moved here under their relative paths rather than deleted.
    /// </summary>
    [ObservableProperty] public partial string RecycleBin { get; set; }
    /// <summary>
    /// Each flag turns one part of the match key on. A part that is off is equal for all files. At
    /// least one of the three must be on.
    /// </summary>
    [ObservableProperty] public partial bool CompareName { get; set; } = true;
    [ObservableProperty] public partial bool CompareLength { get; set; } = true;
    [ObservableProperty] public partial bool CompareTime { get; set; } = true;
}

public partial class TimeClassifyConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial TimeSpan MinTimeInterval { get; set; } = TimeSpan.FromMinutes(60);
}

public partial class RepairModifiedTimeConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial int ThreadCount { get; set; } = 2;
    [ObservableProperty] public partial TimeSpan MaxDurationTolerance { get; set; } = TimeSpan.FromSeconds(1);
}

public partial class TwinFileCleanerConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial string SearchExtension { get; set; } = "dng";
    [ObservableProperty] public partial string DeletingExtension { get; set; } = "jpg";
}

public partial class EncryptorConfig : ObservableObject
{
    [ObservableProperty] public partial string RawDir { get; set; }
    [ObservableProperty] public partial string EncryptedDir { get; set; }

    /// <summary>
    /// The password is never serialized under its own name; SavedPassword takes that JSON name
    /// instead.
    /// </summary>
    [JsonIgnore]
    [ObservableProperty] public partial string Password { get; set; }

    /// <summary>What the config file keeps of the password: it only when RememberPassword is on.</summary>
    [JsonPropertyName(nameof(Password))]
    public string SavedPassword
    {
        // Reading gives null unless RememberPassword is on, so a forgotten password is saved as
        // null. Setting always restores Password, whatever order the JSON properties load in.
        get => RememberPassword ? Password : null;
        set => Password = value;
    }

    [ObservableProperty] public partial bool RememberPassword { get; set; }
    [ObservableProperty] public partial bool EncryptFileNames { get; set; }
    [ObservableProperty] public partial bool EncryptFolderNames { get; set; }
    [ObservableProperty] public partial bool EncryptDirectoryStructure { get; set; }
    /// <summary>
    /// This defaults to the System.Security.Cryptography padding PKCS7, paired with CBC mode below.
    /// </summary>
    [ObservableProperty] public partial PaddingMode PaddingMode { get; set; } = PaddingMode.PKCS7;
    [ObservableProperty] public partial CipherMode CipherMode { get; set; } = CipherMode.CBC;
    [ObservableProperty] public partial FilenameDuplicationPolicy FilenameDuplicationPolicy { get; set; }
    [ObservableProperty] public partial bool DeleteSourceFiles { get; set; }
}

public partial class PhotoSlimmingConfig : ObservableObject
{
    [ObservableProperty] public partial string SourceDir { get; set; }
    [ObservableProperty] public partial string DistDir { get; set; }
    [ObservableProperty] public partial int DeepestLevel { get; set; } = 1000;
    [ObservableProperty] public partial bool SkipIfExist { get; set; } = true;

    /// <summary>{Name} stands for the source file name without extension.</summary>
    [ObservableProperty] public partial string FileNameTemplate { get; set; } = PhotoSlimmingNamePlaceholder;

    /// <summary>{Name} stands for the source folder name.</summary>
    [ObservableProperty] public partial string FolderNameTemplate { get; set; } = PhotoSlimmingNamePlaceholder;

    [ObservableProperty] public partial FileFilterConfig Filter { get; set; } = new();
    /// <summary>
    /// Extensions are given without a leading dot, as the defaults show.
    /// </summary>
    [ObservableProperty] public partial List<string> CopyDirectlyExtensions { get; set; } = ["heic", "mp4", "mov"];
    [ObservableProperty] public partial List<string> CompressExtensions { get; set; } = ["jpg", "jpeg", "png", "bmp"];
    [ObservableProperty] public partial int MaxLongSize { get; set; } = 3000;
    [ObservableProperty] public partial int MaxShortSize { get; set; } = 2000;
    [ObservableProperty] public partial string OutputFormat { get; set; } = "jpg";
    [ObservableProperty] public partial int Quality { get; set; } = 80;
    [ObservableProperty] public partial int Thread { get; set; } = 2;

    /// <summary>
    /// This is the one placeholder string shared by both name templates and their defaults.
    /// </summary>
    public const string PhotoSlimmingNamePlaceholder = "{Name}";
}

public partial class RenameConfig : ObservableObject
{
    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial string SearchPattern { get; set; }
    [ObservableProperty] public partial string ReplacePattern { get; set; }
    [ObservableProperty] public partial RenameTargetType RenameTarget { get; set; }
    [ObservableProperty] public partial SearchMode SearchMode { get; set; }
    [ObservableProperty] public partial bool IncludeSubDirs { get; set; }
    [ObservableProperty] public partial bool IgnoreCase { get; set; }
    [ObservableProperty] public partial RenameMode RenameMode { get; set; }
}
