/*
 * Entry point: it registers the profile storage service as a singleton in the global container and
 * then starts the Avalonia desktop app, which uses the platform backend and logs to trace output.
 */
using Avalonia;
using Microsoft.Extensions.DependencyInjection;
using Watermarker.Helpers;
using Watermarker.Services;
using Watermarker.Services.Interface;

namespace Watermarker;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // MainWindowViewModel reads the services in its constructor, so they are built first.
        AppHelper.Services = new ServiceCollection()
            .AddSingleton<IConfigurationService, ConfigurationService>()
            .BuildServiceProvider();
        // Blocks until the last window closes and the app shuts down.
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}
