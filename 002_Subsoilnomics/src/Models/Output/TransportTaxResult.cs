/*
 * Holds the transport-tax table: per-asset engine power, rate, quantity and tax amount, followed
 * by an "ИТОГО" row repeating the total held in TotalTax.
 */
namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результат расчета транспортного налога
/// </summary>
public class TransportTaxResult
{
    public List<TransportTaxRow> Rows { get; set; } = [];
    public decimal TotalTax { get; set; }
    public bool IsSectionHeader { get; set; }
}

public class TransportTaxRow
{
    public string Number { get; set; } = string.Empty;
    public string AssetName { get; set; } = string.Empty;
    public decimal EnginePower { get; set; }
    public decimal TaxRate { get; set; }
    public int Quantity { get; set; }
    public decimal TaxAmount { get; set; }
    public bool IsSectionHeader { get; set; }
}
