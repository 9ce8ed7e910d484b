using System.IO;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using SyteNix.Licensing.Protection;
using Subsoilnomics.UI.Views;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI;

public partial class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Проверка лицензии при запуске
            CheckLicense();

            desktop.MainWindow = new MainWindow();
        }

        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>
    /// Files are tried in the order Directory.GetFiles returns them and the first valid one wins.
    /// Any exception leaves the app in demo mode, which AppConfig.Initialize already set.
    /// </summary>
    private static void CheckLicense()
    {
        try
        {
            // Ищем лицензионные файлы в рабочей папке
            var licFiles = Directory.GetFiles(AppConfig.ExeFolder, "*.lic");
            
            foreach (var licFile in licFiles)
            {
                if (AppConfig.ValidateLicenseFile(licFile))
                {
                    AppConfig.SetFullLicense();
                    return; // Найдена валидная лицензия
                }
            }
            
            // Лицензия не найдена - демо-режим уже включен по умолчанию
        }
        catch
        {
            // Ошибка проверки - остаемся в демо-режиме
        }
    }
}
