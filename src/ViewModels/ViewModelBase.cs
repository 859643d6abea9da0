using CommunityToolkit.Mvvm.ComponentModel;

namespace Watermarker.ViewModels;

/// <summary>
/// 视图模型基类
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
