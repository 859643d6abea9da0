/*
 * Headless UI test: it opens the main window over an empty profile file and checks that only the
 * unnamed entry is listed and selected, and that delete and save are both disabled.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Watermarker.ViewModels;
using Watermarker.Views;

namespace Watermarker.Tests;

public class AppTests
{
    [AvaloniaFact]
    public void MainWindowOpensWithTheUnnamedProfileFirst()
    {
        var window = new MainWindow { DataContext = TestFiles.NewViewModel(Path.Combine(TestFiles.NewFolder(), "profiles.json")) };
        window.Show();

        Assert.IsType<App>(Application.Current);
        var viewModel = (MainWindowViewModel)window.DataContext!;
        // With no saved profiles, the name list holds just the unnamed entry.
        Assert.Equal(["未指定"], viewModel.ProfileNames);
        Assert.Equal("未指定", viewModel.Name);
        Assert.False(viewModel.DeleteProfileCommand.CanExecute(null));
        Assert.False(viewModel.SaveCommand.CanExecute(window));
    }
}
