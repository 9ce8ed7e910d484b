namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результаты расчета показателей экономической эффективности: NPV, PI, IRR, DPP
/// </summary>
public class EfficiencyIndicatorsResult
{
    public decimal Npv { get; set; }
    public decimal ProfitabilityIndex { get; set; }
    /// <summary>
    /// IRR is kept as a decimal, with no fixed percent or fraction scale implied by this type.
    /// </summary>
    public decimal Irr { get; set; }
    /// <summary>
    /// The payback period is measured in years and may be fractional.
    /// </summary>
    public decimal DiscountedPaybackPeriod { get; set; }
    public decimal DiscountedRevenue { get; set; }
    public decimal DiscountedInvestments { get; set; }
}
