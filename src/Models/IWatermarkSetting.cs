/*
 * Values that the image saver reads while it draws a watermark. The batch window view model is
 * given one of these and forwards its overwrite checkbox to the one settable member, so both
 * windows see the same flag.
 */
using Avalonia.Media;
using Watermarker.Controls;

namespace Watermarker.Models;

/// <summary>
/// 绘制水印时读取的设置
/// </summary>
public interface IWatermarkSetting
{
    string Text { get; }
    string FontFamily { get; }
    int FontSize { get; }
    Color Color { get; }
    float Opacity { get; }
    float Rotation { get; }
    double OffsetX { get; }
    double OffsetY { get; }
    XAlignment XAlignment { get; }
    YAlignment YAlignment { get; }
    bool IsRepeat { get; }
    double RepeatXSpacing { get; }
    double RepeatYSpacing { get; }
    bool IsBold { get; }
    bool IsItalic { get; }
    bool IsUnderlined { get; }
    bool IsHollow { get; }
    double HollowOutlineThickness { get; }

    /// <summary>
    /// 批量应用时是否覆盖已存在的文件
    /// </summary>
    bool IsOverride { get; set; }
}
