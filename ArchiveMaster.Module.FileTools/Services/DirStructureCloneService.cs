/*
 * Reads a folder into a tree and clones it as zero-length files, or exports it as a JSON file.
 */
using System.Text.Json;
using ArchiveMaster.Configs;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class DirStructureCloneService(DirStructureCloneConfig config) : TwoStepServiceBase<DirStructureCloneConfig>(config)
{
    public SimpleDirInfo Root { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.SourceDir, "模板目录");
        // Root has an empty relative path. Files hang under it through AddFile, and each folder
        // found gets its write time on the node GetOrAddDir returns for its relative path.
        Root = new SimpleDirInfo { Path = Config.SourceDir, RelativePath = "" };
        foreach (var entry in new DirectoryInfo(Config.SourceDir).EnumerateFileSystemInfos("*", SearchOption.AllDirectories))
        {
            if (entry is FileInfo)
            {
                Root.AddFile(new SimpleFileInfo(entry, Config.SourceDir));
            }
            else
            {
                Root.GetOrAddDir(Path.GetRelativePath(Config.SourceDir, entry.FullName)).Time = entry.LastWriteTime;
            }
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        if (string.IsNullOrWhiteSpace(Config.TargetDir) && string.IsNullOrWhiteSpace(Config.TargetFile))
        {
            throw new ArgumentException("未设置稀疏文件目录或结构文件");
        }

        if (!string.IsNullOrWhiteSpace(Config.TargetDir))
        {
            // The items returned by Flatten are what each gets a zero-length file below.
            var items = Root.Flatten().ToList();
            Directory.CreateDirectory(Config.TargetDir);
            // All folders are created first, because File.Create does not create missing parent
            // folders.
            CreateDirs(Root);
            ForEach(items, file =>
            {
                var path = Path.Combine(Config.TargetDir, file.RelativePath);
                // This creates an empty file and then gives it the source's write time.
                File.Create(path).Dispose();
                File.SetLastWriteTime(path, file.Time);
            }, token);
        }

        if (!string.IsNullOrWhiteSpace(Config.TargetFile))
        {
            File.WriteAllText(Config.TargetFile, JsonSerializer.Serialize(Node(Root).Subs,
                new JsonSerializerOptions { WriteIndented = true, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        return Task.CompletedTask;
    }

    private void CreateDirs(SimpleDirInfo dir)
    {
        foreach (var sub in dir.Subs.OfType<SimpleDirInfo>())
        {
            Directory.CreateDirectory(Path.Combine(Config.TargetDir, sub.RelativePath));
            CreateDirs(sub);
        }
    }

    private record JsonNode(string Name, long Length, DateTime Time, List<JsonNode> Subs);

    /// <summary>
    /// Subs is null for files and a list for folders, which is how the JSON tells them apart.
    /// </summary>
    private static JsonNode Node(SimpleFileInfo file) =>
        new(file.Name, file.Length, file.Time, (file as SimpleDirInfo)?.Subs.Select(Node).ToList());
}
