namespace Subsoilnomics.Models.Output;

/// <summary>
/// Строка таблицы с информацией для расчета ТЭО. Базовая строка
/// </summary>
public class TeepRow
{
    public string Number { get; set; } = string.Empty;
    public string Indicator { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    /// <summary>
    /// The numeric and text cells are kept in separate lists, for values that are not numbers.
    /// </summary>
    public List<decimal> Values { get; set; } = [];
    public List<string> TextValues { get; set; } = [];
}
