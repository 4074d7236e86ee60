/*
 * Config of the twin-file cleaner: the folder and the two extensions.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Configs;

public partial class TwinFileCleanerConfig : ObservableObject
{
    public TwinFileCleanerConfig()
    {
        SearchExtension = "dng";
        DeletingExtension = "jpg";
    }

    [ObservableProperty] public partial string Dir { get; set; }
    [ObservableProperty] public partial string SearchExtension { get; set; }
    [ObservableProperty] public partial string DeletingExtension { get; set; }
}
