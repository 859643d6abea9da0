using System;
using System.Linq;
using System.Threading;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia;
using Watermarker.Helpers;
using Watermarker.ViewModels;
using Watermarker.Views;

namespace Watermarker
{
    public class App : Application
    {
        /// <summary>
        /// 当前应用程序名
        /// </summary>
        public const string AppName = nameof(Watermarker);

        /// <summary>
        /// 用于确保程序仅有一个实例
        /// </summary>
        private static Mutex? _mutex;

        /// <summary>
        /// 主窗口
        /// </summary>
        private readonly Lazy<MainWindow> CurrentMainWindow = new Lazy<MainWindow>(() => new MainWindow
        {
            // 将 MainWindowViewModel 的实例赋值给 Window 的 DataContext
            DataContext = new MainWindowViewModel(),
        });

        /// <summary>
        /// 应用程序初始化
        /// </summary>
        public override void Initialize()
        {
            // Owning the named mutex from the start marks this process as the single instance;
            // when another process already holds it, createNew is false.
            _mutex = new Mutex(true, AppName, out var createNew);
            if (!createNew)
            {
                // Quit before the XAML loads, so a second instance never builds any UI.
                Environment.Exit(0);
            }
            AvaloniaXamlLoader.Load(this);
        }

        /// <summary>
        /// 完成框架初始化
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            try
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    // Avalonia 12 turns data-annotations validation on only when the builder asks
                    // for it, so no validator needs removing here.
                    // With "/background" in any letter case, no window is created here; the tray
                    // menu creates it later.
                    if (desktop.Args is null || !desktop.Args.Contains("/background", StringComparer.OrdinalIgnoreCase))
                    {
                        desktop.MainWindow = CurrentMainWindow.Value;
                    }
                    // Give up the mutex on a normal shutdown so a new instance can start.
                    desktop.Exit += (s, e) =>
                    {
                        _mutex?.ReleaseMutex();
                        _mutex?.Dispose();
                    };
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Error($"程序初始化时出错，错误消息：{ex.Message}");
            }
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>
        /// 打开窗口
        /// </summary>
        private void ShowMainWindowMenuItem_Click(object? sender, EventArgs e)
        {
            try
            {
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
                {
                    // The Lazy always yields the same window, so the menu never creates a second
                    // one.
                    desktop.MainWindow ??= CurrentMainWindow.Value;
                    desktop.MainWindow.Show();
                    desktop.MainWindow.Activate();
                }
            }
            catch (Exception ex)
            {
                LoggerHelper.Error($"打开窗口时出错，错误消息：{ex.Message}");
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        private void CloseMenuItem_Click(object? sender, EventArgs e)
        {
            // 强制退出
            Environment.Exit(0);
        }
    }
}
