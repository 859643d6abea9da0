/*
 * Test helpers: each call gets its own temporary folder, a main view model is built over a chosen
 * profile file by swapping the global service container, one-colour images are written as PNG or
 * JPEG, and any bitmap's pixels are read back as a column-first Color grid.
 */
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Microsoft.Extensions.DependencyInjection;
using Watermarker.Helpers;
using Watermarker.Services;
using Watermarker.Services.Interface;
using Watermarker.ViewModels;

namespace Watermarker.Tests;

/// <summary>
/// Temporary folders, images and pixels for the tests.
/// </summary>
internal static class TestFiles
{
    public static string NewFolder()
    {
        // A new GUID per call keeps test runs from sharing files.
        string folder = Path.Combine(Path.GetTempPath(), "watermarker-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// A main window view model over a new, empty profile file, as the program builds it.
    /// </summary>
    public static MainWindowViewModel NewViewModel(string profileFile)
    {
        // Replaces the global container, because the view model's constructor reads its services
        // from there.
        AppHelper.Services = new ServiceCollection()
            .AddSingleton<IConfigurationService>(new ConfigurationService(profileFile))
            .BuildServiceProvider();
        return new MainWindowViewModel();
    }

    /// <summary>
    /// Writes a one-colour image in the format that the extension names.
    /// </summary>
    public static string Image(string folder, string name, int width, int height, Color color)
    {
        // BGRA, unpremultiplied, so the bytes below go in B, G, R, A order.
        using var bitmap = new WriteableBitmap(new PixelSize(width, height), new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Unpremul);
        using (var frame = bitmap.Lock())
        {
            // Fills one row and copies it to every line, stepping by RowBytes because the stride
            // can be wider than width × 4.
            var row = new byte[width * 4];
            for (int x = 0; x < width; x++)
            {
                row[x * 4] = color.B;
                row[x * 4 + 1] = color.G;
                row[x * 4 + 2] = color.R;
                row[x * 4 + 3] = color.A;
            }
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(row, 0, frame.Address + y * frame.RowBytes, row.Length);
            }
        }
        string path = Path.Combine(folder, name);
        // Only a ".jpg" name gets JPEG; every other name, ".jpeg" included, is written as PNG.
        bitmap.Save(path, path.EndsWith(".jpg") ? JpegBitmapEncoderOptions.Default : PngBitmapEncoderOptions.Default);
        return path;
    }

    /// <summary>
    /// The bitmap's pixels as unpremultiplied colours, row by row.
    /// </summary>
    public static Color[,] Pixels(Bitmap bitmap)
    {
        PixelSize size = bitmap.PixelSize;
        // Copying into a known BGRA unpremultiplied buffer fixes the byte order whatever the
        // source's own format is.
        using var copy = new WriteableBitmap(size, new Vector(96, 96), PixelFormat.Bgra8888, AlphaFormat.Unpremul);
        using var frame = copy.Lock();
        bitmap.CopyPixels(frame);
        var pixels = new Color[size.Width, size.Height];
        var row = new byte[size.Width * 4];
        for (int y = 0; y < size.Height; y++)
        {
            Marshal.Copy(frame.Address + y * frame.RowBytes, row, 0, row.Length);
            for (int x = 0; x < size.Width; x++)
            {
                // Indexed [x, y], column first, which is how the tests use pixels[x, 120].
                pixels[x, y] = Color.FromArgb(row[x * 4 + 3], row[x * 4 + 2], row[x * 4 + 1], row[x * 4]);
            }
        }
        return pixels;
    }
}
