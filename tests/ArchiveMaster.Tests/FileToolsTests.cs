/*
 * The file tools module's jobs, each run through its panel and view model as the main window joins them.
 */
using ArchiveMaster.ViewModels;
using Avalonia.Headless.XUnit;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class FileToolsTests
{
    [AvaloniaFact]
    public async Task TwinFileCleanerDeletesJpgsWithRawTwins()
    {
        var dir = NewDir();
        foreach (var file in new[] { "a.dng", "a.JPG", "b.jpg", "sub/c.DNG", "sub/c.jpg" })
        {
            Write(dir, file);
        }

        var (_, vm) = Open<TwinFileCleanerPanelViewModel>();
        vm.Config.Dir = dir;
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal(["a.JPG", "sub/c.jpg"], vm.DeletingJpgFiles.Select(f => f.RelativePath.Replace('\\', '/')).Order());

        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(["a.dng", "b.jpg", "sub/c.DNG"], Files(dir));
    }
}
