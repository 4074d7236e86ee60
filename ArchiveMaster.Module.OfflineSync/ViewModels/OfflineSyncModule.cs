/*
 * The offsite sync module's three steps, as the main window lists them.
 */
using ArchiveMaster.Views;

namespace ArchiveMaster.ViewModels.Module;

public static class OfflineSyncModule
{
    public static ModuleInfo Info { get; } = new("异地同步",
    [
        new("1.制作异地快照", typeof(Step1Panel), typeof(Step1ViewModel)),
        new("2.制作本地补丁", typeof(Step2Panel), typeof(Step2ViewModel)),
        new("3.异地更新", typeof(Step3Panel), typeof(Step3ViewModel)),
    ]);
}
