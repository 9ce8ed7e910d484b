/*
 * Measures how the project's NPV responds to scaling three indicators: product prices, capital
 * costs and direct costs. Each indicator gets a lambda that takes a multiplier and returns cost
 * tables rebuilt with the scaled input, without mutating the caller's objects. AnalyzeAndAddPoints
 * uses the lambda twice. First it finds the break-even change through the binary-search solver.
 * Then it samples a fixed grid of changes. Every NPV comes from the cash-flow calculator's total
 * balance row, discounted year by year.
 */
using Subsoilnomics.Models.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

public class SensitivityAnalyzer
{
    /// <summary>
    /// The solver and both calculators are created once per analyzer and reused for every NPV
    /// evaluation across all three indicators.
    /// </summary>
    private readonly BinarySearchSolver _solver = new();
    private readonly CashFlowCalculator _cashFlowCalculator = new();
    private readonly FullCostsCalculator _fullCostsCalculator = new();

    public SensitivityResult Calculate(
        InvestmentProject project,
        GeneralData generalData,
        decimal baseNpv,
        InvestmentCostsResult investmentCosts,
        FullCostsResult fullCosts)
    {
        // Shared accumulator: each AnalyzeAndAddPoints call appends seven grid points, plus one
        // break-even point when one is found.
        var points = new List<SensitivityPoint>();

        // 1. Revenues
        var revBreakEven = AnalyzeAndAddPoints(
            points, project, generalData, investmentCosts, fullCosts, 
            "Выручка товарной продукции",
            (p, d, ic, fc, mult) =>
            {
                // Prices are scaled on a deep copy, so the caller's GeneralData keeps its original
                // prices across the many solver and grid evaluations.
                var tempData = CloneGeneralData(d);
                foreach (var pt in tempData.ProductTypes)
                {
                    pt.PlanPrice *= mult;
                    if (pt.MarketPrices != null)
                        foreach (var mp in pt.MarketPrices)
                            mp.Price *= mult;
                }
                // Only full costs are rebuilt from the scaled prices; investment costs are passed
                // through unchanged.
                var newFc = _fullCostsCalculator.Calculate(p, tempData, ic);
                return (ic, newFc);
            });

        // 2. Capex
        var capexBreakEven = AnalyzeAndAddPoints(
            points, project, generalData, investmentCosts, fullCosts, 
            "Капитальные затраты",
            (p, d, ic, fc, mult) => (ApplyMultiplierToCapex(ic, mult), fc));

        // 3. Direct Costs
        var directCostsBreakEven = AnalyzeAndAddPoints(
            points, project, generalData, investmentCosts, fullCosts, 
            "Прямые затраты",
            (p, d, ic, fc, mult) =>
            {
                // The project is cloned so that scaling DirectCosts never accumulates on the
                // caller's project between evaluations.
                var tempProject = CloneProject(p);
                tempProject.DirectCosts *= mult;
                var newFc = _fullCostsCalculator.Calculate(tempProject, d, ic);
                return (ic, newFc);
            });

        return new SensitivityResult
        {
            Points = points.OrderBy(p => p.IndicatorName).ThenBy(p => p.ChangePercent).ToList(),
            RevenueBreakEvenPercent = revBreakEven,
            CapexBreakEvenPercent = capexBreakEven,
            DirectCostsBreakEvenPercent = directCostsBreakEven
        };
    }

    private decimal? AnalyzeAndAddPoints(
        List<SensitivityPoint> points,
        InvestmentProject p, GeneralData d,
        InvestmentCostsResult ic, FullCostsResult fc,
        string name,
        Func<InvestmentProject, GeneralData, InvestmentCostsResult, FullCostsResult, decimal, (InvestmentCostsResult, FullCostsResult)> modifier)
    {
        // The break-even search runs before the grid and uses the same modifier, so both use the
        // same definition of the change.
        var breakEven = FindBreakEven(p, d, ic, fc, name, modifier);

        // Generate matrix at -90%, -60%, -30%, 0%, 30%, 60%, 90%
        decimal step = 30m;
        // Seven steps of 30 percent give changes from -90 to +90. A multiplier of 0 is never
        // produced, and the smallest is 0.1.
        for (int i = -3; i <= 3; i++)
        {
            decimal change = i * step;
            // Percent becomes a multiplier here; e.g. i = -2 gives change -60 and multiplier 0.4.
            var (modIc, modFc) = modifier(p, d, ic, fc, 1 + (change / 100m));
            points.Add(new SensitivityPoint
            {
                IndicatorName = name,
                ChangePercent = change,
                Npv = CalcNpv(p, d, modIc, modFc)
            });
        }

        if (breakEven != null)
        {
            // Exact point at NPV = 0
            modifier(p, d, ic, fc, 1 + (breakEven.Value / 100m));
            // The break-even point is recorded with NPV set to exactly 0 rather than recomputed.
            // Its percent is rounded to two places, e.g. 37.456 becomes 37.46.
            points.Add(new SensitivityPoint
            {
                IndicatorName = name,
                ChangePercent = Math.Round(breakEven.Value, 2),
                Npv = 0m
            });
        }

        return breakEven;
    }

