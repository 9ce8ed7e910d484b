/*
 * Reads and writes two-dimensional arrays as JSON arrays of row arrays, so a T[2,3] becomes two
 * three-element rows inside an outer array. The factory accepts rank-2 array types and builds the
 * generic converter for their element type by reflection. Each element goes back through
 * JsonSerializer with the same options, so converters for the element type still apply.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Subsoilnomics.Converters;

/// <summary>
/// Кастомный конвертер для сериализации/десериализации двумерных массивов T[,].
/// Стандартный System.Text.Json не поддерживает многомерные массивы напрямую.
/// </summary>
public class MultidimensionalArrayConverter<T> : JsonConverter<T[,]>
{
    /// <summary>
    /// Buffers the value into a JsonDocument and sizes the result from the outer length and the
    /// first row's length. For [[1,2],[3,4]], rows and firstRow are both 2 and result[1,0] becomes
    /// 3. Every row must hold at least firstRow elements, because indexing past a row's end throws,
    /// and elements beyond firstRow are not read.
    /// </summary>
    public override T[,]? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }

        using var doc = JsonDocument.ParseValue(ref reader);
        var root = doc.RootElement;

        // Определение размерности
        var rows = root.GetArrayLength();
        // An empty outer array gives a 0×0 array rather than null, and root[0] below would throw
        // on it.
        if (rows == 0) return new T[0, 0];

        // Предполагаем, что все строки одинаковой длины, берем из первой
        var firstRow = root[0].GetArrayLength();

        var result = new T[rows, firstRow];

        for (int i = 0; i < rows; i++)
        {
            var rowArray = root[i];
            for (int j = 0; j < firstRow; j++)
            {
                result[i, j] = JsonSerializer.Deserialize<T>(rowArray[j].GetRawText(), options)!;
            }
        }

        return result;
    }

    public override void Write(Utf8JsonWriter writer, T[,]? value, JsonSerializerOptions options)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartArray();

        for (int i = 0; i < value.GetLength(0); i++)
        {
            writer.WriteStartArray();
            for (int j = 0; j < value.GetLength(1); j++)
            {
                JsonSerializer.Serialize(writer, value[i, j], options);
            }
            writer.WriteEndArray();
        }

        writer.WriteEndArray();
    }
}

internal class MultidimensionalArrayConverterFactory : JsonConverterFactory
{
    /// <summary>
    /// Only rank-2 arrays pass, and among generic element types only Nullable&lt;T&gt; does, so
    /// int?[,] and string[,] are handled while a 2-D array whose elements are arrays is refused.
    /// </summary>
    public override bool CanConvert(Type typeToConvert)
    {
        if (!typeToConvert.IsArray) return false;
        if (typeToConvert.GetArrayRank() != 2) return false;

        var elementType = typeToConvert.GetElementType();

        // Из обобщенных типов поддерживается только Nullable<T>
        if (elementType!.IsGenericType)
        {
            return elementType.GetGenericTypeDefinition() == typeof(Nullable<>); // Поддерживаем Nullable<T>[,]
        }

        return !elementType.IsArray; // Поддерживаем любые типы, кроме T[][]
    }

    public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
    {
        var elementType = typeToConvert.GetElementType()!;
        var factoryType = typeof(MultidimensionalArrayConverter<>);

        // Для Nullable<T> конвертер создается для T?, внутренний JsonSerializer.Deserialize обрабатывает null
        var converterType = factoryType.MakeGenericType(
            new Type[] { elementType });

        return (JsonConverter?)Activator.CreateInstance(converterType);
    }
}
