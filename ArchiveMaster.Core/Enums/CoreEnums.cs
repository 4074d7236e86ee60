/*
 * Enums shared by several modules and named by their views with assembly=ArchiveMaster.Core.
 */
using System.ComponentModel;

namespace ArchiveMaster.Enums;

public enum ProcessStatus
{
    [Description("就绪")] Ready,
    [Description("完成")] Completed,
    [Description("错误")] Error,
}

public enum FilePickerType
{
    OpenFile,
    OpenFolder,
    SaveFile,
}

public enum FilenameDuplicationPolicy
{
    [Description("跳过")] Skip,
    [Description("覆盖")] Overwrite,
    [Description("重命名（添加后缀）")] Rename,
}

public enum DeleteMode
{
    [Description("直接删除")] Delete,
    [Description("移动到删除文件夹")] MoveToDeletedFolder,
}
