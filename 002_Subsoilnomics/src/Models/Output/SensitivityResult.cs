namespace Subsoilnomics.Models.Output;

/// <summary>
/// Определение устойчивости проекта к вариации значений исходных данных (анализ «Что, если?»)
/// </summary>
public class SensitivityResult
{
    public List<SensitivityPoint> Points { get; set; } = [];
    /// <summary>
    /// Break-even percentages stay null when no break-even point was found within the tested range.
    /// </summary>
    public decimal? RevenueBreakEvenPercent { get; set; }
    public decimal? CapexBreakEvenPercent { get; set; }
    public decimal? DirectCostsBreakEvenPercent { get; set; }
}

public class SensitivityPoint
{
    public string IndicatorName { get; set; } = string.Empty;
    /// <summary>
    /// Signed percent change applied to the indicator named in IndicatorName.
    /// </summary>
    public decimal ChangePercent { get; set; }
    public decimal Npv { get; set; }
}
