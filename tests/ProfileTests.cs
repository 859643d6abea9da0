/*
 * Checks profile storage and loading: a full round trip through the JSON file, replacing a profile
 * by name while keeping its position, deleting, and that picking a saved name in the main view
 * model fills in its values.
 */
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Watermarker.Controls;
using Watermarker.Models;
using Watermarker.Services;

namespace Watermarker.Tests;

public class ProfileTests
{
    /// <summary>
    /// Every property is set away from its default, so a field dropped in saving or loading would
    /// fail the comparison.
    /// </summary>
    private static WatermarkProfile NonDefaultProfile(string name) => new()
    {
        Name = name,
        Text = "机密",
        SelectedFont = FontType.楷体,
        FontSize = 48,
        Color = Color.FromArgb(200, 10, 120, 230),
        Opacity = 0.4f,
        XAlignment = XAlignment.右边,
        YAlignment = YAlignment.顶部,
        OffsetX = 12.5,
        OffsetY = -7,
        Rotation = 30,
        IsRepeat = true,
        RepeatXSpacing = 150,
        RepeatYSpacing = 80,
        IsBold = true,
        IsItalic = true,
        IsUnderlined = true,
        IsHollow = true,
        HollowOutlineThickness = 3,
    };

    [Fact]
    public void SavedProfileReadsBackWhole()
    {
        string file = Path.Combine(TestFiles.NewFolder(), "profiles.json");
        WatermarkProfile saved = NonDefaultProfile("a");
        new ConfigurationService(file).SaveProfile(saved);

        var service = new ConfigurationService(file);
        // Strict equivalence checks every property, and reading from a new service instance shows
        // that the data came from the file.
        Assert.Equivalent(saved, service.GetProfile("a"), strict: true);
        Assert.Null(service.GetProfile("b"));
    }

    [Fact]
    public void SavingAnExistingNameReplacesItAndDeleteRemovesIt()
    {
        var service = new ConfigurationService(Path.Combine(TestFiles.NewFolder(), "profiles.json"));
        service.SaveProfile(NonDefaultProfile("a"));
        service.SaveProfile(NonDefaultProfile("b"));
        service.SaveProfile(new WatermarkProfile { Name = "a", Text = "new" });

        // "a" keeps its first position after being replaced, even though it was saved last.
        Assert.Equal(["a", "b"], service.GetAllProfiles().Select(p => p.Name));
        Assert.Equal("new", service.GetProfile("a")!.Text);

        service.DeleteProfile("a");
        Assert.Equal(["b"], service.GetAllProfiles().Select(p => p.Name));
    }

    [AvaloniaFact]
    public void ChoosingASavedNameLoadsItsValues()
    {
        string file = Path.Combine(TestFiles.NewFolder(), "profiles.json");
        WatermarkProfile saved = NonDefaultProfile("a");
        new ConfigurationService(file).SaveProfile(saved);

        var viewModel = TestFiles.NewViewModel(file);
        // The unnamed entry always comes first, followed by the saved names in file order.
        Assert.Equal(["未指定", "a"], viewModel.ProfileNames);
        viewModel.Name = "a";

        // Compares each property of the saved profile with the view model's property of the same
        // name.
        Assert.Equivalent(saved, viewModel);
        Assert.True(viewModel.DeleteProfileCommand.CanExecute(null));
    }
}
