/*
 * Shows a message in a modal window built in code. A wrapping text and a close button are stacked
 * in a padded panel, centred over the owner. The width is fixed at 450 and the height fits the
 * message.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace Subsoilnomics.UI.Services;

/// <summary>
/// Shows input errors as a modal window over the owner, like MainWindowViewModel.ShowError.
/// </summary>
public class DialogService : IDialogService
{
    public async Task ShowErrorAsync(Window owner, string message, string title = "Ошибка ввода")
    {
        var errorWindow = new Window
        {
            Title = title,
            Width = 450,
            SizeToContent = SizeToContent.Height,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        var content = new StackPanel { Margin = new Thickness(20), Spacing = 15 };
        content.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });

        var okBtn = new Button
        {
            Content = "Закрыть",
            HorizontalAlignment = HorizontalAlignment.Right
        };
        okBtn.Click += (_, _) => errorWindow.Close();
        content.Children.Add(okBtn);

        errorWindow.Content = content;
        // The returned task completes only when the window closes, by the button or by the title
        // bar, so a caller that awaits it waits until then.
        await errorWindow.ShowDialog(owner);
    }
}
