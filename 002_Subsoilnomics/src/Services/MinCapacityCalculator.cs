/*
 * Measures how far a project's NPV can be pushed by changing one input: production volumes,
 * product prices or direct costs. Each evaluation clones the inputs, scales one parameter,
 * recalculates full costs and then NPV through the cash-flow calculator. That evaluation is handed
 * to the solver together with a search range. The nullable result becomes the allowed capacity
 * reduction, or a percentage shift in price or cost. Working on clones keeps the caller's project
 * and general data unchanged across the many repeated evaluations.
 */
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;
using System.Collections.ObjectModel;

namespace Subsoilnomics.Services;

/// <summary>
/// Расчёт минимальной мощности (оценка критических параметров и точек безубыточности)
/// </summary>
public class MinCapacityCalculator
{
    /// <summary>
    /// A single solver and a single pair of calculators are created per instance and reused by
    /// every evaluation in all three public methods.
    /// </summary>
    private readonly BinarySearchSolver _solver = new();
    private readonly CashFlowCalculator _cashFlowCalculator = new();
    private readonly FullCostsCalculator _fullCostsCalculator = new();

    /// <summary>
    /// Returns five NPV sample points plus the capacity found by the solver, with volumes reduced
    /// as a percentage of the original figures.
    /// </summary>
    public MinCapacityResult Calculate(
        InvestmentProject project,
        GeneralData generalData,
        InvestmentCostsResult investmentCosts,
        FullCostsResult fullCosts)
    {
        // 1. Находим Safe Range (максимально допустимое снижение КИГ)
        var maxReductionNullable = _solver.Solve(
            reduction => // Снижение мощности в %
            {
                // The reduction is in percent. For example, 20 gives a multiplier of 0.8, and 100
                // gives 0, which means no output at all.
                var mult = 1m - (reduction / 100m); // Коэффициент мощности (Целевая КИГ)
                
                // Создаем клон проекта для корректировки
                var p = CloneProject(project);
                
                // Корректируем только объемы (добычу и продукцию), затраты НЕ трогаем
                if (p.ExtractionCalendar != null) {
                    // Only the cloned volumes are scaled. The original project's arrays remain
                    // untouched, so each solver step starts again from the full volumes.
                    for (int i=0; i < p.ExtractionCalendar.Length; i++) p.ExtractionCalendar[i] *= mult;
                }
                if (p.ProductCalendar != null) {
                    for (int i=0; i < p.ProductCalendar.GetLength(0); i++)
                        for (int j=0; j < p.ProductCalendar.GetLength(1); j++) 
                            p.ProductCalendar[i,j] *= mult;
                }

                // Full costs are recalculated because they depend on the scaled volumes. The
                // passed-in fullCosts would still reflect 100% capacity.
                var tempFull = _fullCostsCalculator.Calculate(p, generalData, investmentCosts);
                return CalculateNpv(p, generalData, investmentCosts, tempFull);
            },
            low: 0m,
            high: 100m);

        // 1.1 Генерируем Точки Графика (строго 5 точек от 0% до Safe Range равными частями)
        var points = new List<MinCapacityPoint>();
        
        // The first point is a reduction of zero, which is the unmodified capacity.
        decimal start = 0m; // ВСЕГДА начинаем с 100% мощности
        // If the solver returns null, the chart range falls back to the configured maximum
        // reduction, but the reported result further down still shows zero.
        decimal end = maxReductionNullable ?? generalData.MaxCapacityReduction;
        
        // Dividing by four gives five evenly spaced points that include both ends. For example, an
        // end of 40 gives reductions of 0, 10, 20, 30 and 40, with multipliers from 1.0 down to
        // 0.6. If the end is 0, all five points are identical.
        decimal step = (end - start) / 4m; // 4 малых шага до 5 точек
        
        for (int i = 0; i <= 4; i++)
        {
            decimal reduction = start + (i * step);
            decimal mult = 1m - (reduction / 100m);
            
            // Создаем ТЕМПОВЫЙ клон и меняем в нем ТОЛЬКО объемы
            var p = CloneProject(project);
            if (p.ExtractionCalendar != null)
            {
                for (int j=0; j<p.ExtractionCalendar.Length; j++) p.ExtractionCalendar[j] *= mult;
            }
            if (p.ProductCalendar != null)
            {
                for (int j=0; j<p.ProductCalendar.GetLength(0); j++)
                    for (int k=0; k<p.ProductCalendar.GetLength(1); k++)
                        p.ProductCalendar[j,k] *= mult;
            }

            // This repeats the solver's evaluation at a fixed reduction, so each point's NPV
            // matches the curve that the solver searched.
            var tempFull = _fullCostsCalculator.Calculate(p, generalData, investmentCosts);
            var npvValue = CalculateNpv(p, generalData, investmentCosts, tempFull);
            // The capacity is scaled by the same multiplier as the volumes. For example, 1000 at a
            // 30% reduction gives 700.
            var currentCap = generalData.ProductionCapacity * mult; // Мощность с учетом снижения
            
            points.Add(new MinCapacityPoint
            {
                CapacityReductionPercent = reduction,
                ProductionCapacity = currentCap,
                Npv = npvValue
            });
        }

        // For example, a capacity of 1000 with a 25% reduction found gives 750. When the solver
        // found nothing, the result is 0 rather than the fallback end that the chart uses.
        decimal minCapTotal = maxReductionNullable.HasValue 
            ? (generalData.ProductionCapacity * (1m - (maxReductionNullable.Value / 100m))) : 0m;

        // 2. Формирование результата
        return new MinCapacityResult
        {
            Points = points,
            MinCapacityValue = minCapTotal,
            AllowedReductionPercent = maxReductionNullable ?? 0
        };
    }

