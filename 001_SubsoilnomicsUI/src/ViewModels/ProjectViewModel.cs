/*
 * Turns a computed project result into bindable tables, chart bitmaps and display strings for the
 * results view. The constructor stores the result and general settings first, then fills each
 * table through its own Build method. Several of those methods round or rescale numbers using
 * settings from the general data. Charts are rendered to PNG bytes by the chart exporter and
 * decoded into bitmaps, and any failure there is swallowed so the tables still appear.
 */
using System.Collections.ObjectModel;
using Avalonia.Media.Imaging;
using Subsoilnomics.Export;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.UI.ViewModels;

public class ProjectViewModel : ViewModelBase
{
    /// <summary>
    /// Kept so the efficiency indicators table can read the project-wide totals that are not part
    /// of its own result section.
    /// </summary>
    private readonly ProjectResult _projectResult;
    private readonly GeneralData _generalData;

    public string ProjectName { get; }
    public bool IsEffective { get; }
    public string Evaluation { get; }

    /// <summary>Индекс вкладки при открытии: 10 — «Накопленный ЧДД», 0 — обычный режим</summary>
    public int InitialSelectedTabIndex => AppConfig.IsDemoMode ? (int)ResultTab.AccumulatedNpvChart : 0;

    /// <summary>
    /// The collections are created once and never replaced; each Build method clears its table
    /// before filling it, so the same instances stay bound to the view.
    /// </summary>
    public ObservableCollection<InvestmentCostsRow> InvestmentCostsTable { get; } = [];
    public ObservableCollection<FullCostsRow> FullCostsTable { get; } = [];
    public ObservableCollection<TransportTaxRow> TransportTaxTable { get; } = [];
    public ObservableCollection<LandTaxRow> LandTaxTable { get; } = [];
    public ObservableCollection<BudgetEfficiencyRow> BudgetEfficiencyTable { get; } = [];
    public ObservableCollection<CashFlowRow> CashFlowTable { get; } = [];
    public ObservableCollection<SensitivityPoint> SensitivityTable { get; } = [];
    public ObservableCollection<MinCapacityPoint> MinCapacityTable { get; } = [];
    public ObservableCollection<EfficiencyIndicatorRow> EfficiencyIndicatorsTable { get; } = [];
    /// <summary>
    /// Either chart stays null when generation throws or its PNG is missing or empty.
    /// </summary>
    public Bitmap? AccumulatedNpvChart { get; private set; }
    public Bitmap? SensitivityChart { get; private set; }

    public ProjectViewModel(ProjectResult result, GeneralData generalData)
    {
        _projectResult = result;
        _generalData = generalData;

        ProjectName = result.ProjectName;
        IsEffective = result.IsEffective;
        // Any evaluation value outside these four falls through to the "not determined" text.
        Evaluation = result.Evaluation switch
        {
            Enums.EvaluationResult.Effective => "Эффективен",
            Enums.EvaluationResult.LessEffective => "Менее эффективен",
            Enums.EvaluationResult.BreakEven => "На границе рентабельности",
            Enums.EvaluationResult.Ineffective => "Неэффективен",
            _ => "Не определено"
        };

        // The two fields above must be set before these calls, because the sensitivity, capacity
        // and indicator builders read them.
        BuildInvestmentCostsTable(result.InvestmentCosts);
        BuildFullCostsTable(result.FullCosts);
        BuildTransportTaxTable(result.TransportTax);
        BuildLandTaxTable(result.LandTax);
        BuildBudgetEfficiencyTable(result.BudgetEfficiency);
        BuildCashFlowTable(result.CashFlow);
        BuildSensitivityTable(result.Sensitivity);
        BuildMinCapacityTable(result.MinCapacity);
        BuildEfficiencyIndicatorsTable(result.EfficiencyIndicators);

        try
        {
            var exporter = new ChartExporter();
            // The lookups below expect keys made of the sanitized project name plus a fixed
            // suffix, so sanitizing must match the exporter's naming.
            var charts = exporter.GenerateAll(result, AppConfig.IsDemoMode);
            var safeName = SanitizeFileName(result.ProjectName);
            // An empty byte array is treated like a missing chart, and the bitmap is decoded from
            // an in-memory stream rather than a file.
            if (charts.TryGetValue($"{safeName}_НакопленныйЧДД.png", out var npvBytes) && npvBytes.Length > 0)
                AccumulatedNpvChart = new Bitmap(new MemoryStream(npvBytes));
            if (charts.TryGetValue($"{safeName}_Чувствительность.png", out var sensBytes) && sensBytes.Length > 0)
                SensitivityChart = new Bitmap(new MemoryStream(sensBytes));
        }
        catch
        {
            // Графики — дополнительная информация, ошибки не прерывают вывод результатов
        }
    }

