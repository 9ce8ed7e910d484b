using Avalonia;
using Avalonia.Headless;
using Subsoilnomics.UI;

[assembly: AvaloniaTestApplication(typeof(Subsoilnomics.Tests.TestApp))]

namespace Subsoilnomics.Tests;

/// <summary>
/// The program's App on Avalonia's headless platform; no desktop lifetime, so no licence check
/// runs and AppConfig stays in its demo default.
/// </summary>
public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
