using Avalonia;
using Avalonia.Headless;
using Watermarker.Tests;

[assembly: AvaloniaTestApplication(typeof(TestAppBuilder))]
// One App for the whole run: App.Initialize takes the single-instance mutex, so a second App in
// the same process would end it.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

namespace Watermarker.Tests;

/// <summary>
/// Starts the real App headless, drawing with Skia so that bitmaps hold real pixels.
/// </summary>
public class TestAppBuilder
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
