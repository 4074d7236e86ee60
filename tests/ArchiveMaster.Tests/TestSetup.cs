/*
 * Runs the tests on the program's real App under Avalonia's headless platform, one at a time,
 * with the config file kept in a folder of the test run.
 */
using ArchiveMaster;
using ArchiveMaster.Tests;
using ArchiveMaster.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.Messaging;

[assembly: AvaloniaTestApplication(typeof(TestSetup))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArchiveMaster.Tests;

public static class TestSetup
{
    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateTempSubdirectory("am-config").FullName);
        return AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    /// <summary>Opens the panel of a view model type from the main window, as choosing it in the list does.</summary>
    public static (Control Panel, TViewModel ViewModel) Open<TViewModel>()
    {
        var info = MainWindow.Modules.SelectMany(m => m.Panels).Single(p => p.ViewModelType == typeof(TViewModel));
        var window = new MainWindow();
        window.Show();
        // The tests answer the dialog messages themselves, as the window does.
        WeakReferenceMessenger.Default.UnregisterAll(window);
        var panel = window.OpenPanel(info);
        return (panel, (TViewModel)panel.DataContext);
    }

    public static string NewDir() => Directory.CreateTempSubdirectory("am").FullName;

    /// <summary>Writes a file under a root (creating folders), optionally with a modified time.</summary>
    public static string Write(string root, string relativePath, string content = "x", DateTime? time = null)
    {
        var path = Path.Combine(root, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);
        if (time.HasValue)
        {
            File.SetLastWriteTime(path, time.Value);
        }

        return path;
    }

    /// <summary>Relative paths of every file under a folder, sorted, with '/' separators.</summary>
    public static string[] Files(string root) =>
        Directory.EnumerateFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => Path.GetRelativePath(root, f).Replace('\\', '/')).Order().ToArray();
}
