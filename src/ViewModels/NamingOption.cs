namespace Watermarker.ViewModels;

/// <summary>
/// 批量应用时保存文件的命名方式
/// </summary>
public enum NamingOption
{
    KeepOriginal,
    AddToOriginal
}
