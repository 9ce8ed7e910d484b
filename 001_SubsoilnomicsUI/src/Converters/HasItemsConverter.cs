/*
 * Gives a boolean for bindings: an int or an ICollection counts as having items when it is above
 * zero. The string parameter Inverse, in any letter case, flips the answer. Conversion back is
 * refused.
 */
using System.Collections;
using System.Globalization;
using Avalonia.Data.Converters;

namespace Subsoilnomics.UI.Converters;

/// <summary>
/// True when a count (or a collection) is above zero; ConverterParameter=Inverse negates it.
/// </summary>
public class HasItemsConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Anything else, null included, counts as empty, so with Inverse it yields true.
        var hasItems = value switch
        {
            int count => count > 0,
            ICollection collection => collection.Count > 0,
            _ => false
        };
        return "Inverse".Equals(parameter as string, StringComparison.OrdinalIgnoreCase) ? !hasItems : hasItems;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
