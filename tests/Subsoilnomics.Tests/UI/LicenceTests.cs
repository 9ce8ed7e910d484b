/*
 * Checks startup and licence refusal. After the settings file is deleted, AppConfig.Initialize
 * must write a new appsettings.json with a demo limit of one project and leave demo mode on. A
 * file that is not a token and a token with an empty signature are then both refused, and demo
 * mode stays on.
 */
using System.Text;
using System.Text.Json;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI;

namespace Subsoilnomics.Tests.UI;

public class LicenceTests
{
    /// <summary>
    /// Encodes text as unpadded base64url, the JWT segment encoding: '+' becomes '-', '/' becomes
    /// '_', and trailing '=' characters are dropped.
    /// </summary>
    private static string Base64Url(string json) =>
        Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void StartupWritesTheDefaultSettingsAndEveryLicenceIsRefused()
    {
        var settings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        File.Delete(settings);

        AppConfig.Initialize();

        using (var written = JsonDocument.Parse(File.ReadAllText(settings)))
            Assert.Equal(1, written.RootElement.GetProperty("App").GetProperty("MaxProjectsInDemo").GetInt32());
        Assert.True(AppConfig.IsDemoMode);

        var garbage = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.lic");
        File.WriteAllText(garbage, "not a licence");
        var unsigned = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid()}.lic");
        // The header names algorithm none, and the signature segment after the final dot is empty.
        File.WriteAllText(unsigned, Base64Url("{\"alg\":\"none\",\"typ\":\"JWT\"}") + "." +
            Base64Url("{\"product\":\"Subsoilnomics\",\"licensee\":\"Кто-то\",\"exp\":4102444800}") + ".");

        Assert.False(AppConfig.ValidateLicenseFile(garbage));
        Assert.False(AppConfig.ValidateLicenseFile(unsigned));
        Assert.True(AppConfig.IsDemoMode);
        Assert.False(LicenseInfo.IsActive);
        File.Delete(garbage);
        File.Delete(unsigned);
    }
}
