/*
 * The file tools module's jobs, each run through its panel and view model as the main window joins them.
 */
using System.Text;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Services;
using ArchiveMaster.ViewModels;
using Avalonia.Headless.XUnit;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class TwinFileCleanerTests
{
    [AvaloniaFact]
    public async Task DeletesJpgsWithRawTwins()
    {
        var dir = NewDir();
        // A raw twin is matched by name in the same folder, whatever the extension's case. b.jpg
        // has no twin.
        foreach (var file in new[] { "a.dng", "a.JPG", "b.jpg", "sub/c.DNG", "sub/c.jpg" })
        {
            Write(dir, file);
        }

        var (_, vm) = Open<TwinFileCleanerPanelViewModel>();
        vm.Config.Dir = dir;
        await vm.InitializeCommand.ExecuteAsync(null);
        // RelativePath may use backslashes, so it is normalized before comparing.
        Assert.Equal(["a.JPG", "sub/c.jpg"], vm.DeletingJpgFiles.Select(f => f.RelativePath.Replace('\\', '/')).Order());

        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(["a.dng", "b.jpg", "sub/c.DNG"], Files(dir));
    }
}

public class BatchCommandLineTests
{
    [AvaloniaFact]
    public async Task RunsProgramForEachFile()
    {
        var dir = NewDir();
        Write(dir, "a.txt", "A");
        Write(dir, "sub/b.txt", "B");
        var (_, vm) = Open<BatchCommandLinePanelViewModel>();
        // The program string "/bin/bash -c" keeps -c as a fixed first argument, so Arguments runs
        // as one shell command line.
        vm.SetProcessCommand.Execute("/bin/bash -c");
        vm.Config.Dir = dir;
        vm.Config.Target = BatchTarget.AllFiles;
        vm.Config.Filter = new FileFilterConfig();
        // Placeholders are filled per file. The redirect writes into out/<DirRelPath>, which is
        // relative to the current directory.
        vm.Config.Arguments = "cat <Path> > out/<DirRelPath>/<NameWithoutExtension>.bak && echo <Name>";
        // AutoCreateDir creates out and out/sub for each file before the command runs, since a
        // shell redirect into a missing folder fails.
        vm.Config.AutoCreateDir = Path.Combine(dir, "out", "<DirRelPath>");
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal(2, vm.Files.Count);

        var work = Environment.CurrentDirectory;
        // The working directory is switched to dir so the relative out/ path resolves there, then
        // restored.
        Environment.CurrentDirectory = dir;
        await vm.ExecuteCommand.ExecuteAsync(null);
        Environment.CurrentDirectory = work;
        Assert.Equal("B", File.ReadAllText(Path.Combine(dir, "out/sub/b.bak")));
        // Output from echo is collected into ProcessOutput.
        Assert.Contains("a.txt\n", vm.ProcessOutput);
        // A zero exit leaves each file with status Completed and no message.
        Assert.All(vm.Files, f => Assert.Equal((ProcessStatus.Completed, null), (f.Status, f.Message)));
    }

    [Fact]
    public void PlaceholdersAndShellForm()
    {
        var dir = NewDir();
        var file = new FileInfo(Write(dir, "sub/p.tar.gz"));
        // Extension is only the last suffix, so p.tar.gz gives p.tar and .gz. RelativePath uses
        // '/' on this platform, and DirRelPath is its folder part.
        Assert.Equal($"{file.FullName}|p.tar.gz|p.tar|.gz|sub/p.tar.gz|{Path.Combine(dir, "sub")}|sub",
            BatchCommandLineService.ReplacePlaceholders(
                "<Path>|<Name>|<NameWithoutExtension>|<Extension>|<RelativePath>|<DirPath>|<DirRelPath>", file, dir));

        var shell = BatchCommandLineService.CreateStartInfo("/bin/bash -c", "echo a  b");
        // When the program has a space, the first word is the executable. The remaining words and
        // the whole Arguments string go into ArgumentList as separate items, so the double space
        // survives unsplit.
        Assert.Equal(["-c", "echo a  b"], shell.ArgumentList);
        var bare = BatchCommandLineService.CreateStartInfo("cp", "a b");
        // A one-word program gets Arguments as one raw string and no ArgumentList entries.
        Assert.Equal("a b", bare.Arguments);
        Assert.Empty(bare.ArgumentList);
    }

    [AvaloniaFact]
    public async Task LevelTargetsAndFailedExit()
    {
        var dir = NewDir();
        Write(dir, "x/y/f1.txt");
        Write(dir, "x/f2.txt");
        var (_, vm) = Open<BatchCommandLinePanelViewModel>();
        vm.Config.Dir = dir;
        vm.Config.Filter = new FileFilterConfig();
        vm.Config.Level = 2;
        vm.Config.Program = "/bin/bash -c";
        vm.Config.Arguments = "exit 3";
        vm.Config.AutoCreateDir = null;
        vm.Config.Target = BatchTarget.SpecialLevelFiles;
        Assert.True(vm.ShowLevels);
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal(["x/f2.txt"], vm.Files.Select(f => f.RelativePath));

        vm.Config.Target = BatchTarget.SpecialLevelDirs;
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal(["x/y"], vm.Files.Select(f => f.RelativePath));

        await vm.ExecuteCommand.ExecuteAsync(null);
        // A nonzero exit is recorded in the file's message together with its code.
        Assert.Equal("退出代码：3", vm.Files[0].Message);
    }
}

