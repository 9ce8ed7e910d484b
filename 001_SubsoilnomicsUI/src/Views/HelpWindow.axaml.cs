/*
 * Help dialog whose buttons either close it or pass the site address to the operating system shell
 * to open.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System.Diagnostics;

namespace Subsoilnomics.UI.Views;

public partial class HelpWindow : Window
{
    private const string WebsiteUrl = "https://sytenix.example";

    public HelpWindow()
    {
        InitializeComponent();
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e) => Close();

    private void OnWebsiteClick(object? sender, RoutedEventArgs e)
    {
        try
        {
            // UseShellExecute defaults to false on .NET Core; without it the address would be run
            // as an executable path.
            Process.Start(new ProcessStartInfo(WebsiteUrl) { UseShellExecute = true });
        }
        catch
        {
        }
    }
}
