/*
 * Flips a boolean in both directions of a binding; any value that is not exactly true, null
 * included, becomes true.
 */
using System.Globalization;
using Avalonia.Data.Converters;

namespace Subsoilnomics.UI.Converters;

/// <summary>
/// Negates a boolean binding.
/// </summary>
public class InverseBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not true;
}
