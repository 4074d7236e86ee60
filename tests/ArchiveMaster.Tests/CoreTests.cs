/*
 * The shared machinery: two-step rules, the file filter, and the file grid's built-in columns.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;
using ArchiveMaster.ViewModels;
using ArchiveMaster.Views;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class CoreTests
{
    /// <summary>
    /// Execute stays disabled until Initialize succeeds. A failed Initialize, here on an empty
    /// directory, keeps Execute disabled but leaves Initialize available. Reset clears the results
    /// and disables Execute again.
    /// </summary>
    [AvaloniaFact]
    public async Task TwoStepRules()
    {
        var (_, vm) = Open<TwinFileCleanerPanelViewModel>();
        Assert.False(vm.ExecuteCommand.CanExecute(null));

        vm.Config.Dir = "";
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal("目录为空", vm.Message);
        Assert.False(vm.ExecuteCommand.CanExecute(null));
        Assert.True(vm.InitializeCommand.CanExecute(null));

        var dir = NewDir();
        Write(dir, "a.dng");
        Write(dir, "a.jpg");
        vm.Config.Dir = dir;
        await vm.InitializeCommand.ExecuteAsync(null);
        // Only a.jpg is listed, because a.dng is its raw twin in the same folder.
        Assert.Single(vm.DeletingJpgFiles);
        Assert.True(vm.ExecuteCommand.CanExecute(null));

        vm.ResetCommand.Execute(null);
        Assert.Null(vm.DeletingJpgFiles);
        Assert.False(vm.ExecuteCommand.CanExecute(null));
    }

    [Fact]
    public void FilterRules()
    {
        // Include patterns are newline-separated globs matched case-insensitively on the name, so
        // b.JPG passes. ExcludeFiles drops skip.jpg by its name, and ExcludeFolders drops any path
        // that has a tmp folder segment.
        var filter = new FileFilterConfig { IncludeFiles = "*.jpg\n*.png", ExcludeFiles = "skip*", ExcludeFolders = "tmp" };
        Assert.True(filter.IsMatched("a/b.JPG"));
        Assert.False(filter.IsMatched("a/b.txt"));
        Assert.False(filter.IsMatched("a/skip.jpg"));
        Assert.False(filter.IsMatched("a/tmp/b.jpg"));
        // IsMatched can be called on a null config, so it must be an extension method, and a
        // missing filter matches everything.
        Assert.True(((FileFilterConfig)null).IsMatched("anything"));

        // With UseRegex the anchored pattern must match the whole name, so a12.txt fails at the
        // ^\d+ start.
        var regex = new FileFilterConfig { UseRegex = true, IncludeFiles = @"^\d+\.txt$" };
        Assert.True(regex.IsMatched("12.txt"));
        Assert.False(regex.IsMatched("a12.txt"));
    }

    [AvaloniaFact]
    public void GridColumnsPlacedByIndex()
    {
        // The expected order puts three built-in columns first, then the added A and B, with the
        // name column last for the fractional index 1.5. An index of -1 leaves the time and length
        // columns out.
        var grid = new SimpleFileDataGrid { ColumnNameIndex = 1.5, ColumnTimeIndex = -1, ColumnLengthIndex = -1 };
        grid.Columns.Add(new DataGridTextColumn { Header = "A" });
        grid.Columns.Add(new DataGridTextColumn { Header = "B" });
        new Window { Content = grid }.Show();

        Assert.Equal(new object[] { "", "状态", "路径", "A", "B", "文件名" }, grid.Columns.Select(c => c.Header));
    }

    [AvaloniaFact]
    public void TreeGridSearchExpandsParents()
    {
        var root = new SimpleDirInfo();
        var target = new SimpleFileInfo { Name = "target.txt", RelativePath = "x/y/target.txt" };
        root.AddFile(target);
        root.AddFile(new SimpleFileInfo { Name = "other.txt", RelativePath = "z.txt" });
        var grid = new TreeFileDataGrid { ItemsSource = root.Subs };
        new Window { Content = grid }.Show();
        // Runs queued dispatcher work so the collection view is filled before it is read. At this
        // point target.txt is hidden under y.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(["x", "y", "other.txt"], grid.CollectionView.Cast<SimpleFileInfo>().Select(f => f.Name));

        // Search matches "TARG" case-insensitively, selects target.txt and expands its parents so
        // it appears right after y.
        grid.SearchText = "TARG";
        grid.Search();
        Assert.Same(target, grid.SelectedItem);
        Assert.Equal(["x", "y", "target.txt", "other.txt"], grid.CollectionView.Cast<SimpleFileInfo>().Select(f => f.Name));
    }
}
