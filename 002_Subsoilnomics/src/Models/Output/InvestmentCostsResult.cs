/*
 * Holds the investment-cost table rows alongside per-year series for depreciation and for residual
 * value, kept separately for linear and rate depreciation.
 */
namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результат расчета Инвестиционных затрат (капитальные затраты и остаточная амортизируемая стоимость основных средств)
/// </summary>
public class InvestmentCostsResult
{
    public List<InvestmentCostsRow> Rows { get; set; } = [];
    /// <summary>
    /// These per-year arrays stay empty until a calculation assigns them.
    /// </summary>
    public decimal[] DepreciationByYear { get; set; } = Array.Empty<decimal>();
    public decimal[] LinearResidualByYear { get; set; } = Array.Empty<decimal>();
    public decimal[] RateResidualByYear { get; set; } = Array.Empty<decimal>();
}

/// <summary>
/// Строка инвестиционных затрат
/// </summary>
public class InvestmentCostsRow
{
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// This is a string because the same column shows either a useful life or a volume, depending
    /// on the row.
    /// </summary>
    public string? UsefulLifeOrVolume { get; set; }
    public decimal[] YearValues { get; set; } = Array.Empty<decimal>();
    /// <summary>
    /// These are nullable so header rows can leave these cells blank.
    /// </summary>
    public decimal? BalanceValue { get; set; }
    public decimal? Total { get; set; }
    public bool IsSectionHeader { get; set; }
    public string SectionNumber { get; set; } = string.Empty;
}
