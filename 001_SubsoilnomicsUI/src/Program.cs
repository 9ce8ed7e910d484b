/*
 * Entry point: settings are loaded before the Avalonia app starts, so App's startup license check
 * runs after demo mode is set and is not reset by it.
 */
using Avalonia;
using Avalonia.Logging;
using System;

namespace Subsoilnomics.UI;

sealed class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // Инициализируем конфиг перед запуском
        AppConfig.Initialize();
        
        BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace(LogEventLevel.Information);
}