    /// <summary>
    /// Replaces each character found in Path.GetInvalidFileNameChars with an underscore and keeps
    /// the length, so "A/B" becomes "A_B"; a null name throws, which the caller's catch absorbs.
    /// </summary>
    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var chars = new char[name.Length];
        for (int i = 0; i < name.Length; i++)
            chars[i] = Array.IndexOf(invalid, name[i]) >= 0 ? '_' : name[i];
        return new string(chars);
    }

    private void BuildInvestmentCostsTable(InvestmentCostsResult data)
    {
        InvestmentCostsTable.Clear();
        // A null section or null row list leaves the table empty; rows are added as the same
        // objects, not copies.
        if (data?.Rows is null) return;

        foreach (var row in data.Rows)
        {
            InvestmentCostsTable.Add(row);
        }
    }

    private void BuildFullCostsTable(FullCostsResult data)
    {
        FullCostsTable.Clear();
        if (data?.Rows is null) return;
        foreach (var row in data.Rows)
            FullCostsTable.Add(row);
    }

    private void BuildCashFlowTable(CashFlowResult data)
    {
        CashFlowTable.Clear();
        if (data?.Rows is null) return;
        foreach (var row in data.Rows)
            CashFlowTable.Add(row);
    }

    private void BuildTransportTaxTable(TransportTaxResult data)
    {
        TransportTaxTable.Clear();
        if (data?.Rows is null) return;
        foreach (var row in data.Rows)
            TransportTaxTable.Add(row);
    }

    private void BuildLandTaxTable(LandTaxResult data)
    {
        LandTaxTable.Clear();
        if (data?.Rows is null) return;
        foreach (var row in data.Rows)
            LandTaxTable.Add(row);
    }

    private void BuildBudgetEfficiencyTable(BudgetEfficiencyResult data)
    {
        BudgetEfficiencyTable.Clear();
        // With no rows the table gets a single placeholder numbered "1" with zero amounts and no
        // totals row.
        if (data?.Rows == null || data.Rows.Count == 0)
        {
            // Если данных нет, добавляем пустую строку
            BudgetEfficiencyTable.Add(new BudgetEfficiencyRow
            {
                Number = "1",
                TaxName = "",
                FederalPercent = 0,
                FederalAmount = 0,
                RegionalPercent = 0,
                RegionalAmount = 0,
                LocalPercent = 0,
                LocalAmount = 0,
                TotalAmount = 0
            });
            return;
        }

        foreach (var row in data.Rows)
        {
            BudgetEfficiencyTable.Add(row);
        }

        // The totals row takes its sums from the result rather than adding the rows here, and its
        // percent fields keep their defaults.
        BudgetEfficiencyTable.Add(new BudgetEfficiencyRow
        {

            Number = "",
            TaxName = "ИТОГО",
            FederalAmount = data.TotalFederal,
            RegionalAmount = data.TotalRegional,
            LocalAmount = data.TotalLocal,
            TotalAmount = data.GrandTotal
        });

    }

    private void BuildSensitivityTable(SensitivityResult data)
    {
        SensitivityTable.Clear();
        if (data?.Points is null) return;

        // Values are rounded to the configured number of decimal places; Math.Round with a digit
        // count rounds halves to even by default, so 2.345 at two places gives 2.34.
        var dp = _generalData.DecimalPlaces;
        foreach (var p in data.Points)
        {
            SensitivityTable.Add(new SensitivityPoint
            {
                IndicatorName = p.IndicatorName,
                ChangePercent = p.ChangePercent,
                Npv = Math.Round(p.Npv, dp)
            });
        }
    }

    private void BuildMinCapacityTable(MinCapacityResult data)
    {
        MinCapacityTable.Clear();
        if (data?.Points is null) return;

        var dp = _generalData.DecimalPlaces;
        // A zero or negative scale falls back to 1 so capacity is never divided by zero; with
        // scale 1000 and two places, 1500000 becomes 1500.00.
        var divisor = _generalData.ExtractionScale > 0 ? _generalData.ExtractionScale : 1m;
        foreach (var p in data.Points)
        {
            MinCapacityTable.Add(new MinCapacityPoint
            {
                CapacityReductionPercent = Math.Round(p.CapacityReductionPercent, dp),
                ProductionCapacity = Math.Round(p.ProductionCapacity / divisor, dp),
                Npv = Math.Round(p.Npv, dp)
            });
        }
    }

    private void BuildEfficiencyIndicatorsTable(EfficiencyIndicatorsResult data)
    {
        EfficiencyIndicatorsTable.Clear();
        // Only a null section skips the table; otherwise all ten rows are always added in this
        // fixed order.
        if (data is null) return;

        var dp = _generalData.DecimalPlaces;
        // Fixed-point formatting with the configured places, using the current culture's
        // separator; with two places 12.5 shows as "12.50".
        string Fmt(decimal val) => val.ToString($"F{dp}");

        // The horizon is printed as is, without the decimal-places format.
        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Горизонт расчета (оценки инвестиций)",
            Unit = "лет",
            Value = $"{_generalData.CalculationHorizon}"
        });

        // Cost, profit and budget totals come from the whole project result, while index, payback,
        // NPV and IRR come from this section.
        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Инвестиционные затраты (без НДС)",
            Unit = _generalData.CostUnit,
            Value = Fmt(_projectResult.TotalInvestmentCosts)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Косвенные затраты",
            Unit = _generalData.CostUnit,
            Value = Fmt(_projectResult.TotalIndirectCosts)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Бюджетный доход",
            Unit = _generalData.CostUnit,
            Value = Fmt(_projectResult.TotalBudgetEfficiency)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Ставка дисконтирования",
            Unit = "%",
            Value = Fmt(_generalData.DiscountRate)
        });

        // No unit is set for the index, so it keeps the row's default.
        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Индекс доходности (ИДД)",
            Value = Fmt(data.ProfitabilityIndex)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Дисконтированный срок окупаемости",
            Unit = "лет",
            Value = Fmt(data.DiscountedPaybackPeriod)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Капитальные затраты",
            Unit = _generalData.CostUnit,
            Value = Fmt(_projectResult.TotalCapitalCosts)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Чистая прибыль",
            Unit = _generalData.CostUnit,
            Value = Fmt(_projectResult.NetProfit)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Чистый дисконтированный доход (ЧДД)",
            Unit = _generalData.CostUnit,
            Value = Fmt(data.Npv)
        });

        EfficiencyIndicatorsTable.Add(new EfficiencyIndicatorRow
        {
            Indicator = "Внутренняя норма доходности (ВНД)",
            Unit = "%",
            Value = Fmt(data.Irr)
        });
    }

    /// <summary>
    /// Each value is the position of a results tab; InitialSelectedTabIndex casts
    /// AccumulatedNpvChart to open that tab in demo mode.
    /// </summary>
    public enum ResultTab
    {
        Teep = 0,
        InvestmentCosts = 1,
        FullCosts = 2,
        TransportTax = 3,
        LandTax = 4,
        BudgetEfficiency = 5,
        CashFlow = 6,
        Sensitivity = 7,
        MinCapacity = 8,
        EfficiencyIndicators = 9,
        AccumulatedNpvChart = 10,
        SensitivityChart = 11
    }
}
