/*
 * The encryptor, photo slimming and rename jobs, each run through its panel and view model.
 */
using System.Security.Cryptography;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Services;
using ArchiveMaster.ViewModels;
using Avalonia.Headless.XUnit;
using SkiaSharp;
using static ArchiveMaster.Tests.TestSetup;

namespace ArchiveMaster.Tests;

public class EncryptorTests
{
    /// <summary>
    /// Runs once with the folder tree kept visible and once with it hidden in a separate structure
    /// file.
    /// </summary>
    [AvaloniaTheory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task RoundTripRestoresNamesAndBytes(bool structure)
    {
        var (raw, encrypted, restored) = (NewDir(), NewDir(), NewDir());
        Write(raw, "文件夹/sub/照片.txt", "内容一");
        Write(raw, "b.bin", new string('x', 1000));
        var (_, vm) = Open<EncryptorPanelViewModel>();
        (vm.Config.RawDir, vm.Config.EncryptedDir, vm.Config.Password) = (raw, encrypted, "pw");
        (vm.Config.EncryptFileNames, vm.Config.EncryptFolderNames, vm.Config.EncryptDirectoryStructure) = (true, true, structure);
        vm.Config.DeleteSourceFiles = false;
        vm.IsEncrypting = true;
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        var stored = Files(encrypted);
        // Stored names carry none of the original file or folder names. Hiding the structure adds
        // EncryptorService.StructureFileName as a third stored file.
        Assert.DoesNotContain(stored, f => f.Contains("照片") || f.Contains("文件夹") || f.Contains("b.bin"));
        Assert.Equal(structure ? 3 : 2, stored.Length);
        Assert.Equal(structure, stored.Contains(EncryptorService.StructureFileName));

        vm.Config.RawDir = restored;
        // Decrypting reads EncryptedDir back into RawDir, which now points at an empty folder.
        // Every listed file must be recognized as encrypted.
        vm.IsEncrypting = false;
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.All(vm.ProcessingFiles, f => Assert.True(f.IsEncrypted));
        await vm.ExecuteCommand.ExecuteAsync(null);
        // The round trip restores the nested path with non-ASCII names and its text.
        Assert.Equal(Files(raw), Files(restored));
        Assert.Equal("内容一", File.ReadAllText(Path.Combine(restored, "文件夹/sub/照片.txt")));
    }

    [AvaloniaFact]
    public async Task WrongOrEmptyPasswordFails()
    {
        var (raw, encrypted, restored) = (NewDir(), NewDir(), NewDir());
        Write(raw, "a.txt", "secret");
        var (_, vm) = Open<EncryptorPanelViewModel>();
        (vm.Config.RawDir, vm.Config.EncryptedDir, vm.Config.Password, vm.Config.RememberPassword) = (raw, encrypted, "right", false);
        (vm.Config.EncryptFileNames, vm.Config.EncryptFolderNames, vm.Config.EncryptDirectoryStructure) = (false, false, false);
        vm.IsEncrypting = true;
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        // With RememberPassword false, the saved app config must not contain the password after a
        // run.
        Assert.DoesNotContain("right", File.ReadAllText(AppConfig.FilePath));

        (vm.Config.RawDir, vm.Config.Password, vm.IsEncrypting) = (restored, "wrong", false);
        // Decrypting with the wrong password marks the file with an Error status and a message,
        // and writes nothing to the restore folder.
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal((ProcessStatus.Error, "密码错误"), (vm.ProcessingFiles[0].Status, vm.ProcessingFiles[0].Message));
        Assert.Empty(Files(restored));

        vm.Config.Password = "";
        // An empty password is refused at Initialize with a message.
        await vm.InitializeCommand.ExecuteAsync(null);
        Assert.Equal("密码为空", vm.Message);

        // In place: the encrypted file overwrites its source, which is then not deleted; a ".tmp" file is not a temporary one.
        Write(raw, "a.txt.tmp", "secret too");
        (vm.Config.RawDir, vm.Config.EncryptedDir, vm.Config.Password, vm.IsEncrypting) = (raw, raw, "right", true);
        (vm.Config.FilenameDuplicationPolicy, vm.Config.DeleteSourceFiles) = (FilenameDuplicationPolicy.Overwrite, true);
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        // Both files, the .tmp one included, now start with the "AMENC1" marker. Their names are
        // unchanged because name encryption is off.
        Assert.All(Files(raw), f => Assert.StartsWith("AMENC1", File.ReadAllText(Path.Combine(raw, f))));
        Assert.Equal(["a.txt", "a.txt.tmp"], Files(raw));
    }
}

public class PhotoSlimmingTests
{
    [AvaloniaFact]
    public async Task CompressesCopiesAndDeletes()
    {
        var (source, dist) = (NewDir(), NewDir());
        // The 400×100 image at depth 3 exercises both resizing and folder folding. The 300×400
        // image at the root exercises the short-side limit.
        SaveImage(Path.Combine(source, "a/b/c/wide.png"), 400, 100);
        SaveImage(Path.Combine(source, "tall.png"), 300, 400);
        Write(source, "clip.mov");
        Write(source, "note.txt");
        // old.jpg exists only in dist, so it is scheduled for deletion.
        Write(dist, "old.jpg");
        // Stored 400×200, left half red, with an APP1 whose IFD0 holds one entry: Orientation (0x0112, SHORT) = 6.
        using (var sideways = new SKBitmap(400, 200))
        {
            sideways.Erase(SKColors.Blue);
            using (var canvas = new SKCanvas(sideways))
            {
                canvas.DrawRect(0, 0, 200, 200, new SKPaint { Color = SKColors.Red });
            }

            var jpeg = SKImage.FromBitmap(sideways).Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            byte[] app1 = [0xFF, 0xE1, 0, 34, .. "Exif\0\0II*\0"u8, 8, 0, 0, 0, 1, 0, 0x12, 1, 3, 0, 1, 0, 0, 0, 6, 0, 0, 0, 0, 0, 0, 0];
            // The APP1 segment is spliced right after the JPEG SOI marker, the first two bytes, so
            // the decoder meets the EXIF data first.
            File.WriteAllBytes(Path.Combine(source, "turned.jpg"), [.. jpeg[..2], .. app1, .. jpeg[2..]]);
        }

        var (_, vm) = Open<PhotoSlimmingPanelViewModel>();
        (vm.Config.SourceDir, vm.Config.DistDir, vm.Config.DeepestLevel, vm.Config.SkipIfExist) = (source, dist, 1, true);
        (vm.Config.MaxLongSize, vm.Config.MaxShortSize, vm.Config.OutputFormat) = (200, 150, "jpg");
        (vm.Config.CompressExtensions, vm.Config.CopyDirectlyExtensions) = (["png", "jpg"], ["mov"]);
        (vm.Config.FileNameTemplate, vm.Config.FolderNameTemplate) = ("{Name}", "{Name}");
        vm.Config.Filter = new FileFilterConfig();
        await vm.InitializeCommand.ExecuteAsync(null);
        // wide.png, tall.png and turned.jpg match CompressExtensions, clip.mov is copied, and
        // old.jpg is deleted from dist. note.txt matches neither list and is ignored.
        Assert.Equal((3, 1, 1), (vm.CompressFiles.ProcessingFiles.Count, vm.CopyFiles.ProcessingFiles.Count, vm.DeleteFiles.ProcessingFiles.Count));
        await vm.ExecuteCommand.ExecuteAsync(null);

        // With DeepestLevel 1 only folder a is kept. b and c are folded into the file name with
        // dashes, and every compressed file takes the .jpg output format.
        Assert.Equal(["a/b-c-wide.jpg", "clip.mov", "tall.jpg", "turned.jpg"], Files(dist));
        Assert.Empty(vm.ErrorMessages);
        using var wide = SKBitmap.Decode(Path.Combine(dist, "a/b-c-wide.jpg"));
        // Scaling the 400×100 image so its long side is 200 gives 200×50.
        Assert.Equal((200, 50), (wide.Width, wide.Height));
        using var tall = SKBitmap.Decode(Path.Combine(dist, "tall.jpg"));
        // Scaling the long side from 400 to 200 halves the image to 150×200, which also fits
        // MaxShortSize 150.
        Assert.Equal((150, 200), (tall.Width, tall.Height));
        using var turned = SKBitmap.Decode(Path.Combine(dist, "turned.jpg"));
        // Orientation 6 turns the stored 400×200 image a quarter turn clockwise, to 200×400, so
        // the red left half becomes the top half. Scaling the long side to 200 then gives 100×200.
        Assert.Equal((100, 200, true, true), (turned.Width, turned.Height, turned.GetPixel(50, 50).Red > 200, turned.GetPixel(50, 150).Blue > 200));
    }

