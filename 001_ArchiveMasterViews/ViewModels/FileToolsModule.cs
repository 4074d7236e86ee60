/*
 * The file tools module's panels, as the main window lists them.
 */
using ArchiveMaster.Views;

namespace ArchiveMaster.ViewModels.Module;

public static class FileToolsModule
{
    public static ModuleInfo Info { get; } = new("文件工具",
    [
        new("孪生文件清理", typeof(TwinFileCleanerPanel), typeof(TwinFileCleanerPanelViewModel)),
    ]);
}
