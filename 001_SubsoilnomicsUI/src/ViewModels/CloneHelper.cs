/*
 * Deep-copies objects by round-tripping them through JSON with one shared options instance, whose
 * converters carry enums as names and decimal or string multidimensional arrays.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Subsoilnomics.Converters;

namespace Subsoilnomics.UI.ViewModels;

public static class CloneHelper
{
    private static readonly JsonSerializerOptions CloneOptions = new()
    {
        WriteIndented = false,
        PropertyNameCaseInsensitive = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters =
        {
            new JsonStringEnumConverter(),
            new MultidimensionalArrayConverter<decimal>(),
            new MultidimensionalArrayConverter<string>()
        }
    };

    public static T DeepClone<T>(T source)
    {
        if (source is null) return default!;
        var json = JsonSerializer.Serialize(source, CloneOptions);
        // Null members are left out when writing, so in the copy they keep whatever values the
        // type's constructor gives them.
        return JsonSerializer.Deserialize<T>(json, CloneOptions);
    }
}
