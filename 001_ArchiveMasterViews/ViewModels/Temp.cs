namespace ArchiveMaster.ViewModels;
public class EncryptorPanelViewModel {}
public class PhotoSlimmingPanelViewModel {}
