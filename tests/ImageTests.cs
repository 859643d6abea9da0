/*
 * Renders watermarks headlessly and checks pixels. One test saves a real file and checks its size,
 * its encoder and that the watermark is drawn. The others draw the control to an off-screen bitmap
 * to measure opacity and the position of the ink.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Watermarker.Controls;
using Watermarker.Helpers;

namespace Watermarker.Tests;

public class ImageTests
{
    /// <summary>
    /// Manhattan distance over RGB, from 0 to 765; alpha is ignored.
    /// </summary>
    private static int Distance(Color a, Color b) => Math.Abs(a.R - b.R) + Math.Abs(a.G - b.G) + Math.Abs(a.B - b.B);

    [AvaloniaTheory]
    [InlineData("source.png", "target.png")]
    [InlineData("source.jpg", "target.jpeg")]
    public async Task SavedImageKeepsItsSizeAndCarriesTheWatermark(string sourceName, string targetName)
    {
        string folder = TestFiles.NewFolder();
        Color blue = Color.FromRgb(30, 60, 200);
        string source = TestFiles.Image(folder, sourceName, 400, 240, blue);
        var setting = TestFiles.NewViewModel(Path.Combine(folder, "profiles.json"));
        setting.Text = "WWWW";
        setting.FontSize = 60;
        setting.Color = Colors.White;
        setting.Rotation = 0;

        string target = Path.Combine(folder, targetName);
        await ImageFileHelper.SaveWatermarkedImageAsync(setting, source, target);

        using var saved = new Bitmap(target);
        Assert.Equal(new PixelSize(400, 240), saved.PixelSize);
        Color[,] pixels = TestFiles.Pixels(saved);
        // A corner pixel stays close to the source blue, so the background survives encoding,
        // including the lossy JPEG case.
        Assert.True(Distance(pixels[5, 5], blue) < 20);
        // Searches row 120 from x = 120 to 279 for a pixel far from blue; pure white against this
        // blue is 225 + 195 + 55 = 475.
        Assert.Contains(Enumerable.Range(120, 160), x => Distance(pixels[x, 120], blue) > 300);
        // The encoder follows the target's extension, whatever the source's is.
        byte[] head = File.ReadAllBytes(target)[..2];
        // Checks the file signature: PNG starts with 0x89 'P' and JPEG with the SOI marker FF D8.
        Assert.Equal(targetName.EndsWith(".png") ? new byte[] { 0x89, 0x50 } : new byte[] { 0xFF, 0xD8 }, head);
    }

    /// <summary>
    /// Builds a 300×300 control with a large black text on white, lets the caller change it, then
    /// lays it out and renders it at 96 DPI to read back its pixels.
    /// </summary>
    private static Color[,] Draw(Action<WatermarkControl> set)
    {
        // Black over a white image: Skia leaves semi-transparent text on a transparent surface
        // unreadable.
        string white = TestFiles.Image(TestFiles.NewFolder(), "white.png", 300, 300, Colors.White);
        var control = new WatermarkControl { Source = white, WatermarkText = "■■■", WatermarkFontSize = 40, Brush = Colors.Black, Rotation = 0 };
        set(control);
        var size = new Size(300, 300);
        control.Measure(size);
        control.Arrange(new Rect(size));
        using var bitmap = new RenderTargetBitmap(new PixelSize(300, 300), new Vector(96, 96));
        bitmap.Render(control);
        return TestFiles.Pixels(bitmap);
    }

    [AvaloniaFact]
    public void OpacityIsAppliedOnce()
    {
        Color[,] pixels = Draw(c => c.WatermarkOpacity = 0.5f);
        // Half-covered white is 128; opacity applied twice would leave 191.
        Assert.InRange(pixels.Cast<Color>().Min(p => p.R), 118, 138);
    }

    [AvaloniaFact]
    public void SingleOffsetMovesAlongTheScreenAxes()
    {
        // Ink-weighted centroid: each pixel weighs 255 minus its red value, so white adds nothing
        // and black adds the most.
        static Point Centre(Color[,] pixels)
        {
            double sum = 0, x = 0, y = 0;
            for (int i = 0; i < pixels.GetLength(0); i++)
            for (int j = 0; j < pixels.GetLength(1); j++)
            {
                int ink = 255 - pixels[i, j].R;
                sum += ink;
                x += i * ink;
                y += j * ink;
            }
            return new Point(x / sum, y / sum);
        }

        // Rotated by -45 degrees, so an offset applied along the text's own axes would move the
        // centroid diagonally.
        Point before = Centre(Draw(c => { c.Rotation = -45; c.WatermarkOpacity = 1; }));
        Point after = Centre(Draw(c => { c.Rotation = -45; c.WatermarkOpacity = 1; c.OffsetX = 40; }));

        // A 40 px X offset must shift the centroid about 40 px right and leave Y within 2 px.
        Assert.InRange(after.X - before.X, 38, 42);
        Assert.InRange(after.Y - before.Y, -2, 2);
    }
}
