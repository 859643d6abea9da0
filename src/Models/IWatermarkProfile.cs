/*
 * Read-only view of a saved watermark profile, keyed by its name. It stores the font as a FontType
 * value, not a font family string, and it has no overwrite flag, unlike the drawing settings.
 */
using Avalonia.Media;
using Watermarker.Controls;

namespace Watermarker.Models;

/// <summary>
/// 一个命名的水印配置
/// </summary>
public interface IWatermarkProfile
{
    string Name { get; }
    string Text { get; }
    /// <summary>
    /// Font choice as an enum value; the drawing settings carry a family name string in its place.
    /// </summary>
    FontType SelectedFont { get; }
    int FontSize { get; }
    Color Color { get; }
    float Opacity { get; }
    XAlignment XAlignment { get; }
    YAlignment YAlignment { get; }
    double OffsetX { get; }
    double OffsetY { get; }
    float Rotation { get; }
    bool IsRepeat { get; }
    double RepeatXSpacing { get; }
    double RepeatYSpacing { get; }
    bool IsBold { get; }
    bool IsItalic { get; }
    bool IsUnderlined { get; }
    bool IsHollow { get; }
    double HollowOutlineThickness { get; }
}
