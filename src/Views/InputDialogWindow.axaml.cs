/*
 * Code-behind for a one-line text prompt: it shows the given prompt, focuses the text box once the
 * window opens, and closes with the entered text on OK or with null on Cancel.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Watermarker.Views;

/// <summary>
/// 输入一行文本的对话框：确定返回输入的文本，取消或关闭返回 null
/// </summary>
public partial class InputDialogWindow : Window
{
    public InputDialogWindow(string prompt)
    {
        InitializeComponent();
        PromptTextBlock.Text = prompt;
        Opened += (s, e) => InputTextBox.Focus();
    }

    private void OkButton_Click(object? sender, RoutedEventArgs e)
    {
        // Passes the text as the dialog result to whoever awaits the dialog.
        Close(InputTextBox.Text);
    }

    private void CancelButton_Click(object? sender, RoutedEventArgs e)
    {
        Close(null);
    }
}
