/*
 * File and directory rows shown by the file grids; module models derive from them.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using ArchiveMaster.Enums;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;

namespace ArchiveMaster.Models;

public partial class SimpleFileInfo : ObservableObject
{
    public SimpleFileInfo()
    {
        IsChecked = true;
    }

    public SimpleFileInfo(FileSystemInfo file, string topDir) : this()
    {
        Name = file.Name;
        Path = file.FullName;
        RelativePath = System.IO.Path.GetRelativePath(topDir, file.FullName);
        Time = file.LastWriteTime;
        Length = file is FileInfo f ? f.Length : 0;
        IsDir = file is DirectoryInfo;
    }

    [ObservableProperty] public partial string Name { get; set; }
    [ObservableProperty] public partial string Path { get; set; }
    [ObservableProperty] public partial string RelativePath { get; set; }
    [ObservableProperty] public partial long Length { get; set; }
    [ObservableProperty] public partial DateTime Time { get; set; }
    [ObservableProperty] public partial bool IsDir { get; set; }
    [JsonIgnore] [ObservableProperty] public partial bool IsChecked { get; set; }
    [JsonIgnore] [ObservableProperty] public partial ProcessStatus Status { get; set; }
    [JsonIgnore] [ObservableProperty] public partial string Message { get; set; }

    public void Complete(string message = null)
    {
        Status = ProcessStatus.Completed;
        Message = message;
    }

    public void Error(string message)
    {
        Status = ProcessStatus.Error;
        Message = message;
    }

    /// <summary>Rows change while a step runs off the UI thread; the grid hears of it on the UI thread.</summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        if (Dispatcher.UIThread.CheckAccess())
        {
            base.OnPropertyChanged(e);
        }
        else
        {
            Dispatcher.UIThread.Post(() => base.OnPropertyChanged(e));
        }
    }
}

public class SimpleDirInfo : SimpleFileInfo
{
    public SimpleDirInfo()
    {
        IsDir = true;
    }

    public SimpleDirInfo(FileSystemInfo dir, string topDir) : base(dir, topDir)
    {
        IsDir = true;
    }

    public List<SimpleFileInfo> Subs { get; set; } = new();

    /// <summary>Files under this node at any depth.</summary>
    public IEnumerable<SimpleFileInfo> Flatten() =>
        Subs.SelectMany(s => s is SimpleDirInfo d ? d.Flatten() : [s]);

    /// <summary>Returns the child directory at a '/'- or '\'-separated relative path, creating missing ones.</summary>
    public SimpleDirInfo GetOrAddDir(string relativeDir)
    {
        var dir = this;
        foreach (var part in relativeDir.Split('/', '\\', StringSplitOptions.RemoveEmptyEntries))
        {
            var next = dir.Subs.OfType<SimpleDirInfo>().FirstOrDefault(d => d.Name == part);
            if (next == null)
            {
                next = new SimpleDirInfo
                {
                    Name = part,
                    RelativePath = System.IO.Path.Combine(dir.RelativePath ?? "", part),
                    Path = dir.Path == null ? null : System.IO.Path.Combine(dir.Path, part),
                };
                dir.Subs.Add(next);
            }

            dir = next;
        }

        return dir;
    }

    /// <summary>Places a file by its RelativePath, creating the folders on the way.</summary>
    public void AddFile(SimpleFileInfo file)
    {
        GetOrAddDir(System.IO.Path.GetDirectoryName(file.RelativePath) ?? "").Subs.Add(file);
    }
}