public class DirStructureCloneTests
{
    [AvaloniaFact]
    public async Task ClonesAsEmptyFilesAndJson()
    {
        var (source, target) = (NewDir(), NewDir());
        var time = new DateTime(2020, 5, 6, 7, 8, 9);
        Write(source, "d/a.txt", "12345", time);
        Directory.CreateDirectory(Path.Combine(source, "empty"));
        var (_, vm) = Open<DirStructureClonePanelViewModel>();
        vm.Config.SourceDir = source;
        // With both outputs unset, Initialize still builds the tree, but Execute stops with a
        // message.
        vm.Config.TargetDir = null;
        vm.Config.TargetFile = null;
        await vm.InitializeCommand.ExecuteAsync(null);
        // The tree lists the top-level entries, including the empty folder.
        Assert.Equal(["d", "empty"], vm.TreeFiles.Select(f => f.Name).Order());
        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal("未设置稀疏文件目录或结构文件", vm.Message);

        vm.Config.TargetDir = Path.Combine(target, "clone");
        vm.Config.TargetFile = Path.Combine(target, "tree.json");
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        var clone = new FileInfo(Path.Combine(target, "clone/d/a.txt"));
        // Clones are empty files that keep the source's last write time, and empty folders are
        // recreated.
        Assert.Equal(0, clone.Length);
        Assert.Equal(time, clone.LastWriteTime);
        Assert.True(Directory.Exists(Path.Combine(target, "clone/empty")));
        var json = File.ReadAllText(vm.Config.TargetFile);
        Assert.Contains("\"a.txt\"", json);
        // The JSON holds each file's name and original Length, which is 5 for "12345".
        Assert.Contains("\"Length\": 5", json);
    }
}

public class DuplicateFileCleanupTests
{
    [AvaloniaFact]
    public async Task MovesDuplicatesToRecycleBin()
    {
        var (cleaning, reference, bin) = (NewDir(), NewDir(), NewDir());
        var time = new DateTime(2021, 1, 1);
        // s/a.txt matches r/a.txt on name, length and time. b.txt has no match.
        Write(cleaning, "s/a.txt", "same", time);
        Write(cleaning, "b.txt", "other", time);
        Write(reference, "r/a.txt", "same", time);
        var (_, vm) = Open<DuplicateFileCleanupPanelViewModel>();
        (vm.Config.CleaningDir, vm.Config.ReferenceDir, vm.Config.RecycleBin) = (cleaning, reference, bin);
        (vm.Config.CompareName, vm.Config.CompareLength, vm.Config.CompareTime) = (true, true, true);
        await vm.InitializeCommand.ExecuteAsync(null);
        var group = Assert.Single(vm.Groups);
        // Each group is a file from the cleaning folder, with its reference matches in Subs.
        Assert.Equal("r/a.txt", Assert.Single(group.Subs).RelativePath);

        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(["b.txt"], Files(cleaning));
        // The duplicate moves into the recycle bin under its own relative path, and the reference
        // folder is untouched.
        Assert.Equal(["s/a.txt"], Files(bin));
        Assert.Equal(["r/a.txt"], Files(reference));
    }

    [AvaloniaFact]
    public async Task NeverMatchesItselfAndNeedsACondition()
    {
        var dir = NewDir();
        var time = new DateTime(2021, 1, 1);
        Write(dir, "a.txt", "1234", time);
        Write(dir, "b.txt", "5678", time);
        Write(dir, "c.txt", "123", time);
        var (_, vm) = Open<DuplicateFileCleanupPanelViewModel>();
        (vm.Config.CleaningDir, vm.Config.ReferenceDir) = (dir, dir);
        (vm.Config.CompareName, vm.Config.CompareLength, vm.Config.CompareTime) = (false, true, true);
        await vm.InitializeCommand.ExecuteAsync(null);
        // With both folders the same, a.txt and b.txt (4 bytes, same time) match each other but
        // never themselves, which gives two mirror groups. c.txt has 3 bytes and no match.
        Assert.Equal(["a.txt:b.txt", "b.txt:a.txt"],
            vm.Groups.Select(g => g.Name + ":" + string.Join(",", g.Subs.Select(s => s.Name))).Order());

        vm.Config.CompareLength = vm.Config.CompareTime = false;
        await vm.InitializeCommand.ExecuteAsync(null);
        // Turning off all three conditions makes Initialize refuse with a message.
        Assert.Equal("至少选择一个匹配条件", vm.Message);
    }
}

