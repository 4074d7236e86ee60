/*
 * The start: builds the Avalonia app on the platform's own windowing.
 */
using Avalonia;

namespace ArchiveMaster;

public static class Program
{
    [STAThread]
    public static void Main(string[] args) =>
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UsePlatformDetect();
}
