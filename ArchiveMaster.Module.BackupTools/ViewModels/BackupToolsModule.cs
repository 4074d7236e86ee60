/*
 * The backup module's panels, as the main window lists them.
 */
using ArchiveMaster.Services;
using ArchiveMaster.Views;

namespace ArchiveMaster.ViewModels.Module;

public static class BackupToolsModule
{
    public static ModuleInfo Info { get; } = new("备份",
    [
        new("备份任务", typeof(BackupTasksPanel), typeof(BackupTasksPanelViewModel)),
        new("备份管理中心", typeof(BackupManageCenterPanel), typeof(BackupManageCenterPanelViewModel)),
    ], BackupBackgroundService.Initialize);
}
