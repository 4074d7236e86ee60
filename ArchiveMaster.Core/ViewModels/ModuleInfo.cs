/*
 * What a module offers the main window: its name, its panels and what it starts by itself.
 */
namespace ArchiveMaster.ViewModels.Module;

public record PanelInfo(string Title, Type PanelType, Type ViewModelType);

public record ModuleInfo(string Name, IReadOnlyList<PanelInfo> Panels, Action Startup = null);