    private decimal? FindBreakEven(
        InvestmentProject project, GeneralData generalData,
        InvestmentCostsResult investmentCosts, FullCostsResult fullCosts,
        string indicatorName, 
        Func<InvestmentProject, GeneralData, InvestmentCostsResult, FullCostsResult, decimal, (InvestmentCostsResult, FullCostsResult)> modifier)
    {
        // The solver searches multipliers between 0.1 and 10, which is a change range of -90% to
        // +900%, for the value where the NPV function reaches zero.
        var breakEvenMultiplier = _solver.Solve(
            m => {
                var (modIc, modFc) = modifier(project, generalData, investmentCosts, fullCosts, m);
                return CalcNpv(project, generalData, modIc, modFc);
            },
            low: 0.1m,
            high: 10.0m);

        // No break-even inside the search range leaves the indicator's break-even percent null,
        // and no extra point is added.
        if (breakEvenMultiplier == null) return null;

        // Change to percent: (mult - 1) * 100
        return (breakEvenMultiplier.Value - 1m) * 100m;
    }

    /// <summary>
    /// Computes NPV as the discounted sum of the total cash-flow balance row, one value per year.
    /// </summary>
    private decimal CalcNpv(
        InvestmentProject project, GeneralData generalData,
        InvestmentCostsResult invCosts, FullCostsResult fullCosts)
    {
        var flowResult = _cashFlowCalculator.Calculate(project, generalData, invCosts, fullCosts);
        // The row is located by a substring of its name, so the lookup depends on the cash-flow
        // calculator keeping that exact row title.
        var balanceRow = flowResult.Rows.FirstOrDefault(r => r.Name.Contains("Сальдо суммарного денежного потока"));
        // Without the balance row, NPV is treated as zero.
        if (balanceRow == null) return 0m;

        // DiscountRate is stored as a percent; e.g. 12 becomes 0.12.
        var discountRate = generalData.DiscountRate / 100m;
        decimal npv = 0;
        for (int y = 0; y < balanceRow.YearValues.Length; y++)
        {
            // The year index starting at 0 is passed as the discount period for that year's value.
            npv += MathHelpers.SafeDiscount(balanceRow.YearValues[y], discountRate, y);
        }
        return npv;
    }

    /// <summary>
    /// Scales only the rows numbered "9" and "10". All other rows are returned as the same row
    /// objects, not copies.
    /// </summary>
    private static InvestmentCostsResult ApplyMultiplierToCapex(InvestmentCostsResult invCosts, decimal multiplier)
    {
        var newRows = invCosts.Rows.Select(r =>
        {
            if (r.Number == "9" || r.Number == "10")
            {
                // Scaled rows are new objects, so the caller's investment cost rows keep their
                // original values.
                var newRow = new InvestmentCostsRow
                {
                    Number = r.Number,
                    Name = r.Name,
                    YearValues = r.YearValues.Select(v => v * multiplier).ToArray(),
                    Total = r.Total * multiplier
                };
                return newRow;
            }
            return r;
        }).ToList();

        // DepreciationByYear is carried over as is and is not multiplied along with the capex
        // rows.
        return new InvestmentCostsResult
        {
            Rows = newRows,
            DepreciationByYear = invCosts.DepreciationByYear
        };
    }

