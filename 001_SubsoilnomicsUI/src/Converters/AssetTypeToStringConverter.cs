/*
 * Turns an AssetType into the label the UI shows, one fixed label for each of the three listed
 * members. Any other value falls back to its own ToString, and null stays null. Conversion back is
 * refused.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Subsoilnomics.Enums;

namespace Subsoilnomics.UI.Converters;

/// <summary>
/// Shows an AssetType by its Russian name (the enum's comments).
/// </summary>
public class AssetTypeToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        AssetType.NonProduction => "Непроизводственный, Семейства 1-7",
        AssetType.Rate => "Производственный, Семейства 1-7",
        AssetType.Linear => "Производственный, Семейства 8-9",
        _ => value?.ToString()
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
