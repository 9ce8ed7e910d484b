/*
 * Holds the process-wide demo/full state and fills the static LicenseInfo from a verified license
 * file. Initialize binds the App section of appsettings.json, found next to the executable, into
 * _settings. It first writes a default file when none exists, and it finishes by forcing demo mode
 * on. ValidateLicenseFile checks one file with LicenseChecker and, on success, copies token fields
 * into LicenseInfo by reflection; SetFullLicense then turns demo mode off. Initialize replaces
 * _settings and resets the flag, so it has to run before any license check, or a validated license
 * is lost.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using SyteNix.Licensing.Protection;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI;

public static class AppConfig
{
    /// <summary>
    /// Starts as defaults so the properties below answer even before Initialize; Initialize
    /// replaces this instance.
    /// </summary>
    private static AppSettings _settings = new();

    // Путь к рабочей папке (где находится exe)
    public static string ExeFolder => AppContext.BaseDirectory;

    public static void Initialize()
    {
        var workingDir = AppContext.BaseDirectory;
        
        // Путь к файлу настроек в рабочей папке
        var settingsPath = Path.Combine(workingDir, "appsettings.json");
        
        // Создаем дефолтный файл если его нет
        if (!File.Exists(settingsPath))
        {
            // A folder the user cannot write to keeps the defaults below instead of stopping the
            // start.
            try
            {
                CreateDefaultConfig(settingsPath);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
            }
        }

        // Загружаем конфигурацию из рабочей папки
        var configuration = new ConfigurationBuilder()
            .SetBasePath(workingDir)
            .AddJsonFile("appsettings.json", optional: true, reloadOnChange: true)
            .Build();

        // The section is bound only once, here, so _settings does not pick up edits made to the
        // file after start. A missing section gives null and falls back to defaults; values that
        // cannot be bound throw and fall back to defaults too.
        try
        {
            _settings = configuration.GetSection("App").Get<AppSettings>() ?? new AppSettings();
        }
        catch
        {
            _settings = new AppSettings();
        }

        // Запуск всегда в демо-режиме; полную версию включает только проверенная лицензия
        _settings.IsDemoMode = true;
    }

    private static void CreateDefaultConfig(string path)
    {
        // The anonymous wrapper gives the JSON a top-level App object, the same section name
        // Initialize binds; with the defaults it holds IsDemoMode true and MaxProjectsInDemo 1.
        var defaultConfig = new { App = new AppSettings() };
        var options = new JsonSerializerOptions { WriteIndented = true };
        File.WriteAllText(path, JsonSerializer.Serialize(defaultConfig, options));
    }

    // Получить текущее состояние
    public static bool IsDemoMode => _settings.IsDemoMode;
    public static int MaxProjectsInDemo => _settings.MaxProjectsInDemo;
    
    // Установить полную версию после проверки лицензии
    public static void SetFullLicense()
    {
        // Only flips the flag on the current _settings; a later Initialize call would set it back
        // to true.
        _settings.IsDemoMode = false;
    }

    public static bool ValidateLicenseFile(string filePath)
    {
        try
        {
            // A fresh checker is built on each call, given the resource name of the public key,
            // RS256 and the product name a license must carry.
            var checker = new LicenseChecker(
                publicKeyResource: "Subsoilnomics.UI.public.pem",
                algorithm: "RS256",
                expectedProduct: "Subsoilnomics");

            var result = checker.CheckLicenseFile(filePath);

            // An invalid result, or any exception from the checker, yields false, so App's loop
            // moves on to the next *.lic file.
            if (!result.IsValid)
                return false;

            // Заполняем LicenseInfo данными из токена
            FillLicenseInfoFromToken(result, filePath);

            // FillLicenseInfoFromToken сам выставляет флаги IsActive / FilePath
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// The result arrives as object and is read only through reflection, using its Token, License
    /// or Payload property if one is non-null, else the result itself. IsActive and the file path
    /// are set first, so they hold even if a later read throws. Each text field falls back to a
    /// dash, or to Standard for LicenseType, when none of its listed properties gives a non-null
    /// value.
    /// </summary>
    private static void FillLicenseInfoFromToken(object result, string filePath)
    {
        // 1) Сначала гарантируем, что метод НЕ упадёт из-за null и у нас точно будут дефолты
        //    чтобы окно всегда показывало IsActive=True и FilePath.
        try
        {
            LicenseInfo.IsActive = true;
            LicenseInfo.LicenseFilePath = filePath;

            // 2) Пытаемся достать токен/пейлоад максимально “универсально”
            //    чтобы не зависеть от конкретного имени класса/свойства.
            var tokenObj =
                result.GetType().GetProperty("Token")?.GetValue(result) ??
                result.GetType().GetProperty("License")?.GetValue(result) ??
                result.GetType().GetProperty("Payload")?.GetValue(result) ??
                result;

            // 3) Заполняем поля через рефлексию (если свойств нет — оставляем "—")
            LicenseInfo.LicenseId   = GetProp(tokenObj, "LicenseId") ?? "—";
            // Names are tried in order: if the token has no LicenseType but Product is
            // "Subsoilnomics", LicenseType becomes "Subsoilnomics".
            LicenseInfo.LicenseType = GetProp(tokenObj, "LicenseType", "Product") ?? "Standard";
            LicenseInfo.Licensee    = GetProp(tokenObj, "Licensee") ?? "—";
            LicenseInfo.Email       = GetProp(tokenObj, "Email") ?? "—";

            // Several spellings are listed because GetProp matches names case-sensitively; the
            // first non-null one wins.
            LicenseInfo.UserName    = GetProp(tokenObj, "User", "UserName", "user") ?? "—";
            LicenseInfo.UserId      = GetProp(tokenObj, "UserId", "user_id") ?? "—";

            LicenseInfo.ComputerName= GetProp(tokenObj, "Computer", "ComputerName", "HostName") ?? "—";
            LicenseInfo.HardwareKey = GetProp(tokenObj, "Key", "HardwareKey", "key") ?? "—";
            
            LicenseInfo.Features = GetFeaturesProp(tokenObj);

            // Null when no listed property yields a usable date; GetPropDateTime decides which
            // forms count.
            LicenseInfo.ExpiresAt   =
                GetPropDateTime(tokenObj, "Expiration", "ExpiresAt", "exp");

            LicenseInfo.IssuedAt    =
                GetPropDateTime(tokenObj, "iat", "IssuedAt");
        }
        catch
        {
            // Если рефлексия сломалась — LicenseInfo останется с дефолтами выше.
            // (И никакого краша AppConfig)
            LicenseInfo.IsActive = true;
            LicenseInfo.LicenseFilePath = filePath;
        }
    }

    /// <summary>
    /// Turns a Features property into display text. A collection is joined with ", ", so ["export",
    /// "reports"] gives "export, reports", and null items are dropped. A null object, a missing or
    /// null property, an empty collection, blank text and the literal "[]" all give "Полная
    /// версия".
    /// </summary>
    private static string? GetFeaturesProp(object obj)
    {
        if (obj == null) return "Полная версия";

        var type = obj.GetType();
        // The first lookup already ignores case, so the second one runs only when the first finds
        // nothing.
        var propInfo =
            type.GetProperty("Features", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) ??
            type.GetProperty("features");

        if (propInfo == null) return "Полная версия";

        var value = propInfo.GetValue(obj);
        if (value == null) return "Полная версия";

        // если это список/коллекция — сделаем красиво
        if (value is System.Collections.IEnumerable enumerable && value is not string)
        {
            var items = new System.Collections.Generic.List<string>();
            foreach (var item in enumerable)
            {
                if (item != null)
                    items.Add(item.ToString() ?? "");
            }

            return items.Count > 0 ? string.Join(", ", items) : "Полная версия";
        }

        var s = value.ToString();
        return (string.IsNullOrWhiteSpace(s) || s == "[]") ? "Полная версия" : s;
    }

    // --------------------------------------------------------------------
    // Helpers (можно вынести отдельно, но пусть будут здесь — минимально)
    // --------------------------------------------------------------------

    private static string? GetProp(object? obj, params string[] names)
    {
        // Returns ToString of the first listed public instance property that exists and is
        // non-null. A getter that throws is skipped like a missing property, and null comes back
        // when no name fits.
        if (obj == null) return null;

        var type = obj.GetType();
        foreach (var name in names)
        {
            var p = type.GetProperty(name);
            if (p == null) continue;

            try
            {
                var v = p.GetValue(obj);
                if (v == null) continue;
                return v.ToString();
            }
            catch { /* ignore */ }
        }
        return null;
    }

    /// <summary>
    /// Tries the names in order and returns the first value it can read as a date. DateTime is
    /// returned as is and DateTimeOffset as its DateTime part. A long, or a numeric string, inside
    /// the range below is read as Unix seconds in UTC. Other strings go through DateTime.TryParse
    /// with the current culture; anything else moves on to the next name.
    /// </summary>
    private static DateTime? GetPropDateTime(object? obj, params string[] names)
    {
        if (obj == null) return null;

        var type = obj.GetType();
        foreach (var name in names)
        {
            var p = type.GetProperty(name);
            if (p == null) continue;

            try
            {
                var v = p.GetValue(obj);
                if (v == null) continue;

                // DateTime / DateTimeOffset / long / string
                if (v is DateTime dtVal) return dtVal;
                // DateTime of an offset keeps the clock time and drops the offset, unlike the UTC
                // results of the Unix branches.
                if (v is DateTimeOffset dto) return dto.DateTime;

                // unix seconds (часто "exp"/"iat" приходят числом)
                if (v is long unix &&unix >= 946684800 && unix <= 4102444800)
                    return DateTimeOffset.FromUnixTimeSeconds(unix).UtcDateTime;

                if (v is string s)
                {
                    if (DateTime.TryParse(s, out var dt2))
                        return dt2;

                    // Reached only by a string that did not parse as a date; a plain number within
                    // the same bounds as the long branch converts the same way.
                    if (long.TryParse(s, out var unix2) && unix2 >= 946684800 && unix2 <= 4102444800)
                        return DateTimeOffset.FromUnixTimeSeconds(unix2).UtcDateTime;
                }
            }
            catch { /* ignore */ }
        }
        return null;
    }
}

/// <summary>
/// Bound from the App section of appsettings.json. Initialize overrides IsDemoMode after binding,
/// so only MaxProjectsInDemo takes effect from the file.
/// </summary>
public class AppSettings
{
    public bool IsDemoMode { get; set; } = true;
    public int MaxProjectsInDemo { get; set; } = 1;
}
