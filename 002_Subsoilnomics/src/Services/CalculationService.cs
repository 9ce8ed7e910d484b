/*
 * Runs the economic evaluation of every investment project in the general data that the provider
 * supplies, after validation passes. Each project goes through a fixed chain: investment costs
 * feed full costs, both feed the cash flow, and the cash flow feeds the efficiency indicators.
 * Summary totals are then read from the cost tables by row number. Once all projects are done,
 * they are ranked by NPV and given a final evaluation, and the top project with a positive NPV is
 * named in the result. Each calculator is created fresh on every call, so the provider and the
 * validator are the only shared state.
 */
using Subsoilnomics.Interfaces;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;
using Subsoilnomics.Validation;

namespace Subsoilnomics.Services;

public class CalculationService
{
    /// <summary>
    /// Calculate reads the general data from here once per call, and every project is computed
    /// against that same snapshot.
    /// </summary>
    private readonly IInputDataProvider _provider;
    private readonly InputDataValidator _validator = new();

    public CalculationService(IInputDataProvider provider)
    {
        _provider = provider;
    }

    // Главный метод — вычисляет полный результат расчёта
    public CalculationResult Calculate()
    {
        var generalData = _provider.GetGeneralData();

        // Проверяет и выбрасывает при ошибке
        var validation = _validator.Validate(generalData);
        // A failed validation throws before any project is calculated, so the caller gets either a
        // full result or no result at all.
        if (!validation.IsValid)
            throw new ValidationException(validation);

        // Считает результаты для каждого проекта
        var projectResults = new List<ProjectResult>();
        // Results stay in input order in the output list; the sorted list below holds the same
        // object references, so evaluations set there show up here too.
        foreach (var project in generalData.Projects)
        {
            projectResults.Add(CalculateProject(project, generalData));
        }

        
        // Сортирует по убыванию NPV и присваивает оценку каждому проекту
        var sortedResults = projectResults.OrderByDescending(r => r.EfficiencyIndicators.Npv).ToList();
        // This overwrites the provisional evaluation from CalculateProject. Only index 0 can be
        // Effective: NPVs 50, 20, 0, -5 become Effective, LessEffective, BreakEven, Ineffective.
        // If the top NPV is not positive, no project is Effective and the name of the most
        // effective project is empty. The sort is stable, so among equal top NPVs the project
        // listed first wins.
        for (int i = 0; i < sortedResults.Count; i++)
        {
            var res = sortedResults[i];
            if (res.EfficiencyIndicators.Npv > 0)
            {
                res.Evaluation = i == 0 ? Enums.EvaluationResult.Effective : Enums.EvaluationResult.LessEffective;
            }
            else if (res.EfficiencyIndicators.Npv == 0)
            {
                res.Evaluation = Enums.EvaluationResult.BreakEven;
            }
            else
            {
                res.Evaluation = Enums.EvaluationResult.Ineffective;
            }
        }

        // Собирает итоговый результат
        return new CalculationResult
        {
            GeneralData = generalData,
            ProjectResults = projectResults,
            MostEffectiveProjectName = sortedResults
                .FirstOrDefault(r => r.EfficiencyIndicators.Npv > 0)?.ProjectName ?? string.Empty
        };
    }

    // Вычисляет затраты на инвестиции
    public InvestmentCostsResult CalculateInvestmentCosts(
        InvestmentProject p, GeneralData d)
        => new InvestmentCostsCalculator().Calculate(p, d);

    // Вычисляет полные затраты и прибыль
    public FullCostsResult CalculateFullCosts(
        InvestmentProject p, GeneralData d,
        InvestmentCostsResult ic)
        => new FullCostsCalculator().Calculate(p, d, ic);

    // Вычисляет транспортный налог
    public TransportTaxResult CalculateTransportTax(
        InvestmentProject p, GeneralData d)
        => new TransportTaxCalculator().Calculate(p, d);

    // Вычисляет налог на землю
    public LandTaxResult CalculateLandTax(
        InvestmentProject p, GeneralData d)
        => new LandTaxCalculator().Calculate(p, d);

    // Вычисляет бюджетную эффективность
    public BudgetEfficiencyResult CalculateBudgetEfficiency(
        GeneralData d, FullCostsResult fc)
        => new BudgetEfficiencyCalculator().Calculate(d, fc);

