/*
 * Holds the budget-participation table: one row per payment, split into federal, regional and
 * local shares with per-level totals and a grand total.
 */
namespace Subsoilnomics.Models.Output;

/// <summary>
/// Эффективность участия в бюджетной системе Российской Федерации: отчисления, выплаты, иные платежи
/// </summary>
public class BudgetEfficiencyResult
{
    public List<BudgetEfficiencyRow> Rows { get; set; } = [];
    public decimal TotalFederal { get; set; }
    public decimal TotalRegional { get; set; }
    public decimal TotalLocal { get; set; }
    public decimal GrandTotal { get; set; }
}

public class BudgetEfficiencyRow
{
    public string Number { get; set; } = string.Empty;
    public string TaxName { get; set; } = string.Empty;
    /// <summary>
    /// The percents are nullable so a row can leave a level's share blank rather than show 0.
    /// </summary>
    public decimal? FederalPercent { get; set; }
    public decimal FederalAmount { get; set; }
    public decimal? RegionalPercent { get; set; }
    public decimal RegionalAmount { get; set; }
    public decimal? LocalPercent { get; set; }
    public decimal LocalAmount { get; set; }
    public decimal TotalAmount { get; set; }
}