public class TimeClassifyTests
{
    [AvaloniaFact]
    public async Task SplitsWhereGapExceedsInterval()
    {
        var dir = NewDir();
        var t = new DateTime(2022, 3, 4, 10, 0, 0);
        Write(dir, "1.jpg", time: t);
        Write(dir, "2.jpg", time: t.AddMinutes(60));
        // The gaps are 60 and 61 minutes. With MinTimeInterval at 60, only the 61-minute gap is
        // larger, so 1 and 2 stay together and 3 starts a new group.
        Write(dir, "3.jpg", time: t.AddMinutes(121));
        var (_, vm) = Open<TimeClassifyPanelViewModel>();
        vm.Config.Dir = dir;
        vm.Config.MinTimeInterval = TimeSpan.FromMinutes(60);
        await vm.InitializeCommand.ExecuteAsync(null);
        // Each folder is named after its first photo's time, in yyyy-MM-dd HH-mm-ss form.
        Assert.Equal(["2022-03-04 10-00-00", "2022-03-04 12-01-00"], vm.SameTimePhotosDirs.Select(d => d.Name));

        await vm.ExecuteCommand.ExecuteAsync(null);
        // Execute moves the photos into those folders.
        Assert.Equal(["2022-03-04 10-00-00/1.jpg", "2022-03-04 10-00-00/2.jpg", "2022-03-04 12-01-00/3.jpg"], Files(dir));
    }
}

public class RepairModifiedTimeTests
{
    [AvaloniaFact]
    public async Task SetsModifiedTimeFromExifBeyondTolerance()
    {
        var dir = NewDir();
        var exif = new DateTime(2020, 1, 2, 3, 4, 5);
        // far.jpg is 11 s off its EXIF time and edge.jpg exactly 10 s, against the 10 s tolerance
        // set below.
        foreach (var (name, offset) in new[] { ("far.jpg", 11), ("edge.jpg", 10) })
        {
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, JpegWithExifTime(exif));
            File.SetLastWriteTime(path, exif.AddSeconds(offset));
        }

        Write(dir, "plain.txt");
        // cut.jpg keeps only the first 30 bytes, so its EXIF time cannot be read.
        File.WriteAllBytes(Path.Combine(dir, "cut.jpg"), JpegWithExifTime(exif)[..30]);
        var (_, vm) = Open<RepairModifiedTimePanelViewModel>();
        vm.Config.Dir = dir;
        vm.Config.MaxDurationTolerance = TimeSpan.FromSeconds(10);
        await vm.InitializeCommand.ExecuteAsync(null);
        var row = Assert.Single(vm.Files);
        // Only far.jpg is listed. edge.jpg sits at the tolerance rather than beyond it, and
        // plain.txt and cut.jpg yield no EXIF time.
        Assert.Equal(("far.jpg", exif), (row.Name, row.ExifTime));

        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(exif, File.GetLastWriteTime(row.Path));
    }

    /// <summary>The smallest JPEG that carries an EXIF DateTimeOriginal: SOI, APP1 (TIFF with IFD0 and the EXIF IFD), EOI.</summary>
    private static byte[] JpegWithExifTime(DateTime time)
    {
        var tiff = new List<byte>();
        tiff.AddRange("II*\0"u8.ToArray());
        // IFD0 starts right after the 8-byte TIFF header.
        tiff.AddRange(BitConverter.GetBytes(8));
        // Each IFD here is 18 bytes: 2 count bytes, one 12-byte entry and a 4-byte next pointer.
        // IFD0 at 8 ends at 26, where the EXIF IFD begins, and that IFD ends at 44, where the time
        // string is placed.
        AddIfd(0x8769, 4, 1, 26);
        // Count 20 is the 19 characters of "yyyy:MM:dd HH:mm:ss" plus the terminating zero.
        AddIfd(0x9003, 2, 20, 44);
        tiff.AddRange(Encoding.ASCII.GetBytes(time.ToString("yyyy:MM:dd HH:mm:ss") + "\0"));
        var app1 = "Exif\0\0"u8.ToArray().Concat(tiff).ToArray();
        // A JPEG segment length counts its own two length bytes, hence the +2, written high byte
        // first.
        var length = app1.Length + 2;
        return [0xFF, 0xD8, 0xFF, 0xE1, (byte)(length >> 8), (byte)length, .. app1, 0xFF, 0xD9];

        // Writes one whole IFD with a single entry and a zero next-IFD pointer. BitConverter uses
        // machine byte order, which matches the little-endian "II" header on little-endian
        // machines.
        void AddIfd(ushort tag, ushort type, int count, int value)
        {
            tiff.AddRange(BitConverter.GetBytes((ushort)1));
            tiff.AddRange(BitConverter.GetBytes(tag));
            tiff.AddRange(BitConverter.GetBytes(type));
            tiff.AddRange(BitConverter.GetBytes(count));
            tiff.AddRange(BitConverter.GetBytes(value));
            tiff.AddRange(BitConverter.GetBytes(0));
        }
    }
}
