/*
 * Lets a numeric field show blank text instead of zero, and reads blank input back as zero of the
 * bound type.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Subsoilnomics.UI.Converters;

/// <summary>
/// Shows a numeric zero as empty text; any other value as its text.
/// </summary>
public class ZeroToEmptyConverter : IValueConverter
{
    /// <summary>
    /// Strings are IConvertible too; excluding them keeps text as it is instead of parsing it as a
    /// number.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is IConvertible number && value is not string && number.ToDecimal(culture) == 0m
            ? string.Empty
            : value?.ToString();

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        var text = value as string;
        var type = Nullable.GetUnderlyingType(targetType) ?? targetType;
        // Nullable types are unwrapped first, so a decimal? binding gets 0m for blank text rather
        // than null.
        if (string.IsNullOrWhiteSpace(text)) return System.Convert.ChangeType(0, type);
        return System.Convert.ChangeType(text, type, culture);
    }
}
