/*
 * Packing files into discs and rebuilding from them, through both panels and view models.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.ViewModels;
using Avalonia.Headless.XUnit;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class DiscArchiveTests
{
    /// <summary>
    /// Files dated Day1 and Day2 fall on different discs and set the date range in each disc
    /// folder's name.
    /// </summary>
    private static readonly DateTime Day1 = new(2024, 5, 1, 9, 0, 0), Day2 = new(2024, 5, 2, 9, 0, 0);

    /// <summary>Five files of 300 KB over two days, one of 1.5 MB and a small filelist.json last, for 1 MB discs.</summary>
    private static async Task<DiscArchiveViewModel> PackAsync(DateTime earliest, int maxDiscs)
    {
        var source = NewDir();
        for (int i = 1; i <= 5; i++)
        {
            // i % 2 spreads the files over d0 and d1. f1–f3 take Day1 times and f4–f5 take Day2
            // times, each offset by i minutes, which fixes the packing order.
            Write(source, $"d{i % 2}/f{i}.bin", new string((char)('a' + i), 300_000), (i <= 3 ? Day1 : Day2).AddMinutes(i));
        }

        Write(source, "big.bin", new string('z', 1_500_000), Day2);
        Write(source, "filelist.json", "mine", Day2.AddMinutes(6));
        var (_, vm) = Open<DiscArchiveViewModel>();
        (vm.Config.SourceDir, vm.Config.TargetDir, vm.Config.Filter) = (source, NewDir(), new FileFilterConfig());
        (vm.Config.EarliestTime, vm.Config.MaxDiscCount, vm.Config.PackingType) = (earliest, maxDiscs, PackingType.Copy);
        vm.SetDiscSizeCommand.Execute(1);
        await vm.InitializeCommand.ExecuteAsync(null);
        return vm;
    }

    private static string Names(DiscArchiveViewModel vm) =>
        string.Join(" ", vm.DiscFilePackages.Select(p => p.Index + ":" + string.Join(",", p.Files.Select(f => f.Name))));

    [AvaloniaFact]
    public async Task PackThenRebuildGivesSourceBack()
    {
        var packing = await PackAsync(DateTime.MinValue, 10);
        // Trace: three 300 KB files fill disc 1, since a fourth would pass 1 MB. Disc 2 takes the
        // remaining small files. big.bin is larger than a disc, gets index -1 and is never written
        // to a disc.
        Assert.Equal("1:f1.bin,f2.bin,f3.bin 2:f4.bin,f5.bin,filelist.json -1:big.bin", Names(packing));
        // f5.bin lives in d1 because 5 % 2 = 1. It is deleted after Initialize, and the rebuild
        // below is still expected to match the source without errors.
        File.Delete(Path.Combine(packing.Config.SourceDir, "d1/f5.bin"));
        await packing.ExecuteCommand.ExecuteAsync(null);
        var discs = Directory.GetDirectories(packing.Config.TargetDir).Order().ToArray();
        // Each disc folder is named by its index and the dates of its earliest and latest files.
        Assert.Equal(["1 20240501-20240501", "2 20240502-20240502"], discs.Select(Path.GetFileName));

        var (_, rebuild) = Open<RebuildPanelViewModel>();
        (rebuild.Config.DiscDirs, rebuild.Config.TargetDir) = (string.Join("|", discs), NewDir());
        (rebuild.Config.CheckOnly, rebuild.Config.SkipIfExisted) = (false, false);
        // DiscDirs takes the disc folders joined by '|'. The rebuilt tree's top level is the two
        // source folders plus filelist.json.
        await rebuild.InitializeCommand.ExecuteAsync(null);
        Assert.Equal(["d0", "d1", "filelist.json"], rebuild.FileTree.Select(n => n.Name).Order());
        await rebuild.ExecuteCommand.ExecuteAsync(null);
        Assert.Empty(rebuild.RebuildErrors);
        var source = packing.Config.SourceDir;
        Assert.Equal(Files(source).Where(f => f != "big.bin"), Files(rebuild.Config.TargetDir));
        foreach (var file in Files(rebuild.Config.TargetDir))
        {
            Assert.Equal(File.ReadAllText(Path.Combine(source, file)), File.ReadAllText(Path.Combine(rebuild.Config.TargetDir, file)));
            // Rebuild restores last write times as well as contents.
            Assert.Equal(File.GetLastWriteTime(Path.Combine(source, file)), File.GetLastWriteTime(Path.Combine(rebuild.Config.TargetDir, file)));
        }

        // discs[1] is disc 2. f4.bin is rewritten with the same length and its original time, so
        // only the hash can reveal the change.
        var changed = Path.Combine(discs[1], "f4.bin");
        File.WriteAllText(changed, new string('x', 300_000));
        File.SetLastWriteTime(changed, Day2.AddMinutes(4));
        (rebuild.Config.CheckOnly, rebuild.Config.TargetDir) = (true, NewDir());
        await rebuild.InitializeCommand.ExecuteAsync(null);
        await rebuild.ExecuteCommand.ExecuteAsync(null);
        // CheckOnly verifies without writing, so the one altered file is reported and the fresh
        // target stays empty.
        var error = Assert.Single(rebuild.RebuildErrors);
        Assert.Equal(("f4.bin", "文件哈希不一致"), (error.File.DiscName, error.Error));
        Assert.Empty(Files(rebuild.Config.TargetDir));
    }

    [AvaloniaFact]
    public async Task EarliestTimeAndMaxDiscCountBound()
    {
        // An EarliestTime of Day2 leaves out f1–f3, while big.bin, dated exactly Day2, is still
        // considered. A MaxDiscCount of 1 keeps only the first disc and still reports the
        // oversized file.
        Assert.Equal("1:f4.bin,f5.bin,filelist.json -1:big.bin", Names(await PackAsync(Day2, 10)));
        Assert.Equal("1:f1.bin,f2.bin,f3.bin -1:big.bin", Names(await PackAsync(DateTime.MinValue, 1)));
    }
}
