/*
 * Makes a slim copy of a photo folder: compresses images with SkiaSharp, copies other chosen files,
 * and deletes target files that no source produces.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;
using SkiaSharp;

namespace ArchiveMaster.Services;

public class PhotoSlimmingService(PhotoSlimmingConfig config) : TwoStepServiceBase<PhotoSlimmingConfig>(config)
{
    /// <summary>
    /// Maps each accepted source file to its full target path. It is filled during initialization,
    /// read during execution, and also decides which target files survive cleanup.
    /// </summary>
    private readonly Dictionary<SimpleFileInfo, string> targets = new();

    public SlimmingFilesInfo CompressFiles { get; } = new();
    public SlimmingFilesInfo CopyFiles { get; } = new();
    public SlimmingFilesInfo DeleteFiles { get; } = new();
    public List<string> ErrorMessages { get; } = new();

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.SourceDir, "源目录");
        if (string.IsNullOrWhiteSpace(Config.DistDir))
        {
            throw new ArgumentException("目标目录为空");
        }

        foreach (var file in FileHelper.EnumerateFiles(Config.SourceDir, Config.Filter))
        {
            // Extensions are compared without the leading dot and ignoring case. A file in neither
            // the compress list nor the copy list is ignored.
            var extension = file.Extension.TrimStart('.');
            bool compress = Config.CompressExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase);
            if (!compress && !Config.CopyDirectlyExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
            {
                continue;
            }

            var row = new SimpleFileInfo(file, Config.SourceDir);
            // Compressed files take the output format's extension, and copied files keep their
            // own.
            var target = Path.Combine(Config.DistDir, GetTargetRelativePath(row.RelativePath, compress ? "." + Config.OutputFormat : file.Extension));
            targets[row] = target;
            // With SkipIfExist, a file whose target already exists goes to SkippedFiles. It still
            // stays in targets, so the cleanup below keeps its target.
            var list = compress ? CompressFiles : CopyFiles;
            (Config.SkipIfExist && File.Exists(target) ? list.SkippedFiles : list.ProcessingFiles).Add(row);
        }

        // Every file under DistDir that no accepted source maps to is queued for deletion, matched
        // by full path. If DistDir does not exist yet, nothing is queued.
        if (Directory.Exists(Config.DistDir))
        {
            var produced = targets.Values.Select(Path.GetFullPath).ToHashSet();
            DeleteFiles.ProcessingFiles.AddRange(FileHelper.EnumerateFiles(Config.DistDir)
                .Where(f => !produced.Contains(f.FullName))
                .Select(f => new SimpleFileInfo(f, Config.DistDir)));
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        // Compression runs in parallel with at least one thread, even if Thread is zero or
        // negative. Copies and deletions then run one after another.
        Parallel.ForEach(CompressFiles.ProcessingFiles,
            new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, Config.Thread), CancellationToken = token },
            file => Try(file, () => Compress(file.Path, targets[file])));
        foreach (var file in CopyFiles.ProcessingFiles)
        {
            token.ThrowIfCancellationRequested();
            Try(file, () => File.Copy(file.Path, targets[file], true));
        }

        foreach (var file in DeleteFiles.ProcessingFiles)
        {
            Try(file, () => File.Delete(file.Path));
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The target path: folders deeper than DeepestLevel are joined into the file name with '-', folder
    /// and file names are shaped by the templates, and the file takes the given extension.
    /// </summary>
    public string GetTargetRelativePath(string relativePath, string extension)
    {
        // Both separators are accepted. For example, "2020/trip/day1/IMG_1.heic" with
        // name-preserving templates, DeepestLevel 1 and ".jpg" gives "2020" plus
        // "trip-day1-IMG_1.jpg".
        var parts = relativePath.Split('/', '\\');
        var folders = parts[..^1].Select(p => Config.FolderNameTemplate.Replace(PhotoSlimmingConfig.PhotoSlimmingNamePlaceholder, p)).ToList();
        var name = Config.FileNameTemplate.Replace(PhotoSlimmingConfig.PhotoSlimmingNamePlaceholder, Path.GetFileNameWithoutExtension(parts[^1])) + extension;
        // Folders up to this depth stay as folders, and the rest are joined into the file name.
        // With DeepestLevel 0 every file lands directly in DistDir.
        var level = Math.Min(Config.DeepestLevel, folders.Count);
        return Path.Combine([.. folders.Take(level), string.Join("-", folders.Skip(level).Append(name))]);
    }

    private void Try(SimpleFileInfo file, Action action)
    {
        try
        {
            // Files queued for deletion are not in targets, so no folder is created for them.
            if (targets.TryGetValue(file, out var target))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            }

            action();
            file.Complete();
        }
        catch (Exception ex)
        {
            // Any exception is recorded against that file only, and processing continues with the
            // next one.
            file.Error(ex.Message);
            // Locked because Try runs on several threads during compression.
            lock (ErrorMessages)
            {
                ErrorMessages.Add($"{file.RelativePath}：{ex.Message}");
            }
        }
    }

    /// <summary>Scales down (never up) so the long side is at most MaxLongSize and the short side at most MaxShortSize.</summary>
    private void Compress(string source, string target)
    {
        using var codec = SKCodec.Create(source) ?? throw new InvalidDataException("无法解码图像");
        using var bitmap = Upright(SKBitmap.Decode(codec) ?? throw new InvalidDataException("无法解码图像"), codec.EncodedOrigin);
        // Takes the smaller of the two limits. For 4000×3000 with both limits at 2000, 2000/4000 =
        // 0.5 and 2000/3000 ≈ 0.67, so scale is 0.5 and the result is 2000×1500. The cap at 1
        // stops enlargement.
        double scale = Math.Min(1, Math.Min(
            (double)Config.MaxLongSize / Math.Max(bitmap.Width, bitmap.Height),
            (double)Config.MaxShortSize / Math.Min(bitmap.Width, bitmap.Height)));
        // Each side is at least 1 pixel. An unscaled image is copied so that resized can be
        // disposed on its own, separately from bitmap.
        using var resized = scale < 1
            ? bitmap.Resize(new SKImageInfo(Math.Max(1, (int)(bitmap.Width * scale)), Math.Max(1, (int)(bitmap.Height * scale))), SKFilterQuality.High)
            : bitmap.Copy();
        // Any format name other than png or webp encodes as JPEG.
        var format = Config.OutputFormat.ToLowerInvariant() switch
        {
            "png" => SKEncodedImageFormat.Png,
            "webp" => SKEncodedImageFormat.Webp,
            _ => SKEncodedImageFormat.Jpeg,
        };
        using var image = SKImage.FromBitmap(resized);
        using var data = image.Encode(format, Config.Quality);
        File.WriteAllBytes(target, data.ToArray());
    }

    /// <summary>Turns a decoded photo by its EXIF orientation (the 90°, 180° and 270° cases), as viewers show it.</summary>
    private static SKBitmap Upright(SKBitmap bitmap, SKEncodedOrigin origin)
    {
        // Mirrored origins and TopLeft map to 0 and are returned unturned.
        float degrees = origin switch
        {
            SKEncodedOrigin.RightTop => 90,
            SKEncodedOrigin.BottomRight => 180,
            SKEncodedOrigin.LeftBottom => 270,
            _ => 0,
        };
        if (degrees == 0)
        {
            return bitmap;
        }

        // A 90° or 270° turn swaps width and height.
        bool swap = degrees != 180;
        var turned = new SKBitmap(swap ? bitmap.Height : bitmap.Width, swap ? bitmap.Width : bitmap.Height);
        using (var canvas = new SKCanvas(turned))
        {
            // Drawing the source centred on the rotated canvas origin keeps the whole image inside
            // the new bounds.
            canvas.Translate(turned.Width / 2f, turned.Height / 2f);
            canvas.RotateDegrees(degrees);
            canvas.DrawBitmap(bitmap, -bitmap.Width / 2f, -bitmap.Height / 2f);
        }

        // The input is disposed once it is replaced, so the caller owns only the bitmap returned.
        bitmap.Dispose();
        return turned;
    }
}