    // Строит денежный поток
    public CashFlowResult CalculateCashFlow(
        InvestmentProject p, GeneralData d,
        InvestmentCostsResult ic, FullCostsResult fc)
        => new CashFlowCalculator().Calculate(p, d, ic, fc);

    // Считает показатели эффективности
    public EfficiencyIndicatorsResult CalculateEfficiency(
        CashFlowResult cf, GeneralData d)
        => new EfficiencyCalculator().Calculate(cf, d);

    // Вычисляет минимальный объём добычи
    public MinCapacityResult CalculateMinCapacity(
        InvestmentProject p, GeneralData d,
        InvestmentCostsResult ic, FullCostsResult fc)
        => new MinCapacityCalculator().Calculate(p, d, ic, fc);

    // Вычисляет минимальную цену/себестоимость
    public decimal CalculateBreakEvenPriceOrCost(
        InvestmentProject p, GeneralData d,
        InvestmentCostsResult ic, FullCostsResult fc)
        => new MinCapacityCalculator().CalculateBreakEvenPrice(p, d, ic, fc);

    // Вычисляет анализ чувствительности
    public SensitivityResult CalculateSensitivity(
        InvestmentProject p, GeneralData d,
        decimal baseNpv, InvestmentCostsResult ic, FullCostsResult fc)
        => new SensitivityAnalyzer().Calculate(p, d, baseNpv, ic, fc);

    // Строит таблицу ТЭП
    public List<TeepRow> CalculateTeep(
        GeneralData d, List<ProjectResult> res,
        List<InvestmentProject> projs)
        => new TeepBuilder().Build(d, res, projs);

