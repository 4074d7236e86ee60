/*
 * Finds the files or folders whose names match the search, works out their new names (made unique
 * with a numeric suffix where they would collide) and renames the checked ones.
 */
using System.Text.RegularExpressions;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class RenameService(RenameConfig config) : TwoStepServiceBase<RenameConfig>(config)
{
    public List<RenameFileInfo> Files { get; private set; }

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.Dir, "目录");
        if (string.IsNullOrEmpty(Config.SearchPattern))
        {
            throw new ArgumentException("搜索关键词为空");
        }

        // Either files or folders are listed, from the top level only or recursively, depending on
        // IncludeSubDirs.
        var root = new DirectoryInfo(Config.Dir);
        var option = Config.IncludeSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
        IEnumerable<FileSystemInfo> items = Config.RenameTarget == RenameTargetType.File
            ? root.EnumerateFiles("*", option)
            : root.EnumerateDirectories("*", option);
        var comparison = Config.IgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
        // A regex is built only in Regex mode, so match is null in the other modes.
        var regex = Config.SearchMode == SearchMode.Regex
            ? new Regex(Config.SearchPattern, Config.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None)
            : null;
        // Full paths already given out in this scan, so that two files renamed to the same name in
        // one folder get different names.
        var used = new HashSet<string>();
        Files = items.Select(item => new RenameFileInfo(item, Config.Dir)).ToList();
        foreach (var file in Files)
        {
            var match = regex?.Match(file.Name);
            // The default arm reads the regex match, which only exists in Regex mode.
            file.IsMatched = Config.SearchMode switch
            {
                SearchMode.Contain => file.Name.Contains(Config.SearchPattern, comparison),
                SearchMode.EqualWithName => file.Name.Equals(Config.SearchPattern, comparison),
                _ => match!.Success,
            };
            // Matched items start checked, and unmatched ones get no new name.
            file.IsChecked = file.IsMatched;
            if (!file.IsMatched)
            {
                continue;
            }

            var replace = Config.ReplacePattern ?? "";
            // ReplaceName with a regex expands groups through Result; without one it uses the
            // replacement as the whole name. ReplaceExtension turns "x.jpeg" with ".jpg" into
            // "x.jpg". Otherwise every occurrence is replaced.
            var newName = Config.RenameMode switch
            {
                RenameMode.ReplaceName => match?.Result(replace) ?? replace,
                RenameMode.ReplaceExtension => Path.GetFileNameWithoutExtension(file.Name) + "." + replace.TrimStart('.'),
                _ => regex != null ? regex.Replace(file.Name, replace) : file.Name.Replace(Config.SearchPattern, replace, comparison),
            };
            var dir = Path.GetDirectoryName(file.Path)!;
            var candidate = newName;
            // A name is taken if this scan already used it or if another path holds it on disk.
            // For example, if "a.txt" exists, the loop tries "a (2).txt", then "a (3).txt", and so
            // on. Keeping an item's own current name is allowed.
            for (int i = 2; used.Contains(Path.Combine(dir, candidate))
                            || Path.Combine(dir, candidate) != file.Path && Path.Exists(Path.Combine(dir, candidate)); i++)
            {
                candidate = $"{Path.GetFileNameWithoutExtension(newName)} ({i}){Path.GetExtension(newName)}";
                file.HasUniqueNameProcessed = true;
            }

            used.Add(Path.Combine(dir, candidate));
            file.NewName = candidate;
        }

        return Task.CompletedTask;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        // The deepest paths are renamed first. Renaming a folder before its contents would leave
        // the stored paths of items inside it pointing nowhere.
        ForEach(Files.Where(f => f.IsMatched && f.IsChecked)
            .OrderByDescending(f => f.Path.Count(c => c == Path.DirectorySeparatorChar)).ToList(), file =>
        {
            var target = Path.Combine(Path.GetDirectoryName(file.Path)!, file.NewName);
            if (file.IsDir)
            {
                Directory.Move(file.Path, target);
            }
            else
            {
                File.Move(file.Path, target);
            }
        }, token);
        return Task.CompletedTask;
    }
}
