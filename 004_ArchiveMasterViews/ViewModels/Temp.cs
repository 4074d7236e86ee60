namespace ArchiveMaster.ViewModels;
public class DiscArchiveViewModel {}
