/*
 * Describes one file in the batch list: it keeps the file's path and name, works out a readable
 * size text once, and exposes a selection flag that the view can bind to.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Watermarker.Models;

/// <summary>
/// 批量应用列表中的一个文件
/// </summary>
public partial class FileItem : ObservableObject
{
    private static readonly string[] units = { "B", "KB", "MB", "GB" };

    public FileItem(string filePath)
    {
        FilePath = filePath;
        Name = Path.GetFileName(filePath);

        double size = new FileInfo(filePath).Length;
        int unit = 0;
        // Divides by 1024 until the value is under 1024 or the unit reaches GB; for example, 1536
        // bytes gives 1.5 and "KB", and 1023 bytes stays "1023 B" with no decimals.
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        Size = unit == 0 ? $"{size} {units[0]}" : $"{size:0.##} {units[unit]}";
    }

    [ObservableProperty]
    public partial bool IsSelected { get; set; }

    public string Name { get; }

    public string FilePath { get; }

    /// <summary>
    /// 文件大小的可读文本，如 "1.5 MB"
    /// </summary>
    public string Size { get; }
}
