namespace Watermarker.Controls;

/// <summary>
/// 水印垂直方向的停靠位置
/// </summary>
public enum YAlignment
{
    顶部,
    中心,
    下边
}
