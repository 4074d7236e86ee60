/*
 * Loads the application's XAML, opens the main window and saves the configs on exit.
 */
using ArchiveMaster.Configs;
using ArchiveMaster.Views;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;

namespace ArchiveMaster;

public class App : Application
{
    public override void Initialize() => AvaloniaXamlLoader.Load(this);

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            desktop.MainWindow = new MainWindow();
            desktop.Exit += (_, _) => AppConfig.Save();
        }

        base.OnFrameworkInitializationCompleted();
    }
}
