/*
 * Lists the files or folders to run a command on, with placeholders replaced, and runs the program
 * for each checked one.
 */
using System.Diagnostics;
using System.Text;
using ArchiveMaster.Configs;
using ArchiveMaster.Enums;
using ArchiveMaster.Models;
using ArchiveMaster.Utilities;

namespace ArchiveMaster.Services;

public class BatchCommandLineService(BatchCommandLineConfig config) : TwoStepServiceBase<BatchCommandLineConfig>(config)
{
    /// <summary>
    /// This collects the output of all entries. The per-file action appends to it under a lock on
    /// this builder.
    /// </summary>
    private readonly StringBuilder output = new();

    public List<BatchCommandLineFileInfo> Files { get; private set; }

    public string ProcessOutput => output.ToString();

    public override Task InitializeAsync(CancellationToken token)
    {
        FileHelper.CheckDir(Config.Dir, "目录");
        var root = new DirectoryInfo(Config.Dir);
        // This depends on enum order: SpecialLevelFiles and every value after it are
        // level-restricted.
        bool levelOnly = Config.Target >= BatchTarget.SpecialLevelFiles;
        // For example, AllFilesAndDirs leaves both files and dirs true, while SpecialLevelDirs
        // gives dirs only.
        bool files = Config.Target is not (BatchTarget.AllDirs or BatchTarget.SpecialLevelDirs);
        bool dirs = Config.Target is not (BatchTarget.AllFiles or BatchTarget.SpecialLevelFiles);
        // The file filter applies to files only; folders pass whenever dirs is on.
        Files = root.EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
            .Where(f => f is FileInfo ? files && Config.Filter.IsMatched(Path.GetRelativePath(Config.Dir, f.FullName)) : dirs)
            .Where(f => !levelOnly || Level(f) == Config.Level)
            .Select(f => new BatchCommandLineFileInfo(f, Config.Dir)
            {
                CommandLine = ReplacePlaceholders(Config.Arguments, f, Config.Dir),
                AutoCreateDir = ReplacePlaceholders(Config.AutoCreateDir, f, Config.Dir),
            })
            .ToList();
        return Task.CompletedTask;

        // For example, "a/b.txt" under Dir splits into two segments and is level 2.
        int Level(FileSystemInfo f) => Path.GetRelativePath(Config.Dir, f.FullName).Split(Path.DirectorySeparatorChar).Length;
    }

    public override Task ExecuteAsync(CancellationToken token)
    {
        // Only the rows checked at this moment are run; ToList fixes that set.
        ForEach(Files.Where(f => f.IsChecked).ToList(), file =>
        {
            if (!string.IsNullOrWhiteSpace(file.AutoCreateDir))
            {
                Directory.CreateDirectory(file.AutoCreateDir);
            }

            using var process = Process.Start(CreateStartInfo(Config.Program, file.CommandLine))!;
            // Standard error is drained asynchronously while standard output is read to its end.
            // Neither redirected pipe can then fill and stall the child.
            var error = process.StandardError.ReadToEndAsync(token);
            file.ProcessOutput = process.StandardOutput.ReadToEnd();
            file.ProcessError = error.Result;
            // ExitCode can be read only after the process has exited.
            process.WaitForExit();
            lock (output)
            {
                output.Append(file.ProcessOutput);
            }

            if (process.ExitCode != 0)
            {
                file.Error($"退出代码：{process.ExitCode}");
            }
        }, token);
        return Task.CompletedTask;
    }

    /// <summary>
    /// A program given with its own flag ("/bin/bash -c", "cmd /c", "powershell -Command") takes the
    /// whole argument line as one argument after the flag; a bare program takes it as usual.
    /// </summary>
    public static ProcessStartInfo CreateStartInfo(string program, string arguments)
    {
        // For example, "cmd /c" with "echo a" gives the executable cmd and the arguments "/c" and
        // "echo a". A bare "ffmpeg" receives the argument line as one raw string.
        var parts = (program ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length == 0)
        {
            throw new ArgumentException("程序为空");
        }

        var info = new ProcessStartInfo(parts[0])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        if (parts.Length == 1)
        {
            info.Arguments = arguments;
        }
        else
        {
            foreach (var flag in parts.Skip(1).Append(arguments))
            {
                info.ArgumentList.Add(flag);
            }
        }

        return info;
    }

    public static string ReplacePlaceholders(string text, FileSystemInfo file, string root)
    {
        var dir = Path.GetDirectoryName(file.FullName)!;
        // Null text gives null. For root "/r" and file "/r/a/b.txt", <RelativePath> is "a/b.txt",
        // <DirRelPath> is "a", <NameWithoutExtension> is "b" and <Extension> is ".txt".
        return text?
            .Replace("<Path>", file.FullName)
            .Replace("<NameWithoutExtension>", Path.GetFileNameWithoutExtension(file.Name))
            .Replace("<Name>", file.Name)
            .Replace("<Extension>", file.Extension)
            .Replace("<RelativePath>", Path.GetRelativePath(root, file.FullName))
            .Replace("<DirPath>", dir)
            .Replace("<DirRelPath>", Path.GetRelativePath(root, dir));
    }
}
