/*
 * Draws a content control with an optional picture and a text watermark on top. Every styled
 * property is registered to trigger a re-render, so any change reruns Render. Render paints the
 * background, the content, the picture scaled to fit, and then the watermark. The watermark text
 * is measured once per render and handed to either the single-copy or the tiled drawing method,
 * both of which rotate each copy about its own centre. Exceptions raised anywhere in Render are
 * written to debug output, and nothing after the failing step is drawn.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using FontStyle = Avalonia.Media.FontStyle;

namespace Watermarker.Controls;

public class WatermarkControl : ContentControl, INotifyPropertyChanged
{
    /// <summary>
    /// Text to draw; if null or empty, the watermark step is skipped entirely.
    /// </summary>
    public static readonly StyledProperty<string> WatermarkTextProperty =
        AvaloniaProperty.Register<WatermarkControl, string>(nameof(WatermarkText), "水印文本");

    /// <summary>
    /// Opacity passed to PushOpacity; a value of 0 or less also skips the watermark step.
    /// </summary>
    public static readonly StyledProperty<float> WatermarkOpacityProperty =
        AvaloniaProperty.Register<WatermarkControl, float>(nameof(WatermarkOpacity), 0.8f);

    public static readonly StyledProperty<int> WatermarkFontSizeProperty =
        AvaloniaProperty.Register<WatermarkControl, int>(nameof(WatermarkFontSize), 24);

    public static readonly StyledProperty<string> WatermarkFontFamilyProperty =
        AvaloniaProperty.Register<WatermarkControl, string>(nameof(WatermarkFontFamily), "$Default");

    public static readonly StyledProperty<Color> BrushProperty =
        AvaloniaProperty.Register<WatermarkControl, Color>(nameof(Brush), Colors.LightGray);

    /// <summary>
    /// Angle in degrees, converted to radians at draw time; the default of -45 tilts the text by a
    /// quarter turn's half.
    /// </summary>
    public static readonly StyledProperty<float> RotationProperty =
        AvaloniaProperty.Register<WatermarkControl, float>(nameof(Rotation), -45);

    /// <summary>
    /// Shift applied to the watermark; the two draw methods apply it differently relative to
    /// rotation.
    /// </summary>
    public static readonly StyledProperty<double> OffsetXProperty =
        AvaloniaProperty.Register<WatermarkControl, double>(nameof(OffsetX), 0);

    public static readonly StyledProperty<double> OffsetYProperty =
        AvaloniaProperty.Register<WatermarkControl, double>(nameof(OffsetY), 0);

    /// <summary>
    /// Picture path with no default, so a null value skips the picture step.
    /// </summary>
    public static readonly StyledProperty<string> SourceProperty =
        AvaloniaProperty.Register<WatermarkControl, string>(nameof(Source));

    public static readonly StyledProperty<XAlignment> XAlignmentProperty =
        AvaloniaProperty.Register<WatermarkControl, XAlignment>(nameof(XAlignment), XAlignment.中心);

    public static readonly StyledProperty<YAlignment> YAlignmentProperty =
        AvaloniaProperty.Register<WatermarkControl, YAlignment>(nameof(YAlignment), YAlignment.中心);

    public static readonly StyledProperty<bool> IsRepeatProperty =
        AvaloniaProperty.Register<WatermarkControl, bool>(nameof(IsRepeat), false);

    /// <summary>
    /// Step between tiled copies; a value that is not above 0 stops the tiled mode from drawing
    /// anything.
    /// </summary>
    public static readonly StyledProperty<double> RepeatXSpacingProperty =
        AvaloniaProperty.Register<WatermarkControl, double>(nameof(RepeatXSpacing), 100);

    public static readonly StyledProperty<double> RepeatYSpacingProperty =
        AvaloniaProperty.Register<WatermarkControl, double>(nameof(RepeatYSpacing), 100);

    public static readonly StyledProperty<bool> IsBoldProperty =
        AvaloniaProperty.Register<WatermarkControl, bool>(nameof(IsBold), false);

    public static readonly StyledProperty<bool> IsItalicProperty =
        AvaloniaProperty.Register<WatermarkControl, bool>(nameof(IsItalic), false);

    public static readonly StyledProperty<bool> IsUnderlinedProperty =
        AvaloniaProperty.Register<WatermarkControl, bool>(nameof(IsUnderlined), false);

    /// <summary>
    /// When set, only the glyph outlines are stroked, using HollowOutlineThickness as the pen
    /// width.
    /// </summary>
    public static readonly StyledProperty<bool> IsHollowProperty =
        AvaloniaProperty.Register<WatermarkControl, bool>(nameof(IsHollow), false);

    public static readonly StyledProperty<double> HollowOutlineThicknessProperty =
        AvaloniaProperty.Register<WatermarkControl, double>(nameof(HollowOutlineThickness), 1);

    static WatermarkControl()
    {
        // Marks each property as affecting rendering, so setting any of them invalidates the
        // visual and Render runs again.
        AffectsRender<WatermarkControl>(
            WatermarkTextProperty,
            WatermarkOpacityProperty,
            WatermarkFontSizeProperty,
            WatermarkFontFamilyProperty,
            BrushProperty,
            RotationProperty,
            OffsetXProperty,
            OffsetYProperty,
            SourceProperty,
            XAlignmentProperty,
            YAlignmentProperty,
            IsRepeatProperty,
            RepeatXSpacingProperty,
            RepeatYSpacingProperty,
            IsBoldProperty,
            IsItalicProperty,
            IsUnderlinedProperty,
            IsHollowProperty,
            HollowOutlineThicknessProperty);
    }

    public WatermarkControl()
    {
        // Gives the background step a brush by default; setting Background to null skips the fill.
        Background = Brushes.Transparent;
    }

    public string WatermarkText
    {
        get { return GetValue(WatermarkTextProperty); }
        set { SetValue(WatermarkTextProperty, value); }
    }

    public float WatermarkOpacity
    {
        get { return GetValue(WatermarkOpacityProperty); }
        set { SetValue(WatermarkOpacityProperty, value); }
    }

    public int WatermarkFontSize
    {
        get { return GetValue(WatermarkFontSizeProperty); }
        set { SetValue(WatermarkFontSizeProperty, value); }
    }

    public double OffsetX
    {
        get { return GetValue(OffsetXProperty); }
        set { SetValue(OffsetXProperty, value); }
    }

    public double OffsetY
    {
        get { return GetValue(OffsetYProperty); }
        set { SetValue(OffsetYProperty, value); }
    }

    public string WatermarkFontFamily
    {
        get { return GetValue(WatermarkFontFamilyProperty); }
        set { SetValue(WatermarkFontFamilyProperty, value); }
    }

    /// <summary>
    /// Holds a colour, not a brush; a new SolidColorBrush is built from it each time something is
    /// drawn.
    /// </summary>
    public Color Brush
    {
        get { return GetValue(BrushProperty); }
        set { SetValue(BrushProperty, value); }
    }

    public float Rotation
    {
        get { return GetValue(RotationProperty); }
        set { SetValue(RotationProperty, value); }
    }

    public string Source
    {
        get { return GetValue(SourceProperty); }
        set { SetValue(SourceProperty, value); }
    }

    public YAlignment YAlignment
    {
        get { return GetValue(YAlignmentProperty); }
        set { SetValue(YAlignmentProperty, value); }
    }

    public XAlignment XAlignment
    {
        get { return GetValue(XAlignmentProperty); }
        set { SetValue(XAlignmentProperty, value); }
    }

    public bool IsRepeat
    {
        get { return GetValue(IsRepeatProperty); }
        set { SetValue(IsRepeatProperty, value); }
    }

    public double RepeatXSpacing
    {
        get { return GetValue(RepeatXSpacingProperty); }
        set { SetValue(RepeatXSpacingProperty, value); }
    }

    public double RepeatYSpacing
    {
        get { return GetValue(RepeatYSpacingProperty); }
        set { SetValue(RepeatYSpacingProperty, value); }
    }

    public bool IsBold
    {
        get { return GetValue(IsBoldProperty); }
        set { SetValue(IsBoldProperty, value); }
    }

    public bool IsItalic
    {
        get { return GetValue(IsItalicProperty); }
        set { SetValue(IsItalicProperty, value); }
    }

    public bool IsUnderlined
    {
        get { return GetValue(IsUnderlinedProperty); }
        set { SetValue(IsUnderlinedProperty, value); }
    }

    public bool IsHollow
    {
        get { return GetValue(IsHollowProperty); }
        set { SetValue(IsHollowProperty, value); }
    }

    public double HollowOutlineThickness
    {
        get { return GetValue(HollowOutlineThicknessProperty); }
        set { SetValue(HollowOutlineThicknessProperty, value); }
    }

    /// <summary>
    /// Layers are painted in order, so later layers cover earlier ones: background, content,
    /// picture, content again, watermark.
    /// </summary>
    public override void Render(DrawingContext context)
    {
        try
        {
            // 确保控件有尺寸
            if (Bounds.Width <= 0 || Bounds.Height <= 0)
                return;

            // 渲染背景
            if (Background != null)
            {
                // Fills from the control's local origin over its own size, since drawing
                // coordinates here are local to the control.
                context.FillRectangle(Background, new Rect(Bounds.Size), 0);
            }

            // 渲染内容
            base.Render(context);

            // 渲染图片（在水印之前）
            if (!string.IsNullOrEmpty(Source))
            {
                // Source is a file path, and it is decoded again on every render and released
                // once drawn.
                using var bitmap = new Bitmap(Source);
                if (bitmap != null)
                {
                    // The smaller ratio keeps the aspect; for bounds 400x300 and an 800x400
                    // picture, scale = min(0.5, 0.75) = 0.5, giving 400x200.
                    var imageSize = bitmap.Size;
                    // 计算图片缩放比例，保持宽高比
                    var scale = Math.Min(Bounds.Width / imageSize.Width,
                                        Bounds.Height / imageSize.Height);

                    // 计算缩放后的尺寸
                    var scaledWidth = imageSize.Width * scale;
                    var scaledHeight = imageSize.Height * scale;

                    // 计算居中位置
                    var x = (Bounds.Width - scaledWidth) / 2;
                    // Centres the leftover space; continuing the example, x = (400-400)/2 = 0 and
                    // y = (300-200)/2 = 50.
                    var y = (Bounds.Height - scaledHeight) / 2;

                    // 目标矩形
                    var destRect = new Rect(x, y, scaledWidth, scaledHeight);

                    // 源矩形 - 使用重载方法绘制整个图片
                    var sourceRect = new Rect(0, 0, imageSize.Width, imageSize.Height);

                    context.DrawImage(bitmap, sourceRect, destRect);
                }
            }

            // 再次渲染子元素（确保子元素在背景之后）
            base.Render(context);

            // 渲染水印（在最上层）
            if (!string.IsNullOrEmpty(WatermarkText) && WatermarkOpacity > 0)
            {
                var fontSize = WatermarkFontSize;
                // The draw methods apply the opacity once with PushOpacity.
                var brush = new SolidColorBrush(Brush); // 使用Brush属性
                var opacity = WatermarkOpacity;
                var rotation = Rotation;
                var fontFamily = WatermarkFontFamily;

                // Returns from Render itself, so on a font size of 0 or less the picture is still
                // shown but no watermark.
                if (fontSize <= 0 || brush == null || fontFamily == null)
                    return;

                // 设置字体样式
                FontStyle fontStyle = IsItalic ? FontStyle.Italic : FontStyle.Normal;
                FontWeight fontWeight = IsBold ? FontWeight.Bold : FontWeight.Normal;

                // The brush set here is the text foreground used by DrawText and by the geometry;
                // its transparency comes only from the pushed opacity.
                var formattedText = new FormattedText(
                    WatermarkText,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(fontFamily, fontStyle, fontWeight),
                    fontSize,
                    brush);

                // 设置下划线
                if (IsUnderlined)
                {
                    formattedText.SetTextDecorations(TextDecorations.Underline);
                }

                // 计算文本实际尺寸
                var textWidth = formattedText.Width;
                // These measured sizes drive both the alignment offsets and the rotation centre in
                // the draw methods.
                var textHeight = formattedText.Height;

                // 绘制水印
                if (!IsRepeat)
                {
                    // 单个水印模式
                    DrawSingleWatermark(context, formattedText, opacity, rotation, textWidth, textHeight);
                }
                else
                {
                    // 重复水印模式
                    DrawRepeatWatermark(context, formattedText, opacity, rotation, textWidth, textHeight);
                }
            }
        }
        catch (Exception ex)
        {
            // 防止在设计时因异常导致崩溃
            System.Diagnostics.Debug.WriteLine($"水印渲染错误: {ex.Message}");
        }
    }

    // 绘制单个水印
    private void DrawSingleWatermark(DrawingContext context, FormattedText formattedText,
        double opacity, float rotation, double textWidth, double textHeight)
    {
        // 根据停靠位置计算水印位置
        double x = 0, y = 0;

        // 计算X轴位置
        switch (XAlignment)
        {
            // The switch only handles three cases; any other XAlignment value leaves x at 0.
            case XAlignment.左边:
                x = 0;
                break;
            case XAlignment.中心:
                x = (Bounds.Width - textWidth) / 2;
                break;
            case XAlignment.右边:
                // Right-aligns the text; if the text is wider than the control, x goes negative
                // and the text starts off the left edge.
                x = Bounds.Width - textWidth;
                break;
        }

        // 计算Y轴位置
        switch (YAlignment)
        {
            case YAlignment.顶部:
                y = 0;
                break;
            case YAlignment.中心:
                y = (Bounds.Height - textHeight) / 2;
                break;
            case YAlignment.下边:
                // Bottom-aligns; for a height of 200 and text height 30, y = 170.
                y = Bounds.Height - textHeight;
                break;
        }

        // 旋转矩阵
        var centerX = x + textWidth / 2;
        var centerY = y + textHeight / 2;
        // Degrees to radians; the default -45 becomes -π/4.
        var angle = rotation * Math.PI / 180;
        // Avalonia matrices apply left to right: move the text centre to the origin, rotate, move
        // back, then add the offset, so the offset moves along the screen's axes.
        var matrix = Matrix.CreateTranslation(-centerX, -centerY) *
                     Matrix.CreateRotation(angle) *
                     Matrix.CreateTranslation(centerX, centerY) *
                     Matrix.CreateTranslation(OffsetX, OffsetY);

        // The transform is pushed first and the opacity second; both are popped in reverse order
        // when the using blocks end.
        using (context.PushTransform(matrix))
        using (context.PushOpacity(opacity))
        {
            // Outline mode builds geometry at the same point DrawText would use, so both modes
            // line up with the rotation centre.
            if (IsHollow)
            {
                // 镂空效果 - 只绘制轮廓
                var pen = new Pen(new SolidColorBrush(Brush), HollowOutlineThickness);

                // 获取文本几何
                var geometry = formattedText.BuildGeometry(new Point(x, y));
                // Only draws if geometry was returned, with no fill and just the pen stroke.
                if (geometry != null)
                    context.DrawGeometry(null, pen, geometry);
            }
            else
            {
                context.DrawText(formattedText, new Point(x, y));
            }
        }
    }

    // 绘制重复水印
    private void DrawRepeatWatermark(DrawingContext context, FormattedText formattedText,
        double opacity, float rotation, double textWidth, double textHeight)
    {
        // Written as "not greater than 0" so that 0, negative and NaN spacing all return here;
        // otherwise the loop variables would never move past their limits.
        if (!(RepeatXSpacing > 0) || !(RepeatYSpacing > 0))
            return;

        // Converts once outside the loops, since every tile uses the same angle.
        var angle = rotation * Math.PI / 180;

        // Opacity is pushed once for the whole grid, rather than once per tile.
        using (context.PushOpacity(opacity))
        {
            // 重复绘制整个屏幕
            for (double yPos = -Bounds.Height; yPos < Bounds.Height * 2; yPos += RepeatYSpacing)
            {
                // The grid runs from minus one size to twice the size, so rotated copies still
                // cover the corners; for 300x200 bounds with spacing 100 that is 9 columns by 6
                // rows, or 54 copies.
                for (double xPos = -Bounds.Width; xPos < Bounds.Width * 2; xPos += RepeatXSpacing)
                {
                    // 计算当前水印位置
                    var x = xPos + OffsetX;
                    // Unlike single mode, the offset shifts the tile before its centre is
                    // computed, so each copy rotates about its shifted centre.
                    var y = yPos + OffsetY;

                    // 计算旋转中心点
                    var centerX = x + textWidth / 2;
                    var centerY = y + textHeight / 2;

                    // 创建绕中心点旋转的矩阵
                    var matrix = Matrix.CreateTranslation(-centerX, -centerY) *
                                 Matrix.CreateRotation(angle) *
                                 Matrix.CreateTranslation(centerX, centerY);

                    // Each tile pushes and pops its own transform, so rotations do not add up
                    // across tiles.
                    using (context.PushTransform(matrix))
                    {
                        if (IsHollow)
                        {
                            // A new pen and brush are built for every tile in outline mode.
                            var pen = new Pen(new SolidColorBrush(Brush), HollowOutlineThickness);
                            var geometry = formattedText.BuildGeometry(new Point(x, y));
                            if (geometry != null)
                                context.DrawGeometry(null, pen, geometry);
                        }
                        else
                        {
                            // Filled mode draws the same measured text object at each grid point.
                            context.DrawText(formattedText, new Point(x, y));
                        }
                    }
                }
            }
        }
    }
}
