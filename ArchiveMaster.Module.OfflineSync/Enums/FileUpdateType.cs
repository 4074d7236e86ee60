/*
 * How a file differs between the offsite copy and the local folder.
 */
using System.ComponentModel;

namespace ArchiveMaster.Enums;

public enum FileUpdateType
{
    [Description("新增")] Add,
    [Description("修改")] Modify,
    [Description("删除")] Delete,
    [Description("移动")] Move,
}

public enum ExportMode
{
    [Description("复制")] Copy,
    [Description("硬链接")] HardLink,
    [Description("硬链接优先")] PreferHardLink,
    [Description("脚本")] Script,
}
