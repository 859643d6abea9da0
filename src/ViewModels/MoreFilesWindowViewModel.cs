/*
 * Backs the batch window. The user builds a list of files, picks where the output goes and how
 * each file is named, and Save writes a watermarked copy of each file with the setting object
 * passed in from the main window. Checks run before any file is written. Each file then counts as
 * saved, skipped (its target exists and overwrite is off) or failed, and the counts end up in
 * Message. The overwrite flag lives on the shared setting, so changing it here changes it in the
 * main window too.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Watermarker.Helpers;
using Watermarker.Models;

namespace Watermarker.ViewModels;

/// <summary>
/// 应用到多个文件：用主窗口当前的设置给列表中的每个文件加水印
/// </summary>
public partial class MoreFilesWindowViewModel : ViewModelBase
{
    private readonly IWatermarkSetting setting;

    public MoreFilesWindowViewModel(IWatermarkSetting setting)
    {
        this.setting = setting;
        // FileCount is computed, so a change to the collection has to raise its change notice by
        // hand.
        Files.CollectionChanged += (s, e) => OnPropertyChanged(nameof(FileCount));
    }

    public ObservableCollection<FileItem> Files { get; } = new ObservableCollection<FileItem>();

    public int FileCount => Files.Count;

    [ObservableProperty]
    public partial bool IsAllSelected { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotDontSave))]
    public partial OutputLocation SelectedOutputLocation { get; set; }

    /// <summary>
    /// False only when the user chose not to save, so the view can turn off the output controls.
    /// </summary>
    public bool IsNotDontSave => SelectedOutputLocation != OutputLocation.DontSave;

    [ObservableProperty]
    public partial string OutputFolderPath { get; set; } = string.Empty;

    [ObservableProperty]
    public partial bool OpenAfterComplete { get; set; }

    [ObservableProperty]
    public partial NamingOption SelectedNamingOption { get; set; }

    [ObservableProperty]
    public partial string Prefix { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Suffix { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string Message { get; set; } = string.Empty;

    /// <summary>
    /// 与主窗口共用同一个值
    /// </summary>
    public bool IsOverride
    {
        get => setting.IsOverride;
        set
        {
            // Raises a change notice only on a real change, and always writes through to the
            // shared setting.
            if (setting.IsOverride != value)
            {
                setting.IsOverride = value;
                OnPropertyChanged();
            }
        }
    }

    [RelayCommand]
    private async Task OpenFilePicker(Visual visual)
    {
        if (TopLevel.GetTopLevel(visual) is { } topLevel)
        {
            IReadOnlyList<IStorageFile> files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "选择文件",
                AllowMultiple = true,
            });
            foreach (IStorageFile file in files)
            {
                string filePath = file.Path.LocalPath;
                // Adds only picks that resolve to an existing local file; others are dropped
                // without a message.
                if (File.Exists(filePath))
                {
                    Files.Add(new FileItem(filePath));
                }
            }
        }
    }

    [RelayCommand]
    private void DeleteSingle(FileItem item)
    {
        Files.Remove(item);
    }

    [RelayCommand]
    private void DeleteMultiple()
    {
        // Takes a snapshot with ToList first, because removing items from a collection while
        // enumerating it throws.
        foreach (FileItem item in Files.Where(f => f.IsSelected).ToList())
        {
            Files.Remove(item);
        }
    }

    [RelayCommand]
    private void ToggleSelectAll()
    {
        // Copies the current value of IsAllSelected to every row; it does not flip each row on its
        // own.
        foreach (FileItem item in Files)
        {
            item.IsSelected = IsAllSelected;
        }
    }

    [RelayCommand]
    private async Task OpenFolderPicker(Visual visual)
    {
        if (TopLevel.GetTopLevel(visual) is { } topLevel)
        {
            IReadOnlyList<IStorageFolder> folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
            {
                Title = "选择文件夹",
                AllowMultiple = false,
            });
            if (folders.Count > 0)
            {
                OutputFolderPath = folders[0].Path.LocalPath;
            }
        }
    }

    [RelayCommand]
    private async Task Save()
    {
        // The checks run in this order: an empty list wins over a missing folder, and either one
        // wins over "don't save".
        if (Files.Count == 0)
        {
            Message = "请先添加文件";
            return;
        }
        if (SelectedOutputLocation == OutputLocation.CustomFolder && string.IsNullOrEmpty(OutputFolderPath))
        {
            Message = "请先选择输出文件夹";
            return;
        }
        if (SelectedOutputLocation == OutputLocation.DontSave)
        {
            Message = "未保存任何文件";
            return;
        }

        int saved = 0, skipped = 0, failed = 0;
        var folders = new HashSet<string>();
        // Works on a snapshot, because the list can change in the UI during the awaits.
        foreach (FileItem item in Files.ToList())
        {
            string folder = SelectedOutputLocation == OutputLocation.CustomFolder
                ? OutputFolderPath
                : Path.GetDirectoryName(item.FilePath)!;
            // With prefix "p-" and suffix "-s", "a.png" becomes "p-a-s.png" and keeps its
            // extension; the other naming option keeps the original name, so in the source's own
            // folder the target is the source file itself.
            string name = SelectedNamingOption == NamingOption.AddToOriginal
                ? $"{Prefix}{Path.GetFileNameWithoutExtension(item.FilePath)}{Suffix}{Path.GetExtension(item.FilePath)}"
                : item.Name;
            string target = Path.Combine(folder, name);

            // An existing target is left untouched unless the shared overwrite flag is on, and it
            // counts as skipped, not failed.
            if (File.Exists(target) && !IsOverride)
            {
                skipped++;
                continue;
            }
            try
            {
                await ImageFileHelper.SaveWatermarkedImageAsync(setting, item.FilePath, target);
                saved++;
                // Only folders that received at least one file are recorded, and the set holds
                // each folder once for the open step.
                folders.Add(folder);
            }
            catch (Exception ex)
            {
                failed++;
                LoggerHelper.Error($"保存文件 {target} 时出错，错误消息：{ex.Message}");
            }
        }
        Message = $"已保存 {saved} 个文件，跳过 {skipped} 个，失败 {failed} 个";

        if (OpenAfterComplete)
        {
            foreach (string folder in folders)
            {
                try
                {
                    // The desktop's default handler opens the folder (xdg-open on Linux).
                    Process.Start(new ProcessStartInfo(folder) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    LoggerHelper.Error($"打开文件夹 {folder} 时出错，错误消息：{ex.Message}");
                }
            }
        }
    }

    [RelayCommand]
    private void Cancel(Window window)
    {
        window.Close();
    }
}
