/*
 * Window that loads its markup, then binds to a view model built from the passed setting.
 */
using Avalonia.Controls;
using Watermarker.Models;
using Watermarker.ViewModels;

namespace Watermarker.Views;

public partial class MoreFilesWindow : Window
{
    public MoreFilesWindow(IWatermarkSetting setting)
    {
        InitializeComponent();
        DataContext = new MoreFilesWindowViewModel(setting);
    }
}