    [Fact]
    public void TemplatesAndLevelsShapeTargetPath()
    {
        var service = new PhotoSlimmingService(new PhotoSlimmingConfig
            { DeepestLevel = 2, FileNameTemplate = "s_{Name}", FolderNameTemplate = "{Name}x" });
        // DeepestLevel 2 keeps D1 and D2 as folders, each passed through FolderNameTemplate. D3
        // and D4 are folded into the file name with dashes, also templated, followed by the
        // FileNameTemplate name and the given extension.
        Assert.Equal(Path.Combine("D1x", "D2x", "D3x-D4x-s_File.jpg"), service.GetTargetRelativePath("D1/D2/D3/D4/File.png", ".jpg"));
    }

    /// <summary>
    /// Writes a solid-colour PNG of the given size, creating its folder first.
    /// </summary>
    private static void SaveImage(string path, int width, int height)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Coral);
        using var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 100);
        File.WriteAllBytes(path, data.ToArray());
    }
}

public class RenameTests
{
    [AvaloniaFact]
    public async Task RenamesMatchedFiles()
    {
        var dir = NewDir();
        Write(dir, "IMG_001.jpg");
        Write(dir, "img_002.jpg");
        Write(dir, "x.txt");
        var (_, vm) = Open<RenamePanelViewModel>();
        (vm.Config.Dir, vm.Config.SearchPattern, vm.Config.ReplacePattern) = (dir, "IMG_", "P_");
        (vm.Config.RenameTarget, vm.Config.SearchMode, vm.Config.RenameMode) = (RenameTargetType.File, SearchMode.Contain, RenameMode.ReplaceMatched);
        (vm.Config.IncludeSubDirs, vm.Config.IgnoreCase) = (false, true);
        // ShowMatchedOnly hides x.txt from Files, while TotalCount still counts it.
        vm.ShowMatchedOnly = true;
        await vm.InitializeCommand.ExecuteAsync(null);
        // IgnoreCase lets "IMG_" match img_002.jpg, and ReplaceMatched swaps only the matched
        // part, so both names start with P_.
        Assert.Equal((3, 2, 2), (vm.TotalCount, vm.MatchedCount, vm.Files.Count));
        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(["P_001.jpg", "P_002.jpg", "x.txt"], Files(dir));
    }

