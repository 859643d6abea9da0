namespace Watermarker.ViewModels;

/// <summary>
/// 批量应用时文件的保存位置
/// </summary>
public enum OutputLocation
{
    SameFolder,
    CustomFolder,
    DontSave
}
