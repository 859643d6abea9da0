/*
 * Holds the watermark settings edited in the main window and turns user commands into file,
 * profile and dialog operations. The settings are source-generated observable properties. The view
 * model itself is passed as the setting object to ImageFileHelper when saving and to
 * MoreFilesWindow, so both work on this one shared state. Named profiles go through
 * IConfigurationService, and the Name property drives loading: each change of Name triggers
 * LoadProfile, while SaveProfile and DeleteProfile rebuild ProfileNames and then set Name. Opening
 * an image sets FilePath, swaps ImageSource and rescales the preview box, and only a non-empty
 * FilePath enables the save command.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Watermarker.Controls;
using Watermarker.Helpers;
using Watermarker.Models;
using Watermarker.Services.Interface;
using Watermarker.Views;

namespace Watermarker.ViewModels;

public partial class MainWindowViewModel : ViewModelBase, IWatermarkSetting, IWatermarkProfile
{
    /// <summary>
    /// Placeholder profile name. It is always the first entry of ProfileNames, and while it is
    /// selected, loading and deleting do nothing.
    /// </summary>
    private const string defaultProfileName = "未指定";

    /// <summary>
    /// 构造函数，初始化 MainWindowViewModel 实例
    /// </summary>
    public MainWindowViewModel()
    {
        // The lazy must exist before LoadProfiles, which reads ConfigurationService, so the
        // service is in fact resolved during construction.
        LazyConfig = new Lazy<IConfigurationService>(() => AppHelper.Services.GetRequiredService<IConfigurationService>());
        LoadProfiles();
        // Set only after the list is filled. The change from null raises OnNameChanged, whose
        // LoadProfile returns early for the placeholder, and it also refreshes whether the delete
        // command is enabled.
        Name = defaultProfileName;
    }

    /// <summary>
    /// 获取字体类型选项数组
    /// </summary>
    public Array FontTypeOptions => Enum.GetValues(typeof(FontType));
    /// <summary>
    /// 获取或设置已保存的配置文件名称列表
    /// </summary>
    [ObservableProperty]
    public partial ObservableCollection<string> ProfileNames { get; set; } = new ObservableCollection<string>();

    /// <summary>
    /// 获取或设置配置名称
    /// </summary>
    [ObservableProperty]
    public partial string Name { get; set; }

    /// <summary>
    /// 根据 SelectedFont 获取或设置对应的字体族名称
    /// </summary>
    public string FontFamily => ToFontFamily(SelectedFont);

    /// <summary>
    /// 整个水印文本
    /// </summary>
    [ObservableProperty]
    public partial string Text { get; set; } = "水印文字";

    /// <summary>
    /// 此设置在所有图片中重复应用时，如果之前已有设置，是否会被覆盖
    /// </summary>
    [ObservableProperty]
    public partial bool IsOverride { get; set; } = true;

    /// <summary>
    /// Changing the font also raises a change for the computed FontFamily, so bindings re-read the
    /// mapped family name.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FontFamily))]
    public partial FontType SelectedFont { get; set; }

    /// <summary>
    /// A change here also raises a change notification for OffsetX, although the offset value
    /// itself is not altered.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OffsetX))]
    public partial XAlignment XAlignment { get; set; } = XAlignment.中心;

    /// <summary>
    /// A change here also raises a change notification for OffsetY, although the offset value
    /// itself is not altered.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(OffsetY))]
    public partial YAlignment YAlignment { get; set; } = YAlignment.中心;

    /// <summary>
    /// 预览宽度
    /// </summary>
    [ObservableProperty]
    public partial double PreviewWidth { get; set; } = 420;

    /// <summary>
    /// 预览高度
    /// </summary>
    [ObservableProperty]
    public partial double PreviewHeight { get; set; } = 594;

    [ObservableProperty]
    public partial int FontSize { get; set; } = 24;

    [ObservableProperty]
    public partial Color Color { get; set; } = Colors.LightGray;

    [ObservableProperty]
    public partial float Opacity { get; set; } = 1f;

    /// <summary>
    /// 获取或设置 X 轴上的偏移量
    /// </summary>
    [ObservableProperty]
    public partial double OffsetX { get; set; } = 0f;

    /// <summary>
    /// 获取或设置 Y 轴上的偏移量
    /// </summary>
    [ObservableProperty]
    public partial double OffsetY { get; set; } = 0f;

    /// <summary>
    /// 获取或设置应用于水印的旋转角度
    /// </summary>
    [ObservableProperty]
    public partial float Rotation { get; set; } = -45f;

    /// <summary>
    /// Also raises a change for ImageSource, but the bitmap itself is only replaced in
    /// OpenFilePicker.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ImageSource))]
    public partial string FilePath { get; set; }

    [ObservableProperty]
    public partial Bitmap ImageSource { get; set; }

    [ObservableProperty]
    public partial bool IsRepeat { get; set; } = false;

    [ObservableProperty]
    public partial double RepeatXSpacing { get; set; } = 100;

    [ObservableProperty]
    public partial double RepeatYSpacing { get; set; } = 100;

    [ObservableProperty]
    public partial bool IsBold { get; set; } = false;

    [ObservableProperty]
    public partial bool IsItalic { get; set; } = false;

    [ObservableProperty]
    public partial bool IsUnderlined { get; set; } = false;

    [ObservableProperty]
    public partial bool IsHollow { get; set; } = false;

    [ObservableProperty]
    public partial double HollowOutlineThickness { get; set; } = 1;

    /// <summary>
    /// 获取水平方向水印对齐选项
    /// </summary>
    public Array XAlignmentOptions => Enum.GetValues(typeof(XAlignment));
    /// <summary>
    /// 获取垂直方向水印对齐选项
    /// </summary>
    public Array YAlignmentOptions => Enum.GetValues(typeof(YAlignment));

    /// <summary>
    /// The configuration service is resolved from AppHelper.Services on the first read of
    /// ConfigurationService and reused afterwards.
    /// </summary>
    private Lazy<IConfigurationService> LazyConfig { get; set; }
    private IConfigurationService ConfigurationService => LazyConfig.Value;

    /// <summary>
    /// 保存当前配置为命名配置
    /// </summary>
    [RelayCommand]
    private async Task SaveProfile(Window owner)
    {
        // Empty or whitespace-only text stops saving before the name dialog is shown.
        if (string.IsNullOrWhiteSpace(Text))
        {
            var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard("警告", "请先设置水印文本", ButtonEnum.Ok, Icon.Warning);
            await msgBoxStandard.ShowAsync();
            return;
        }

        // 使用自定义输入窗口获取配置名称
        string profileName = await new InputDialogWindow("请输入配置名称:").ShowDialog<string>(owner);

        // A null or empty name saves nothing and shows no message.
        if (!string.IsNullOrEmpty(profileName))
        {
            // 创建配置对象
            WatermarkProfile profile = new WatermarkProfile
            {
                Name = profileName,
                Text = Text,
                SelectedFont = SelectedFont,
                FontSize = FontSize,
                Color = Color,
                Opacity = Opacity,
                XAlignment = XAlignment,
                YAlignment = YAlignment,
                OffsetX = OffsetX,
                OffsetY = OffsetY,
                Rotation = Rotation,
                IsRepeat = IsRepeat,
                RepeatXSpacing = RepeatXSpacing,
                RepeatYSpacing = RepeatYSpacing,
                IsBold = IsBold,
                IsItalic = IsItalic,
                IsUnderlined = IsUnderlined,
                IsHollow = IsHollow,
                HollowOutlineThickness = HollowOutlineThickness
            };

            // Exceptions from the service are shown in an error box instead of leaving the
            // command.
            try
            {
                ConfigurationService.SaveProfile(profile);
                // 更新配置列表
                LoadProfiles();
                // If the name differs from the current one, OnNameChanged reloads the just-stored
                // profile into the properties. If the name is unchanged, the change hook does not
                // run and no reload happens.
                Name = profileName;
            }
            catch (Exception ex)
            {
                var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard("错误", $"保存配置失败: {ex.Message}", ButtonEnum.Ok, Icon.Error);
                await msgBoxStandard.ShowAsync();
            }
        }
    }

    /// <summary>
    /// 加载指定名称的配置
    /// </summary>
    [RelayCommand]
    private async Task LoadProfile()
    {
        // An empty name or the placeholder means no profile is selected, so the current settings
        // stay as they are.
        if (string.IsNullOrWhiteSpace(Name) || Name == defaultProfileName)
        {
            return;
        }

        try
        {
            IWatermarkProfile? profile = ConfigurationService.GetProfile(Name);
            // When no profile of that name exists, null comes back and no property is overwritten.
            if (profile != null)
            {
                // Each assignment raises its own change notification, so bound controls update
                // field by field as the values are copied.
                Text = profile.Text;
                SelectedFont = profile.SelectedFont;
                FontSize = profile.FontSize;
                Color = profile.Color;
                Opacity = profile.Opacity;
                XAlignment = profile.XAlignment;
                YAlignment = profile.YAlignment;
                OffsetX = profile.OffsetX;
                OffsetY = profile.OffsetY;
                Rotation = profile.Rotation;
                IsRepeat = profile.IsRepeat;
                RepeatXSpacing = profile.RepeatXSpacing;
                RepeatYSpacing = profile.RepeatYSpacing;
                IsBold = profile.IsBold;
                IsItalic = profile.IsItalic;
                IsUnderlined = profile.IsUnderlined;
                IsHollow = profile.IsHollow;
                HollowOutlineThickness = profile.HollowOutlineThickness;
            }
        }
        catch (Exception ex)
        {
            var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard(
                "错误",
                $"加载配置失败: {ex.Message}",
                ButtonEnum.Ok,
                Icon.Error);
            await msgBoxStandard.ShowAsync();
        }
    }

    /// <summary>
    /// 删除指定名称的配置
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteDeleteProfileCommand))]
    private async Task DeleteProfile()
    {
        if (string.IsNullOrWhiteSpace(Name) || Name == defaultProfileName)
        {
            return;
        }

        var result = await MessageBoxManager.GetMessageBoxStandard(
            "确认删除",
            $"确定要删除配置 '{Name}' 吗?",
            ButtonEnum.YesNo,
            Icon.Question).ShowAsync();

        // Only an explicit Yes deletes. Any other result leaves the profile in place.
        if (result == ButtonResult.Yes)
        {
            try
            {
                ConfigurationService.DeleteProfile(Name);
                LoadProfiles();
                // Resetting to the placeholder makes the following LoadProfile return early, so
                // the deleted profile's values remain in the editor.
                Name = defaultProfileName;
            }
            catch (Exception ex)
            {
                var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard("错误", $"删除配置失败: {ex.Message}", ButtonEnum.Ok, Icon.Error);
                await msgBoxStandard.ShowAsync();
            }
        }
    }

    /// <summary>
    /// 判断是否可以删除配置命令
    /// </summary>
    /// <returns></returns>
    private bool CanExecuteDeleteProfileCommand()
    {
        // Matches the guard in DeleteProfile. It is re-evaluated only when OnNameChanged calls
        // NotifyCanExecuteChanged.
        return !string.IsNullOrEmpty(Name) && Name != defaultProfileName;
    }

    /// <summary>
    /// 加载配置列表
    /// </summary>
    private void LoadProfiles()
    {
        // The list is rebuilt from scratch each time: the placeholder first, then the names in the
        // order GetAllProfiles yields them.
        this.ProfileNames.Clear();
        this.ProfileNames.Add(defaultProfileName);

        IEnumerable<IWatermarkProfile> profiles = ConfigurationService.GetAllProfiles();
        foreach (IWatermarkProfile profile in profiles)
        {
            this.ProfileNames.Add(profile.Name);
        }
    }

    /// <summary>
    /// 执行保存文件操作。
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteSaveCommand))]
    private async Task Save(Visual visual)
    {
        if (TopLevel.GetTopLevel(visual) is { } topLevel)
        {
            string extension = Path.GetExtension(FilePath);
            IStorageProvider storageProvider = topLevel.StorageProvider;
            // Example: a FilePath of C:\img\photo.jpg gives the extension .jpg and the suggested
            // name photo-水印.jpg.
            IStorageFile? file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "选择文件保存位置",
                SuggestedFileName = $"{Path.GetFileNameWithoutExtension(FilePath)}-水印{extension}",
                DefaultExtension = extension,
                ShowOverwritePrompt = true,
            });

            // A null result means the picker was cancelled, and nothing is written.
            if (file is not null)
            {
                // Use the local path, not file.Name, to get the full absolute path.
                var path = file.Path.LocalPath;
                try
                {
                    // Passes this object as the watermark settings, together with the source
                    // FilePath and the chosen destination path. Failures are reported in a message
                    // box.
                    await ImageFileHelper.SaveWatermarkedImageAsync(this, FilePath, path);
                }
                catch (Exception ex)
                {
                    var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard("错误", $"保存图片失败: {ex.Message}", ButtonEnum.Ok, Icon.Error);
                    await msgBoxStandard.ShowAsync();
                }
            }
        }
    }

    /// <summary>
    /// 判断是否可以执行保存文件命令
    /// </summary>
    /// <returns></returns>
    private bool CanExecuteSaveCommand()
    {
        // Evaluated only when NotifyCanExecuteChanged is raised, which OpenFilePicker does after a
        // pick.
        return !string.IsNullOrEmpty(this.FilePath);
    }

    [RelayCommand]
    private void MoreFiles(Window window)
    {
        // The dialog receives this same view model, so edits there change these settings.
        // ShowDialog is not awaited, so the command returns at once.
        if (window is not null)
        {
            MoreFilesWindow moreFilesWindow = new MoreFilesWindow(this);
            moreFilesWindow.ShowDialog(window);
        }
    }

    [RelayCommand]
    private async Task OpenFilePicker(Visual visual)
    {
        if (TopLevel.GetTopLevel(visual) is { } topLevel)
        {
            IStorageProvider storageProvider = topLevel.StorageProvider;
            IReadOnlyList<IStorageFile> files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "选择文件",
                AllowMultiple = false,
            });

            // The picker allows a single selection, so only the first entry is used, and an empty
            // list ends the command.
            if (files != null && files.Count > 0)
            {
                string? filePath = files[0].Path.LocalPath;
                if (filePath != null)
                {
                    if (File.Exists(filePath))
                    {
                        Bitmap bitmap;
                        try
                        {
                            // The image is decoded before any state changes, so a failed load
                            // leaves the previous FilePath and image in place.
                            bitmap = new Bitmap(filePath);
                        }
                        catch (Exception ex)
                        {
                            var msgBoxStandard = MessageBoxManager.GetMessageBoxStandard("错误", $"打开图片失败: {ex.Message}", ButtonEnum.Ok, Icon.Error);
                            await msgBoxStandard.ShowAsync();
                            return;
                        }

                        FilePath = filePath;

                        // The old bitmap is disposed only after the replacement has loaded
                        // successfully.
                        this.ImageSource?.Dispose();
                        this.ImageSource = bitmap;

                        // Calculate preview size to fit in the viewbox while maintaining aspect ratio
                        double imageWidth = bitmap.Size.Width;
                        double imageHeight = bitmap.Size.Height;

                        // Zero dimensions would make the scale divisions below infinite, so the
                        // preview size is then left unchanged.
                        if (imageWidth > 0 && imageHeight > 0)
                        {
                            // Max preview dimensions
                            const double maxPreviewWidth = 420.0;
                            const double maxPreviewHeight = 594.0;

                            // Calculate scale to fit within max dimensions while preserving aspect ratio
                            double scaleX = maxPreviewWidth / imageWidth;
                            double scaleY = maxPreviewHeight / imageHeight;
                            // The smaller factor makes the whole image fit. Example: 1000x500
                            // gives scaleX 0.42 and scaleY 1.188, so scale is 0.42 and the preview
                            // is 420x210. A 200x100 image is enlarged by 2.1 to the same 420x210.
                            double scale = Math.Min(scaleX, scaleY);

                            // Calculate scaled dimensions
                            PreviewWidth = Math.Min(imageWidth * scale, maxPreviewWidth);
                            PreviewHeight = Math.Min(imageHeight * scale, maxPreviewHeight);
                        }
                    }

                    // Re-evaluates CanExecuteSaveCommand now that FilePath may have been set.
                    this.SaveCommand?.NotifyCanExecuteChanged();
                }
            }
        }
    }

    /// <summary>
    /// 根据配置名称变化获取/加载配置
    /// </summary>
    /// <param name="oldValue"></param>
    /// <param name="newValue"></param>
    partial void OnNameChanged(string oldValue, string newValue)
    {
        // LoadProfile is not awaited. Its property copying runs synchronously before this call
        // returns, and only its error box is awaited later.
        if (newValue != oldValue)
        {
            LoadProfile();
            DeleteProfileCommand.NotifyCanExecuteChanged();
        }
    }

    private string ToFontFamily(FontType fontType)
    {
        // Maps each listed font type to a system font family name. Any other value falls back to
        // Microsoft YaHei.
        return fontType switch
        {
            FontType.宋体 => "SimSun",
            FontType.黑体 => "SimHei",
            FontType.楷体 => "KaiTi",
            FontType.微软雅黑 => "Microsoft YaHei",
            FontType.Arial => "Arial",
            _ => "Microsoft YaHei"
        };
    }
}
