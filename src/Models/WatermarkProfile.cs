/*
 * Mutable profile that ConfigurationService serializes to JSON and reads back. Each property has a
 * public setter so the deserializer can fill it. Reference types default to empty strings rather
 * than null, and the numeric defaults are zero, which a caller must replace before drawing.
 */
using Avalonia.Media;
using Watermarker.Controls;

namespace Watermarker.Models;

/// <summary>
/// 保存在配置文件中的水印配置
/// </summary>
public class WatermarkProfile : IWatermarkProfile
{
    /// <summary>
    /// Acts as the key: saving a profile with an existing name replaces that entry, and deleting by
    /// name removes it.
    /// </summary>
    public string Name { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public FontType SelectedFont { get; set; }
    public int FontSize { get; set; }
    public Color Color { get; set; }
    public float Opacity { get; set; }
    public XAlignment XAlignment { get; set; }
    public YAlignment YAlignment { get; set; }
    public double OffsetX { get; set; }
    public double OffsetY { get; set; }
    public float Rotation { get; set; }
    public bool IsRepeat { get; set; }
    public double RepeatXSpacing { get; set; }
    public double RepeatYSpacing { get; set; }
    public bool IsBold { get; set; }
    public bool IsItalic { get; set; }
    public bool IsUnderlined { get; set; }
    public bool IsHollow { get; set; }
    public double HollowOutlineThickness { get; set; }
}
