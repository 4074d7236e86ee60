/*
 * The disc archive module's panels, as the main window lists them.
 */
using ArchiveMaster.Views;

namespace ArchiveMaster.ViewModels.Module;

public static class DiscArchiveModule
{
    public static ModuleInfo Info { get; } = new("光盘归档",
    [
        new("打包到光盘", typeof(PackingPanel), typeof(DiscArchiveViewModel)),
        new("从光盘重建", typeof(RebuildPanel), typeof(RebuildPanelViewModel)),
    ]);
}
