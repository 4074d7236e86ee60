/*
 * Enums of the backup module, named by its views.
 */
using System.ComponentModel;

namespace ArchiveMaster.Enums;

public enum SnapshotType
{
    [Description("全量备份")] Full,
    [Description("虚拟全量备份")] VirtualFull,
    [Description("增量备份")] Increment,
}

public enum BackupTaskStatus
{
    [Description("就绪")] Ready,
    [Description("正在备份")] BackingUp,
    [Description("错误")] Error,
}

public enum FileRecordType
{
    [Description("新增")] Created,
    [Description("修改")] Modified,
    [Description("删除")] Deleted,
}

public enum LogType
{
    [Description("信息")] Info,
    [Description("警告")] Warning,
    [Description("错误")] Error,
}