    /// <summary>
    /// Searches over price multipliers from 0.1 to 10 and returns the shift as a signed percentage.
    /// Volumes and costs stay as they are in the project.
    /// </summary>
    public decimal CalculateBreakEvenPrice(InvestmentProject project, GeneralData generalData, InvestmentCostsResult investmentCosts, FullCostsResult fullCosts)
    {
        // Решение: поиск множителя цены (1.0 = исходная цена), при котором NPV = 0
        var multiplierNullable = _solver.Solve(
            mult =>
            {
                // Prices live in GeneralData, so that object is cloned on every evaluation.
                // Scaling the original instead would compound the multipliers across iterations.
                var d = CloneGeneralData(generalData);
                if (d.ProductTypes != null)
                {
                    foreach (var pt in d.ProductTypes)
                    {
                        // A missing plan price stays null, so only the prices that are present get
                        // scaled.
                        pt.PlanPrice = pt.PlanPrice.HasValue ? pt.PlanPrice.Value * mult : null;
                        if (pt.MarketPrices != null)
                        {
                            foreach (var mp in pt.MarketPrices)
                            {
                                // The market prices belong to the cloned MarketPrice objects, so
                                // the caller's prices are not affected.
                                mp.Price *= mult;
                            }
                        }
                    }
                }
                
                // Цены изменены, поэтому полные затраты пересчитываются на каждой итерации
                var tempFull = _fullCostsCalculator.Calculate(project, d, investmentCosts);
                return CalculateNpv(project, d, investmentCosts, tempFull);
            },
            low: 0.1m,
            high: 10.0m);

        // When no multiplier is found, the result is 0, which looks the same as "no change
        // needed".
        if (!multiplierNullable.HasValue) return 0m;
        
        // For example, a multiplier of 1.25 gives +25, and 0.8 gives -20.
        return (multiplierNullable.Value - 1.0m) * 100; // В процентах
    }

    /// <summary>
    /// Works like the price search, but scales only the project's DirectCosts. Prices and volumes
    /// are left unchanged.
    /// </summary>
    public decimal CalculateBreakEvenCost(InvestmentProject project, GeneralData generalData, InvestmentCostsResult investmentCosts, FullCostsResult fullCosts)
    {
        // Решение: поиск множителя издержек (1.0 = исходные), при котором NPV = 0
        var multiplierNullable = _solver.Solve(
            mult =>
            {
                var p = CloneProject(project);
                // Only direct costs change. Fixed payroll and the other capital costs keep their
                // values.
                p.DirectCosts *= mult;
                
                // OPEX меняется, нужен пересчет полных затрат
                var tempFull = _fullCostsCalculator.Calculate(p, generalData, investmentCosts);
                return CalculateNpv(p, generalData, investmentCosts, tempFull);
            },
            low: 0.1m,
            high: 10.0m);

        if (!multiplierNullable.HasValue) return 0m;

        // For example, a multiplier of 1.4 gives +40, meaning costs could rise by 40% before the
        // solver's target is reached.
        return (multiplierNullable.Value - 1.0m) * 100; // В процентах
    }

