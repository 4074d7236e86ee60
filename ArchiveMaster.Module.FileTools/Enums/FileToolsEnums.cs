/*
 * Enums of the file tools module, named by its views.
 */
using System.ComponentModel;

namespace ArchiveMaster.Enums;

/// <summary>
/// Order matters: the batch service treats every value from SpecialLevelFiles onward as
/// level-restricted. New values must keep all-entries targets before the level targets.
/// </summary>
public enum BatchTarget
{
    /// <summary>
    /// Each value's file or folder reach is decided in the service by excluding the folders-only or
    /// files-only values.
    /// </summary>
    [Description("所有文件")] AllFiles,
    [Description("所有文件夹")] AllDirs,
    [Description("所有文件和文件夹")] AllFilesAndDirs,
    [Description("指定层级的文件")] SpecialLevelFiles,
    [Description("指定层级的文件夹")] SpecialLevelDirs,
    [Description("指定层级的文件和文件夹")] SpecialLevelFilesAndDirs,
}

public enum RenameTargetType
{
    [Description("文件")] File,
    [Description("文件夹")] Folder,
}

public enum SearchMode
{
    [Description("包含")] Contain,
    [Description("完全匹配")] EqualWithName,
    [Description("正则表达式")] Regex,
}

public enum RenameMode
{
    [Description("替换匹配的部分")] ReplaceMatched,
    [Description("替换整个文件名")] ReplaceName,
    [Description("替换后缀名")] ReplaceExtension,
}
