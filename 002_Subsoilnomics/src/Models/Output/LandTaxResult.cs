/*
 * Holds the land-tax table: per-plot cadastral number, value, rate and tax amount, with header
 * rows flagged and an overall tax total.
 */
namespace Subsoilnomics.Models.Output;

public class LandTaxResult
{
    public List<LandTaxRow> Rows { get; set; } = [];
    public decimal TotalTax { get; set; }
}

public class LandTaxRow
{
    public string Number { get; set; } = string.Empty;
    public string CadastralNumber { get; set; } = string.Empty;
    public decimal CadastralValue { get; set; }
    public decimal TaxRate { get; set; }
    public decimal TaxAmount { get; set; }
    public bool IsSectionHeader { get; set; }
}
