using Subsoilnomics.Enums;

namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результат расчета полной себестоимости продукции (операционные затраты и общая стоимость активов)
/// </summary>
public class FullCostsResult
{
    public List<FullCostsRow> Rows { get; set; } = [];
}

/// <summary>
/// Строка полной себестоимости
/// </summary>
public class FullCostsRow
{
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    public decimal[] YearValues { get; set; } = Array.Empty<decimal>();
    public decimal Total { get; set; }
    /// <summary>
    /// Links a cost row to a tax type id, such as the one used for the transport tax lookup. Null
    /// for rows that are not taxes.
    /// </summary>
    public string? TaxTypeId { get; set; }
    public bool IsSectionHeader { get; set; }
}
