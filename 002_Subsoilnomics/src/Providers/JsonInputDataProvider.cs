/*
 * Loads GeneralData from JSON text, given directly or read from a file. Each GetGeneralData call
 * deserializes the stored text anew with shared options: case-insensitive property names, enums
 * written as strings, and a converter for multidimensional arrays.
 */
using System.Text.Json;
using Subsoilnomics.Interfaces;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Converters;

namespace Subsoilnomics.Providers;

/// <summary>
/// Загружает исходные данные проекта из JSON-файла.
/// </summary>
public class JsonInputDataProvider : IInputDataProvider
{
    private readonly string _jsonContent;

    public JsonInputDataProvider(string jsonContent)
    {
        _jsonContent = jsonContent;
    }

    public static JsonInputDataProvider FromFile(string filePath)
    {
        // The whole file is read at once, and I/O exceptions propagate to the caller.
        var json = File.ReadAllText(filePath);
        return new JsonInputDataProvider(json);
    }

    /// <summary>
    /// These options are static, so one configured instance and its cached metadata serve every
    /// provider.
    /// </summary>
    private static readonly JsonSerializerOptions s_options = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters =
        {
            new System.Text.Json.Serialization.JsonStringEnumConverter(),
            new MultidimensionalArrayConverterFactory()
        }
    };

    /// <summary>
    /// Возвращает набор исходных данных, прочитанный из JSON.
    /// </summary>
    public GeneralData GetGeneralData()
    {
        // Each call builds a fresh object graph. A JSON literal null yields null and is turned
        // into InvalidOperationException, while malformed JSON throws JsonException from the
        // serializer.
        return JsonSerializer.Deserialize<GeneralData>(_jsonContent, s_options)
               ?? throw new InvalidOperationException("Ошибка JSON.");
    }
}
