namespace Watermarker.Controls;

/// <summary>
/// 水印水平方向的停靠位置
/// </summary>
public enum XAlignment
{
    左边,
    中心,
    右边
}