    /// <summary>
    /// Внутренний расчет NPV через построение ПДДС с дисконтированием по всем годам
    /// </summary>
    private decimal CalculateNpv(
        InvestmentProject project,
        GeneralData generalData,
        InvestmentCostsResult investmentCosts,
        FullCostsResult modifiedCosts)
    {
        // The cash-flow table is built from the modified inputs that were passed in, not from any
        // cached result.
        var cashFlowResult = _cashFlowCalculator.Calculate(project, generalData, investmentCosts, modifiedCosts);
        
        // Ставка дисконтирования в долях (например 15% -> 0.15)
        decimal rate = generalData.DiscountRate / 100m;
        
        // Takes the first row whose name contains the total cash-flow balance label, compared
        // case-insensitively.
        var npvRow = cashFlowResult.Rows.FirstOrDefault(r => r.Name.Contains("Сальдо суммарного денежного потока", StringComparison.OrdinalIgnoreCase));
        // If no such row exists, the values are empty and the NPV comes out as 0.
        var values = npvRow?.YearValues ?? Array.Empty<decimal>();
        
        decimal npv = 0m;
        // The year index is used as the discount exponent. For example, at a 15% rate, 115 in year
        // 1 contributes 100, and year 0 is added undiscounted.
        for (int i = 0; i < values.Length; i++)
        {
            // NPV = SUM(PV_i / (1 + rate)^t) 
            // t = 0 для первого (сметного) года
            npv += MathHelpers.SafeDiscount(values[i], rate, i);
        }
        
        return npv;
    }

    /// <summary>
    /// Volume and working-capital arrays are copied into new arrays, so scaling the clone does not
    /// touch the source. Null arrays and lists become empty ones.
    /// </summary>
    private static InvestmentProject CloneProject(InvestmentProject p)
    {
        return new InvestmentProject
        {
            Name = p.Name ?? string.Empty,
            Description = p.Description ?? string.Empty,
            ProductionAssets = p.ProductionAssets != null ? new List<string>(p.ProductionAssets) : new List<string>(),
            LinearAssets = p.LinearAssets != null ? new List<string>(p.LinearAssets) : new List<string>(),
            NonProductionAssets = p.NonProductionAssets != null ? new List<string>(p.NonProductionAssets) : new List<string>(),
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
    /// Product types and market prices are rebuilt as new objects so their prices can be scaled
    /// safely. The Taxes, AllAssets and Projects collections are new, but they still hold the same
    /// element objects as the source.
    /// </summary>
    private static GeneralData CloneGeneralData(GeneralData d)
    {
        return new GeneralData
        {
            ProjectName = d.ProjectName ?? string.Empty,
            DepositName = d.DepositName ?? string.Empty,
            FirstYear = d.FirstYear,
            OperationPeriod = d.OperationPeriod,
            CalculationHorizon = d.CalculationHorizon,
            DiscountRate = d.DiscountRate,
            ExtractionUnscaledUnit = d.ExtractionUnscaledUnit ?? string.Empty,
            ProductUnscaledUnit = d.ProductUnscaledUnit ?? string.Empty,
            ExtractionUnit = d.ExtractionUnit ?? string.Empty,
            ProductUnit = d.ProductUnit ?? string.Empty,
            CostUnscaledUnit = d.CostUnscaledUnit ?? string.Empty,
            CostUnit = d.CostUnit ?? string.Empty,
            DecimalPlaces = d.DecimalPlaces,
            ExtractionScale = d.ExtractionScale,
            ProductScale = d.ProductScale,
            CostScale = d.CostScale,
            MaxCapacityReduction = d.MaxCapacityReduction,
            BalanceReserves = d.BalanceReserves,
            ProductionCapacity = d.ProductionCapacity,
            MiningMass = d.MiningMass,
            MinCapacityMethod = d.MinCapacityMethod,
            TableStyle = d.TableStyle != null ? new TableStyle
            {
                FontFamily = d.TableStyle.FontFamily,
                FontSize = d.TableStyle.FontSize,
                LineThickness = d.TableStyle.LineThickness
            } : new TableStyle(),
            ProductTypes = d.ProductTypes != null ? new ObservableCollection<ProductType>(d.ProductTypes.Select(pt => new ProductType
            {
                Name = pt.Name ?? string.Empty,
                GostOrTuName = pt.GostOrTuName ?? string.Empty,
                PlanPrice = pt.PlanPrice,
                MarketPrices = pt.MarketPrices != null ? new ObservableCollection<MarketPrice>(pt.MarketPrices.Select(mp => new MarketPrice
                {
                    Price = mp.Price,
                    SourceName = mp.SourceName ?? string.Empty,
                    SourceLink = mp.SourceLink ?? string.Empty
                })) : new ObservableCollection<MarketPrice>()
            })) : new ObservableCollection<ProductType>(),
            Taxes = d.Taxes != null ? new ObservableCollection<Tax>(d.Taxes) : new ObservableCollection<Tax>(),
            AllAssets = d.AllAssets != null ? new ObservableCollection<Asset>(d.AllAssets) : new ObservableCollection<Asset>(),
            Projects = d.Projects != null ? new ObservableCollection<InvestmentProject>(d.Projects) : new ObservableCollection<InvestmentProject>()
        };
    }
}