    // Считает все показатели для одного проекта
    private ProjectResult CalculateProject(InvestmentProject p, GeneralData d)
    {
        // The order is required because each step takes the results of the steps before it.
        var ic = CalculateInvestmentCosts(p, d);
        var fc = CalculateFullCosts(p, d, ic);
        var cf = CalculateCashFlow(p, d, ic, fc);
        var eff = CalculateEfficiency(cf, d);

        // IsEffective and Evaluation only check the sign of the NPV here; Calculate later replaces
        // Evaluation with the ranked value, while IsEffective is left as is.
        var result = new ProjectResult
        {
            ProjectName = p.Name,
            GeneralData = d,
            InvestmentCosts = ic,
            FullCosts = fc,
            CashFlow = cf,
            EfficiencyIndicators = eff,
            BudgetEfficiency = CalculateBudgetEfficiency(d, fc),
            TransportTax = CalculateTransportTax(p, d),
            LandTax = CalculateLandTax(p, d),
            IsEffective = eff.Npv > 0,
            Evaluation = eff.Npv > 0 ? Enums.EvaluationResult.Effective : Enums.EvaluationResult.Ineffective
        };

        // Основные итоги
        result.TotalExtraction = p.ExtractionCalendar?.Sum() ?? 0;
        result.TotalRevenue = fc.Rows.FirstOrDefault(r => r.Number == "5")?.Total ?? 0;
        result.TotalCapitalCosts = ic.Rows.FirstOrDefault(r => r.Number == "9")?.Total ?? 0;
        result.TotalInvestmentCosts = ic.Rows.FirstOrDefault(r => r.Number == "10")?.Total ?? 0;
        result.TotalWorkingCapital = GetWorkingCapitalTotal(p, d);
        // Capital costs are scaled by CostScale and divided by capacity, e.g. 1200 * 1000 / 400 =
        // 3000; zero capacity gives 0 instead of a division by zero.
        result.UnitCapitalCosts = d.ProductionCapacity > 0
            ? Math.Round(result.TotalCapitalCosts * d.CostScale / d.ProductionCapacity, d.DecimalPlaces) : 0;
        result.TotalDepreciation = ic.DepreciationByYear?.Sum() ?? 0;
        result.TotalDirectCosts = fc.Rows.FirstOrDefault(r => r.Number == "7")?.Total ?? 0;
        result.TotalIndirectCosts = fc.Rows.FirstOrDefault(r => r.Number == "17")?.Total ?? 0;
        result.TotalMineralExtractionTax = fc.Rows.FirstOrDefault(r => r.Number == "9")?.Total ?? 0;
        result.TotalFullCosts = fc.Rows.FirstOrDefault(r => r.Number == "18")?.Total ?? 0;
        // This takes the first year's value of row 19, not its total.
        result.UnitFullCost = fc.Rows.FirstOrDefault(r => r.Number == "19")?.YearValues.FirstOrDefault() ?? 0;
        result.GrossProfit = fc.Rows.FirstOrDefault(r => r.Number == "20")?.Total ?? 0;
        result.IncomeTax = fc.Rows.FirstOrDefault(r => r.Number == "21")?.Total ?? 0;
        result.NetProfit = fc.Rows.FirstOrDefault(r => r.Number == "23")?.Total ?? 0;
        result.TotalBudgetEfficiency = result.BudgetEfficiency?.GrandTotal ?? 0;
        result.YearOfFullCapacity = GetYearOfFullCapacity(p, d);
        result.LifeOfMine = d.CalculationHorizon;

        // Товарная структура
        result.ProductYields = new List<decimal>();
        result.ProductOutputs = new List<decimal>();
        var extraction = result.TotalExtraction;

        // Product i matches row i of ProductCalendar, and its output is summed across all year
        // columns. Yield is output over total extraction in percent, e.g. 30 / 120 * 100 = 25.
        for (int i = 0; i < d.ProductTypes.Count; i++)
        {
            decimal output = 0;
            if (p.ProductCalendar != null)
                for (int y = 0; y < p.ProductCalendar.GetLength(1); y++)
                    output += p.ProductCalendar[i, y];

            result.ProductOutputs.Add(output);
            result.ProductYields.Add(extraction > 0
                ? Math.Round(output / extraction * 100, d.DecimalPlaces) : 0);
        }

        // This adds up yields that are already rounded, so the total can differ slightly from the
        // exact share.
        result.TotalProductYield = Math.Round(result.ProductYields.Sum(), d.DecimalPlaces);
        result.TotalProductOutput = result.ProductOutputs.Sum();

        // Цены продукции
        result.ProductPrices = new List<decimal>();
        foreach (var prod in d.ProductTypes)
        {
            // A positive plan price wins; otherwise the rounded average of market prices is used,
            // e.g. 100, 110, 121 give 110.33 at two places; with neither, the price is 0.
            decimal price = prod.PlanPrice > 0 ? prod.PlanPrice.Value :
                prod.MarketPrices?.Any() == true
                    ? Math.Round(prod.MarketPrices.Average(x => x.Price), d.DecimalPlaces)
                    : 0;
            result.ProductPrices.Add(price);
        }

        // Выручка по каждому продукту
        result.RevenueByProduct = new List<decimal>();
        // Per-product revenue comes from sub-rows "5.1", "5.2" and so on, in the same order as
        // ProductTypes.
        for (int i = 0; i < d.ProductTypes.Count; i++)
            result.RevenueByProduct.Add(
                fc.Rows.FirstOrDefault(r => r.Number == $"5.{i + 1}")?.Total ?? 0);

        // Минимальные показатели
        result.MinCapacity = CalculateMinCapacity(p, d, ic, fc);

        // Анализ чувствительности
        result.Sensitivity = CalculateSensitivity(p, d, eff.Npv, ic, fc);

        // Minimum capacity and sensitivity were computed from the same cost results, and
        // sensitivity measures against this project's base NPV.
        return result;
    }

    // Возвращает итог оборотного капитала в валюте
    private static decimal GetWorkingCapitalTotal(InvestmentProject p, GeneralData d)
    {
        // Row 0 and row 1 are each summed over all years and row 1 is subtracted from row 0; the
        // difference is divided by CostScale, or by 1 when the scale is not positive, e.g. (500 -
        // 200) / 1000 = 0.3.
        if (p.WorkingCapital == null) return 0;
        decimal s = 0, c = 0;
        for (int y = 0; y < p.WorkingCapital.GetLength(1); y++)
        { s += p.WorkingCapital[0, y]; c += p.WorkingCapital[1, y]; }
        decimal cs = d.CostScale > 0 ? d.CostScale : 1;
        return (s - c) / cs;
    }

    // Возвращает первый год достижения полной мощности
    private static int GetYearOfFullCapacity(InvestmentProject p, GeneralData d)
    {
        // This returns the 1-based year in which extraction first reaches capacity, e.g. [100,
        // 300, 400] with capacity 400 gives 3; if capacity is never reached, it returns the
        // calculation horizon.
        for (int i = 0; i < p.ExtractionCalendar.Length; i++)
            if (p.ExtractionCalendar[i] >= d.ProductionCapacity) return i + 1;
        return d.CalculationHorizon;
    }
}