    [AvaloniaFact]
    public async Task RegexGroupsCollisionsAndFolders()
    {
        var dir = NewDir();
        Write(dir, "2020-a.txt");
        Write(dir, "2021-a.txt");
        Write(dir, "a.txt");
        Directory.CreateDirectory(Path.Combine(dir, "old/old"));
        var (_, vm) = Open<RenamePanelViewModel>();
        (vm.Config.Dir, vm.Config.SearchPattern, vm.Config.ReplacePattern) = (dir, @"^(\d+)-(\w)\.txt$", "$2.txt");
        (vm.Config.RenameTarget, vm.Config.SearchMode, vm.Config.RenameMode) = (RenameTargetType.File, SearchMode.Regex, RenameMode.ReplaceName);
        (vm.Config.IncludeSubDirs, vm.Config.IgnoreCase, vm.ShowMatchedOnly) = (false, false, false);
        await vm.InitializeCommand.ExecuteAsync(null);
        // ReplaceName replaces the whole name with "$2.txt", so both files want a.txt. Since a.txt
        // exists, they are numbered (2) and (3) and flagged HasUniqueNameProcessed.
        Assert.Equal(["a (2).txt", "a (3).txt"], vm.Files.Where(f => f.IsMatched).Select(f => f.NewName).Order());
        Assert.All(vm.Files.Where(f => f.IsMatched), f => Assert.True(f.HasUniqueNameProcessed));
        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.Equal(["a (2).txt", "a (3).txt", "a.txt"], Files(dir));

        (vm.Config.SearchPattern, vm.Config.ReplacePattern, vm.Config.SearchMode) = ("old", "new", SearchMode.EqualWithName);
        (vm.Config.RenameTarget, vm.Config.RenameMode, vm.Config.IncludeSubDirs) = (RenameTargetType.Folder, RenameMode.ReplaceMatched, true);
        // EqualWithName matches folders named exactly "old". With IncludeSubDirs, both the parent
        // and the nested folder are renamed.
        await vm.InitializeCommand.ExecuteAsync(null);
        await vm.ExecuteCommand.ExecuteAsync(null);
        Assert.True(Directory.Exists(Path.Combine(dir, "new/new")));
    }
}