    /// <summary>
    /// Copies the project so that a field can be changed without affecting the original. Lists and
    /// arrays are copied, and null collections become empty ones.
    /// </summary>
    private static InvestmentProject CloneProject(InvestmentProject p)
    {
        return new InvestmentProject
        {
            Name = p.Name,
            Description = p.Description,
            ProductionAssets = p.ProductionAssets != null ? p.ProductionAssets.ToList() : new List<string>(),
            LinearAssets = p.LinearAssets != null ? p.LinearAssets.ToList() : new List<string>(),
            NonProductionAssets = p.NonProductionAssets != null ? p.NonProductionAssets.ToList() : new List<string>(),
            OtherCapitalCosts = p.OtherCapitalCosts,
            DirectCosts = p.DirectCosts,
            FixedPayroll = p.FixedPayroll,
            ExtractionCalendar = p.ExtractionCalendar != null ? p.ExtractionCalendar.ToArray() : Array.Empty<decimal>(),
            ProductCalendar = p.ProductCalendar != null ? (decimal[,])p.ProductCalendar.Clone() : new decimal[0, 0],
            WorkingCapital = p.WorkingCapital != null ? (decimal[,])p.WorkingCapital.Clone() : new decimal[0, 0],
            InvestmentProgram = p.InvestmentProgram != null ? (string[,])p.InvestmentProgram.Clone() : new string[0, 0]
        };
    }

    /// <summary>
    /// Copies general data with its own ProductType and MarketPrice objects so that prices can be
    /// scaled in place. Taxes, AllAssets and Projects get new collections that still hold the
    /// original elements. ProductTypes must be non-null because Select is called on it directly,
    /// while a null MarketPrices becomes an empty collection and null price source fields become
    /// empty strings.
    /// </summary>
    private static GeneralData CloneGeneralData(GeneralData d)
    {
        return new GeneralData
        {
            ProjectName = d.ProjectName,
            DepositName = d.DepositName,
            FirstYear = d.FirstYear,
            OperationPeriod = d.OperationPeriod,
            CalculationHorizon = d.CalculationHorizon,
            DiscountRate = d.DiscountRate,
            ExtractionUnscaledUnit = d.ExtractionUnscaledUnit,
            ProductUnscaledUnit = d.ProductUnscaledUnit,
            ExtractionUnit = d.ExtractionUnit,
            ProductUnit = d.ProductUnit,
            CostUnscaledUnit = d.CostUnscaledUnit,
            CostUnit = d.CostUnit,
            DecimalPlaces = d.DecimalPlaces,
            ExtractionScale = d.ExtractionScale,
            ProductScale = d.ProductScale,
            CostScale = d.CostScale,
            MaxCapacityReduction = d.MaxCapacityReduction,
            BalanceReserves = d.BalanceReserves,
            ProductionCapacity = d.ProductionCapacity,
            MiningMass = d.MiningMass,
            MinCapacityMethod = d.MinCapacityMethod,
            TableStyle = d.TableStyle,
            ProductTypes = new System.Collections.ObjectModel.ObservableCollection<ProductType>(
                d.ProductTypes.Select(pt => new ProductType
                {
                    Name = pt.Name,
                    GostOrTuName = pt.GostOrTuName,
                    PlanPrice = pt.PlanPrice,
                    MarketPrices = pt.MarketPrices != null 
                        ? new System.Collections.ObjectModel.ObservableCollection<MarketPrice>(
                            pt.MarketPrices.Select(mp => new MarketPrice
                            {
                                Price = mp.Price,
                                SourceName = mp.SourceName ?? string.Empty,
                                SourceLink = mp.SourceLink ?? string.Empty
                            }))
                        : new System.Collections.ObjectModel.ObservableCollection<MarketPrice>()
                })),
            Taxes = d.Taxes != null ? new System.Collections.ObjectModel.ObservableCollection<Tax>(d.Taxes) : new System.Collections.ObjectModel.ObservableCollection<Tax>(),
            AllAssets = d.AllAssets != null ? new System.Collections.ObjectModel.ObservableCollection<Asset>(d.AllAssets) : new System.Collections.ObjectModel.ObservableCollection<Asset>(),
            Projects = d.Projects != null ? new System.Collections.ObjectModel.ObservableCollection<InvestmentProject>(d.Projects) : new System.Collections.ObjectModel.ObservableCollection<InvestmentProject>()
        };
    }
}
