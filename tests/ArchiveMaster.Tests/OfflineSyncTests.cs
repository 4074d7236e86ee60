/*
 * The offsite sync workflow, step 1 to step 3, through the three panels and view models.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.ViewModels;
using Avalonia.Controls.Primitives;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class OfflineSyncTests
{
    private static readonly DateTime T = new(2023, 1, 1, 8, 0, 0);

    /// <summary>Step 1 on the offsite folder, then step 2's folder matching and analysis against the local one.</summary>
    private static async Task<Step2ViewModel> AnalyzeAsync(string offsite, string localRoot, int tolerance = 3, bool ignoreName = false)
    {
        var (_, step1) = Open<Step1ViewModel>();
        // Clears any sync folders already in the config before adding the offsite one.
        step1.RemoveAllCommand.Execute(null);
        step1.Config.SyncDirs.Add(offsite);
        step1.Config.OutputFile = Path.Combine(NewDir(), step1.SnapshotSuggestedFileName);
        await step1.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal("完成", step1.Message);

        var (panel, step2) = Open<Step2ViewModel>();
        (step2.Config.OffsiteSnapshot, step2.Config.LocalDir, step2.Config.Filter) = (step1.Config.OutputFile, localRoot, new FileFilterConfig { ExcludeFiles = "*.tmp" });
        (step2.Config.MaxTimeToleranceSecond, step2.Config.CheckMoveIgnoreFileName) = (tolerance, ignoreName);
        // MatchDirsCommand pairs the snapshot's folder with a same-named folder under localRoot,
        // which may sit deeper, as sub/docs does below.
        step2.MatchDirsCommand.Execute(null);
        await step2.InitializeCommand.ExecuteAsync(null);
        // The matching panel's height must not change between two layout passes, so its layout has
        // to settle in one pass.
        var matching = panel.GetVisualDescendants().OfType<HeaderedContentControl>().Single();
        panel.UpdateLayout();
        var height = matching.Bounds.Height;
        panel.UpdateLayout();
        Assert.Equal(height, matching.Bounds.Height);
        return step2;
    }

    private static string[] Changes(Step2ViewModel vm) =>
        vm.Files.Select(f => $"{f.UpdateType}:{f.RelativePath.Replace('\\', '/')}").Order().ToArray();

    [AvaloniaFact]
    public async Task ThreeStepsMakeOffsiteEqualLocal()
    {
        var (offsite, localRoot) = (Path.Combine(NewDir(), "docs"), NewDir());
        var local = Path.Combine(localRoot, "sub", "docs");
        foreach (var root in new[] { offsite, local })
        {
            Write(root, "keep.txt", "k", T);
            Write(root, "skip.tmp", "t", T);
        }

        Write(offsite, "mod.txt", "old", T);
        Write(local, "mod.txt", "newer", T.AddHours(1));
        Write(offsite, "del.txt", "d", T);
        Write(offsite, "old/mv.txt", "moved", T);
        Write(local, "new/mv.txt", "moved", T);
        // add.txt is new, del.txt is gone, and mod.txt differs in time and content. mv.txt has the
        // same name, content and time in another folder, so it is a move. keep.txt is equal, and
        // skip.tmp is filtered out.
        Write(local, "add.txt", "added", T.AddDays(1));

        var step2 = await AnalyzeAsync(offsite, localRoot);
        Assert.Equal(local, step2.Config.MatchingDirs[0].LocalDir);
        Assert.Equal(["Add:add.txt", "Delete:del.txt", "Modify:mod.txt", "Move:new/mv.txt"], Changes(step2));
        // Lengths are the bytes of the new local content: "added" and "newer" are 5 each.
        Assert.Equal((1, 5L, 1, 5L, 1, 1), (step2.AddedFileCount, step2.AddedFileLength, step2.ModifiedFileCount,
            step2.ModifiedFileLength, step2.MovedFileCount, step2.DeletedFileCount));
        (step2.Config.PatchDir, step2.Config.ExportMode) = (NewDir(), ExportMode.Copy);
        await step2.ExecuteCommand.ExecuteAsync(null);

        var (_, step3) = Open<Step3ViewModel>();
        (step3.Config.PatchDir, step3.Config.DeleteMode, step3.Config.DeleteDir) = (step2.Config.PatchDir, DeleteMode.MoveToDeletedFolder, "trash");
        await step3.InitializeCommand.ExecuteAsync(null);
        Assert.Equal((1, 1, 1, 1), (step3.AddedFileCount, step3.ModifiedFileCount, step3.MovedFileCount, step3.DeletedFileCount));
        await step3.ExecuteCommand.ExecuteAsync(null);
        // After the patch is applied, offsite holds the same files as local, apart from the trash
        // folder.
        Assert.Equal(Files(local), Files(offsite).Where(f => !f.StartsWith("trash/")));
        foreach (var file in Files(local))
        {
            Assert.Equal(File.ReadAllText(Path.Combine(local, file)), File.ReadAllText(Path.Combine(offsite, file)));
            Assert.Equal(File.GetLastWriteTime(Path.Combine(local, file)), File.GetLastWriteTime(Path.Combine(offsite, file)));
        }

        // MoveToDeletedFolder puts deleted files and replaced old versions under trash, so
        // mod.txt's old content is kept there.
        Assert.Equal(["trash/del.txt", "trash/mod.txt"], Files(offsite).Where(f => f.StartsWith("trash/")));
        Assert.Equal("old", File.ReadAllText(Path.Combine(offsite, "trash/mod.txt")));
        // Analyzing again finds nothing left to sync.
        Assert.Empty(Changes(await AnalyzeAsync(offsite, localRoot)));
    }

    [AvaloniaFact]
    public async Task ToleranceAndMoveRules()
    {
        var (offsite, localRoot) = (Path.Combine(NewDir(), "docs"), NewDir());
        var local = Path.Combine(localRoot, "docs");
        Write(offsite, "near.txt", "x", T);
        Write(local, "near.txt", "x", T.AddSeconds(3));
        Write(offsite, "far.txt", "x", T);
        Write(local, "far.txt", "x", T.AddSeconds(4));
        Write(offsite, "a.txt", "same", T);
        Write(local, "renamed.txt", "same", T);
        // With tolerance 3, near.txt differs by 3 s and counts as unchanged, while far.txt differs
        // by 4 s and is a modify. a.txt and renamed.txt share content and time but not name, so by
        // default they are a delete and an add.
        Assert.Equal(["Add:renamed.txt", "Delete:a.txt", "Modify:far.txt"], Changes(await AnalyzeAsync(offsite, localRoot)));

        var step2 = await AnalyzeAsync(offsite, localRoot, ignoreName: true);
        // ignoreName lets a file with the same content and time but a different name count as a
        // move.
        Assert.Equal(["Modify:far.txt", "Move:renamed.txt"], Changes(step2));

        (step2.Config.PatchDir, step2.Config.ExportMode) = (NewDir(), ExportMode.Script);
        await step2.ExecuteCommand.ExecuteAsync(null);
        // Script export writes patch.json and two scripts instead of copying, and the PowerShell
        // script refers to the local file by its full path.
        Assert.Equal(["patch.json", "复制补丁文件.bat", "复制补丁文件.ps1"], Files(step2.Config.PatchDir));
        Assert.Contains(Path.Combine(local, "far.txt"), File.ReadAllText(Path.Combine(step2.Config.PatchDir, "复制补丁文件.ps1")));

        await step2.InitializeCommand.ExecuteAsync(null);
        (step2.Config.PatchDir, step2.Config.ExportMode) = (NewDir(), ExportMode.HardLink);
        await step2.ExecuteCommand.ExecuteAsync(null);
        // HardLink export links to the local file, so appending through the link changes local
        // far.txt. Only far.txt needs data, since the move carries none.
        var link = Directory.GetFiles(step2.Config.PatchDir).Single(f => !f.EndsWith(".json"));
        File.AppendAllText(link, "!");
        Assert.Equal("x!", File.ReadAllText(Path.Combine(local, "far.txt")));
        step2.ResetCommand.Execute(null);
        // Reset clears the analysis counts.
        Assert.Equal((0, 0), (step2.ModifiedFileCount, step2.MovedFileCount));
    }
}
