namespace Watermarker.Models;

/// <summary>
/// 可选的水印字体
/// </summary>
public enum FontType
{
    宋体,
    黑体,
    楷体,
    微软雅黑,
    Arial
}
