/*
 * Small file helpers shared by the jobs.
 */
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using ArchiveMaster.Configs;

namespace ArchiveMaster.Utilities;

public static partial class FileHelper
{
    /// <summary>Files under a folder and its subfolders that pass the filter, with their paths relative to it.</summary>
    public static IEnumerable<FileInfo> EnumerateFiles(string dir, FileFilterConfig filter = null) =>
        new DirectoryInfo(dir).EnumerateFiles("*", SearchOption.AllDirectories)
            .Where(f => filter.IsMatched(Path.GetRelativePath(dir, f.FullName)));

    /// <summary>Throws the message a panel shows when a folder field is empty or names no folder.</summary>
    public static void CheckDir(string dir, string label)
    {
        if (string.IsNullOrWhiteSpace(dir))
        {
            throw new ArgumentException($"{label}为空");
        }

        if (!Directory.Exists(dir))
        {
            throw new DirectoryNotFoundException($"{label}不存在：{dir}");
        }
    }

    public static string GetSha1(string file)
    {
        using var stream = File.OpenRead(file);
        return Convert.ToHexString(SHA1.HashData(stream));
    }

    /// <summary>The path itself when free, else the first "name (n).ext" that is.</summary>
    public static string GetUniqueFileName(string path)
    {
        var candidate = path;
        for (int i = 2; File.Exists(candidate) || Directory.Exists(candidate); i++)
        {
            candidate = Path.Combine(Path.GetDirectoryName(path)!,
                $"{Path.GetFileNameWithoutExtension(path)} ({i}){Path.GetExtension(path)}");
        }

        return candidate;
    }

    public static void CreateHardLink(string link, string existingFile)
    {
        bool ok = OperatingSystem.IsWindows()
            ? CreateHardLinkW(link, existingFile, IntPtr.Zero)
            : LinkUnix(existingFile, link) == 0;
        if (!ok)
        {
            throw new IOException($"无法创建硬链接：{link}（错误{Marshal.GetLastPInvokeError()}）");
        }
    }

    [LibraryImport("libc", EntryPoint = "link", StringMarshalling = StringMarshalling.Utf8, SetLastError = true)]
    private static partial int LinkUnix(string oldPath, string newPath);

    [LibraryImport("kernel32.dll", EntryPoint = "CreateHardLinkW", StringMarshalling = StringMarshalling.Utf16, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool CreateHardLinkW(string link, string existingFile, IntPtr securityAttributes);
}
