/*
 * Drives the batch view model on real image files in temporary folders. It covers prefix and
 * suffix naming into a custom folder, skipping existing targets when overwrite is off, the checks
 * that stop a save, and removing ticked rows. A plain unit test also checks both directions of the
 * enum converter.
 */
using System.Globalization;
using Avalonia.Data;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Watermarker.Converters;
using Watermarker.Models;
using Watermarker.ViewModels;

namespace Watermarker.Tests;

public class MoreFilesTests
{
    /// <summary>
    /// Writes each named file as a 120×80 green image in the same fresh folder as the profile path,
    /// and uses the main view model as the batch's setting.
    /// </summary>
    private static (MoreFilesWindowViewModel batch, MainWindowViewModel main, string folder) NewBatch(params string[] names)
    {
        string folder = TestFiles.NewFolder();
        var main = TestFiles.NewViewModel(Path.Combine(folder, "profiles.json"));
        var batch = new MoreFilesWindowViewModel(main);
        foreach (string name in names)
        {
            batch.Files.Add(new FileItem(TestFiles.Image(folder, name, 120, 80, Colors.Green)));
        }
        return (batch, main, folder);
    }

    [AvaloniaFact]
    public async Task AddToOriginalNameWritesIntoTheCustomFolder()
    {
        var (batch, _, folder) = NewBatch("a.png", "b.jpg");
        string output = Directory.CreateDirectory(Path.Combine(folder, "out")).FullName;
        batch.SelectedOutputLocation = OutputLocation.CustomFolder;
        batch.OutputFolderPath = output;
        batch.SelectedNamingOption = NamingOption.AddToOriginal;
        batch.Prefix = "p-";
        batch.Suffix = "-s";

        await batch.SaveCommand.ExecuteAsync(null);

        // Each file keeps its own extension, and only the two new files land in the output folder.
        Assert.Equal(["p-a-s.png", "p-b-s.jpg"], Directory.GetFiles(output).Select(Path.GetFileName).Order());
        using var saved = new Bitmap(Path.Combine(output, "p-a-s.png"));
        // At least one pixel is no longer green, so a watermark was drawn into the copy.
        Assert.Contains(TestFiles.Pixels(saved).Cast<Color>(), p => p != Colors.Green);
        Assert.Contains("2", batch.Message);
    }

    [AvaloniaFact]
    public async Task ExistingTargetIsSkippedWhenOverrideIsOff()
    {
        var (batch, main, folder) = NewBatch("a.png");
        // Setting the flag on the main model and clearing it through the batch model shows that
        // both read one shared value.
        main.IsOverride = true;
        batch.IsOverride = false;
        Assert.False(main.IsOverride);
        string source = batch.Files[0].FilePath;
        byte[] before = File.ReadAllBytes(source);

        await batch.SaveCommand.ExecuteAsync(null);

        // The target already exists, so the source stays byte for byte the same and the file
        // counts as skipped.
        Assert.Equal(before, File.ReadAllBytes(source));
        Assert.Equal("已保存 0 个文件，跳过 1 个，失败 0 个", batch.Message);
    }

    [AvaloniaFact]
    public async Task NothingIsWrittenWithoutFilesOrWithoutAFolder()
    {
        var (batch, _, folder) = NewBatch();
        await batch.SaveCommand.ExecuteAsync(null);
        Assert.Equal("请先添加文件", batch.Message);

        batch.Files.Add(new FileItem(TestFiles.Image(folder, "a.png", 10, 10, Colors.Red)));
        batch.SelectedOutputLocation = OutputLocation.CustomFolder;
        await batch.SaveCommand.ExecuteAsync(null);
        Assert.Equal("请先选择输出文件夹", batch.Message);
        // Both stops happen before any writing: the folder still holds only the source image, with
        // no output and no profile file.
        Assert.Equal(["a.png"], Directory.GetFiles(folder).Select(Path.GetFileName));
    }

    [AvaloniaFact]
    public void DeleteSelectedRemovesOnlyTickedRows()
    {
        var (batch, _, _) = NewBatch("a.png", "b.png", "c.png");
        batch.Files[0].IsSelected = true;
        batch.Files[2].IsSelected = true;

        batch.DeleteMultipleCommand.Execute(null);

        Assert.Equal(["b.png"], batch.Files.Select(f => f.Name));
        Assert.Equal(1, batch.FileCount);
    }

    [Fact]
    public void EnumEqualsConverterGoesBothWays()
    {
        var converter = new EnumEqualsConverter();
        CultureInfo culture = CultureInfo.InvariantCulture;
        // Convert reports whether the value equals the parameter.
        Assert.Equal(true, converter.Convert(OutputLocation.CustomFolder, typeof(bool), OutputLocation.CustomFolder, culture));
        Assert.Equal(false, converter.Convert(OutputLocation.SameFolder, typeof(bool), OutputLocation.CustomFolder, culture));
        Assert.Equal(OutputLocation.CustomFolder, converter.ConvertBack(true, typeof(OutputLocation), OutputLocation.CustomFolder, culture));
        // ConvertBack maps true to the parameter and false to DoNothing, so a false from the view
        // leaves the bound value unchanged.
        Assert.Equal(BindingOperations.DoNothing, converter.ConvertBack(false, typeof(OutputLocation), OutputLocation.CustomFolder, culture));
    }
}
