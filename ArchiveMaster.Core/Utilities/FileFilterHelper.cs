/*
 * The one rule that decides whether a file passes a FileFilterConfig; every job with a Filter uses it.
 */
using System.Text.RegularExpressions;
using ArchiveMaster.Configs;

namespace ArchiveMaster.Utilities;

public static class FileFilterHelper
{
    /// <param name="relativePath">The file's path relative to the job's root folder.</param>
    public static bool IsMatched(this FileFilterConfig filter, string relativePath)
    {
        if (filter == null)
        {
            return true;
        }

        var name = Path.GetFileName(relativePath);
        var include = Patterns(filter.IncludeFiles, filter.UseRegex);
        if (include.Length > 0 && !include.Any(p => p.IsMatch(name)))
        {
            return false;
        }

        if (Patterns(filter.ExcludeFiles, filter.UseRegex).Any(p => p.IsMatch(name)))
        {
            return false;
        }

        var folders = Path.GetDirectoryName(relativePath)?.Split('/', '\\', StringSplitOptions.RemoveEmptyEntries) ?? [];
        var excludeFolders = Patterns(filter.ExcludeFolders, filter.UseRegex);
        return !folders.Any(f => excludeFolders.Any(p => p.IsMatch(f)));
    }

    private static Regex[] Patterns(string text, bool useRegex) =>
        (text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Select(p => new Regex(useRegex ? p : "^" + Regex.Escape(p).Replace("\\*", ".*").Replace("\\?", ".") + "$",
            RegexOptions.IgnoreCase))
        .ToArray();
}
