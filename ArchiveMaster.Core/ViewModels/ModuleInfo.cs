/*
 * What a module offers the main window: its name and its panels.
 */
namespace ArchiveMaster.ViewModels.Module;

public record PanelInfo(string Title, Type PanelType, Type ViewModelType);

public record ModuleInfo(string Name, IReadOnlyList<PanelInfo> Panels);
