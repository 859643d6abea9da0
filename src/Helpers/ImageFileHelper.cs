/*
 * Renders a source image with its watermark into a file at the image's pixel size. It reads the
 * size from the file, builds a WatermarkControl from the setting, lays it out at that size,
 * renders it into a bitmap, and chooses the encoder from the target's extension. All the work runs
 * synchronously before the task returns.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using Watermarker.Controls;
using Watermarker.Models;

namespace Watermarker.Helpers;

public static class ImageFileHelper
{
    /// <summary>
    /// Draws the source image with its watermark at the image's own pixel size, through the same
    /// WatermarkControl as the preview, and writes it as JPEG for .jpg/.jpeg and PNG otherwise.
    /// </summary>
    public static Task SaveWatermarkedImageAsync(IWatermarkSetting setting, string sourcePath, string targetPath)
    {
        PixelSize pixelSize;
        // The bitmap is opened only to read its size and is disposed before the control loads the
        // same path again.
        using (var source = new Bitmap(sourcePath))
        {
            pixelSize = source.PixelSize;
        }
        var size = new Size(pixelSize.Width, pixelSize.Height);

        var control = new WatermarkControl
        {
            Source = sourcePath,
            WatermarkText = setting.Text,
            WatermarkOpacity = setting.Opacity,
            WatermarkFontFamily = setting.FontFamily,
            WatermarkFontSize = setting.FontSize,
            Brush = setting.Color,
            OffsetX = setting.OffsetX,
            OffsetY = setting.OffsetY,
            Rotation = setting.Rotation,
            XAlignment = setting.XAlignment,
            YAlignment = setting.YAlignment,
            IsRepeat = setting.IsRepeat,
            RepeatXSpacing = setting.RepeatXSpacing,
            RepeatYSpacing = setting.RepeatYSpacing,
            IsBold = setting.IsBold,
            IsItalic = setting.IsItalic,
            IsUnderlined = setting.IsUnderlined,
            IsHollow = setting.IsHollow,
            HollowOutlineThickness = setting.HollowOutlineThickness,
        };
        // Layout runs before Render so that the control's bounds match the image when it is drawn.
        control.Measure(size);
        control.Arrange(new Rect(size));

        // At 96 DPI one device-independent unit is one pixel.
        using var bitmap = new RenderTargetBitmap(pixelSize, new Vector(96, 96));
        bitmap.Render(control);

        // Lower-casing lets "photo.JPEG" match ".jpeg"; a name with no extension gets PNG.
        string extension = Path.GetExtension(targetPath).ToLowerInvariant();
        BitmapEncoderOptions options = extension is ".jpg" or ".jpeg"
            ? JpegBitmapEncoderOptions.Default
            : PngBitmapEncoderOptions.Default;
        bitmap.Save(targetPath, options);
        // Because the method is not async, errors from loading or saving are thrown by the call
        // itself rather than through the returned task.
        return Task.CompletedTask;
    }
}
