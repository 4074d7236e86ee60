namespace ArchiveMaster.Models;
public class SnapshotItem {}
