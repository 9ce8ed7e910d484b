/*
 * Aggregates every output for one project: scalar totals for extraction, revenue, costs, taxes and
 * profit, per-product lists, and the detailed sub-tables. The transport and land tax results are
 * nullable, matching TransportTaxCalculator.Calculate, which returns null when no tax or taxable
 * asset applies. Every other sub-result starts as an empty instance, so it is non-null unless
 * explicitly replaced.
 */
using Subsoilnomics.Enums;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результаты расчета проекта
/// </summary>
public class ProjectResult
{
    public string ProjectName { get; set; } = string.Empty;
    public GeneralData GeneralData { get; set; } = new();
    public decimal TotalExtraction { get; set; }
    public int YearOfFullCapacity { get; set; }
    public decimal LifeOfMine { get; set; }
    /// <summary>
    /// Yields, outputs, prices and revenue are separate per-product lists. Nothing here ties their
    /// lengths together, so code filling them must use one product order throughout.
    /// </summary>
    public List<decimal> ProductYields { get; set; } = new();
    public decimal TotalProductYield { get; set; }
    public List<decimal> ProductOutputs { get; set; } = new();
    public decimal TotalProductOutput { get; set; }
    public List<decimal> ProductPrices { get; set; } = new();
    public List<decimal> RevenueByProduct { get; set; } = new();
    public decimal TotalRevenue { get; set; }
    public decimal TotalCapitalCosts { get; set; }
    public decimal TotalInvestmentCosts { get; set; }
    public decimal TotalWorkingCapital { get; set; }
    public decimal UnitCapitalCosts { get; set; }
    public decimal TotalDirectCosts { get; set; }
    public decimal TotalDepreciation { get; set; }
    public decimal TotalIndirectCosts { get; set; }
    public decimal TotalMineralExtractionTax { get; set; }
    public decimal TotalFullCosts { get; set; }
    public decimal UnitFullCost { get; set; }
    public decimal GrossProfit { get; set; }
    public decimal IncomeTax { get; set; }
    public decimal NetProfit { get; set; }
    public decimal TotalBudgetEfficiency { get; set; }
    public TransportTaxResult? TransportTax { get; set; }
    public LandTaxResult? LandTax { get; set; }
    public InvestmentCostsResult InvestmentCosts { get; set; } = new();
    public FullCostsResult FullCosts { get; set; } = new();
    public BudgetEfficiencyResult BudgetEfficiency { get; set; } = new();
    public CashFlowResult CashFlow { get; set; } = new();
    public EfficiencyIndicatorsResult EfficiencyIndicators { get; set; } = new();
    public SensitivityResult Sensitivity { get; set; } = new();
    public MinCapacityResult MinCapacity { get; set; } = new();
    public bool IsEffective { get; set; }
    /// <summary>
    /// Evaluation has no initializer and starts at its type's default until a calculation sets it.
    /// </summary>
    public EvaluationResult Evaluation { get; set; }
}
