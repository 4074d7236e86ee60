/*
 * The file tools module's panels, as the main window lists them.
 */
using ArchiveMaster.Views;

namespace ArchiveMaster.ViewModels.Module;

public static class FileToolsModule
{
    /// <summary>
    /// Each entry pairs a display title with its view type and view model type. There are nine
    /// panels in this list.
    /// </summary>
    public static ModuleInfo Info { get; } = new("文件工具",
    [
        new("孪生文件清理", typeof(TwinFileCleanerPanel), typeof(TwinFileCleanerPanelViewModel)),
        new("批量命令行", typeof(BatchCommandLinePanel), typeof(BatchCommandLinePanelViewModel)),
        new("目录结构克隆", typeof(DirStructureClonePanel), typeof(DirStructureClonePanelViewModel)),
        new("重复文件清理", typeof(DuplicateFileCleanupPanel), typeof(DuplicateFileCleanupPanelViewModel)),
        new("照片按时间分类", typeof(TimeClassifyPanel), typeof(TimeClassifyPanelViewModel)),
        new("修复修改时间", typeof(RepairModifiedTimePanel), typeof(RepairModifiedTimePanelViewModel)),
        new("加密解密", typeof(EncryptorPanel), typeof(EncryptorPanelViewModel)),
        new("照片瘦身", typeof(PhotoSlimmingPanel), typeof(PhotoSlimmingPanelViewModel)),
        new("批量重命名", typeof(RenamePanel), typeof(RenamePanelViewModel)),
    ]);
}
