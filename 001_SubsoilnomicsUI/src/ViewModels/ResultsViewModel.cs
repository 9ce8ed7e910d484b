/*
 * Turns a CalculationResult into what the results dialog shows: one ProjectViewModel per project
 * result, and a transposed table (TeepTable) in which each row is one indicator and each column is
 * one project. The constructor builds both collections once. BuildTeepTable sorts projects by
 * descending NPV, divides volume figures by the scale factors from the general data and formats
 * numbers to the configured decimal places. Closing is left to the caller: the Close command only
 * invokes the callback passed to the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Enums;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.UI.ViewModels
{
    public partial class ResultsViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback supplied by whoever opened the dialog; the Close command invokes it and nothing
        /// else.
        /// </summary>
        private readonly Action _closeDialog;

        public CalculationResult CalculationResult => _result;

        public Models.Input.GeneralData GeneralData => _result.GeneralData;

        /// <summary>
        /// Both flags read AppConfig.IsDemoMode on every get, so they are always opposite: tables
        /// are visible only outside demo mode.
        /// </summary>
        public bool IsDemoMode => AppConfig.IsDemoMode;
        public bool AreTablesVisible => !AppConfig.IsDemoMode;

        public ObservableCollection<ProjectViewModel> Projects { get; } = new();
        public ObservableCollection<TeepRowViewModel> TeepTable { get; } = new();
        private readonly CalculationResult _result;

        /// <summary>
        /// Projects keeps the order of result.ProjectResults, while TeepTable columns are sorted by
        /// NPV, so a Projects index need not match a table column index.
        /// </summary>
        public ResultsViewModel(CalculationResult result, Action closeDialog)
        {
            _closeDialog = closeDialog;
            _result = result;

            foreach (var p in result.ProjectResults)
            {
                Projects.Add(new ProjectViewModel(p, result.GeneralData));
            }

            BuildTeepTable(result);
        }

        /// <summary>
        /// Clears the table first so a repeated call does not append a second set of rows. Every
        /// row's Values holds one string per project in the same sorted order, so the rows line up
        /// as columns.
        /// </summary>
        private void BuildTeepTable(CalculationResult result)
        {
            TeepTable.Clear();

            // OrderByDescending is stable, so projects with equal NPV keep their input order; for
            // NPVs 5, 12 and -3 the columns run 12, 5, -3.
            var sorted = result.ProjectResults.OrderByDescending(p => p.EfficiencyIndicators.Npv).ToList();
            var dp = result.GeneralData.DecimalPlaces;
            // Fixed-point format with DecimalPlaces digits: with dp = 2, 1234.5 becomes "1234.50",
            // with the decimal separator taken from the current culture.
            string f(decimal val) => val.ToString($"F{dp}");
            // A scale of zero or less falls back to 1, so the divisions below never divide by zero
            // and the value is shown unscaled; with ExtractionScale 1000 and dp 3, reserves of
            // 2500000 display as "2500.000".
            var extScale = result.GeneralData.ExtractionScale > 0 ? result.GeneralData.ExtractionScale : 1m;
            var prodScale = result.GeneralData.ProductScale > 0 ? result.GeneralData.ProductScale : 1m;
            var costScale = result.GeneralData.CostScale > 0 ? result.GeneralData.CostScale : 1m;

            string costUnit = result.GeneralData.CostUnit;
            string extractionUnit = result.GeneralData.ExtractionUnit;
            string productUnit = result.GeneralData.ProductUnit;
            string costUnscaledUnit = result.GeneralData.CostUnscaledUnit;
            string productUnscaledUnit = result.GeneralData.ProductUnscaledUnit;
            string extractionUnscaledUnit = result.GeneralData.ExtractionUnscaledUnit;

            // Values is materialised with ToList at once, so each selector runs while the row is
            // being added, against the current state of any captured variables.
            void AddRow(string number, string indicator, string unit, Func<ProjectResult, string> valueSelector)
            {
                TeepTable.Add(new TeepRowViewModel
                {
                    Number = number,
                    IndicatorName = indicator,
                    Unit = unit,
                    Values = sorted.Select(valueSelector).ToList()
                });
            }

            // The first two rows carry no number: project names and the evaluation verdict; any
            // evaluation value not listed falls to the last text.
            AddRow("", "Наименование ИП", "", p => p.ProjectName);

            AddRow("", "Оценка эффективности инвестиций", "", p =>
            {
                return p.Evaluation switch
                {
                    EvaluationResult.Effective      => "Эффективен",
                    EvaluationResult.LessEffective  => "Менее эффективен",
                    EvaluationResult.BreakEven      => "На границе рентабельности",
                    EvaluationResult.Ineffective    => "Неэффективен",
                    _                               => "Не определено"
                };
            });

            AddRow("1", "Балансовые запасы", extractionUnit, p => f(p.GeneralData.BalanceReserves / extScale));
            AddRow("2", "Общекарьерные потери", extractionUnit, p => f(p.GeneralData.CommonLosses / extScale));
            // An unnumbered "%" row gives the percentage form of the loss in the row above, not
            // scaled.
            AddRow("", "", "%", p => f(p.GeneralData.CommonLossesPercent));
            AddRow("3", "Погашаемые запасы", extractionUnit, p => f(p.GeneralData.RepayableReserves / extScale));
            AddRow("4", "Эксплуатационные потери", extractionUnit, p => f(p.GeneralData.OperationalLosses / extScale));
            AddRow("", "", "%", p => f(p.GeneralData.OperationalLossesPercent));
            AddRow("5", "Промышленные запасы", extractionUnit, p => f(p.GeneralData.IndustrialReserves / extScale));
            AddRow("6", "Разубоживание", extractionUnit, p => f(p.GeneralData.Dilution / extScale));
            AddRow("7", "Эксплуатационные запасы", extractionUnit, p => f(p.GeneralData.OperationalReserves / extScale));
            AddRow("8", "Срок обеспеченности предприятия запасами", "лет", p => f(p.LifeOfMine));
            // Whole-number values are printed with plain ToString rather than f, so they get no
            // decimal places.
            AddRow("9", "Горизонт расчета", "лет", p => p.GeneralData.CalculationHorizon.ToString());
            AddRow("10", "Год выхода предприятия на полную производственную мощность", "лет", p => p.YearOfFullCapacity.ToString());
            // Capacity is annual extraction (it is compared with the extraction calendar), so it is
            // shown in the extraction unit.
            AddRow("11", "Производственная мощность предприятия", extractionUnit, p => f(p.GeneralData.ProductionCapacity / extScale));
            // The stripping ratio is a plain ratio, so it is not divided by any scale and its unit
            // is built from the two unscaled units.
            AddRow("12", "Коэффициент вскрыши", $"{GeneralData.ProductUnscaledUnit}/{GeneralData.ExtractionUnscaledUnit}", p => f(p.GeneralData.StrippingRatio));
            AddRow("13", "Горная масса", productUnit, p => f(p.GeneralData.MiningMass / extScale));
            AddRow("14", "Добыча за период оценки инвестиций", extractionUnit, p => f(p.TotalExtraction / extScale));
            AddRow("15", "Выход товарной продукции", "%", p => f(p.TotalProductYield));

            // One sub-row per product type. A project whose list is shorter than ProductTypes
            // shows "0" for the missing types. The lambda captures the shared loop variable i,
            // which is correct only because AddRow evaluates the selector before the next
            // iteration.
            for (int i = 0; i < result.GeneralData.ProductTypes.Count; i++)
            {
                string typeName = result.GeneralData.ProductTypes[i].Name;
                AddRow("", $"  - {typeName}", "%", p => i < p.ProductYields.Count ? f(p.ProductYields[i]) : "0");
            }

            AddRow("16", "Выпуск конечной товарной продукции", extractionUnit, p => f(p.TotalProductOutput / extScale));
            for (int i = 0; i < result.GeneralData.ProductTypes.Count; i++)
            {
                string typeName = result.GeneralData.ProductTypes[i].Name;
                AddRow("", $"  - {typeName}", extractionUnit, p => i < p.ProductOutputs.Count ? f(p.ProductOutputs[i] / extScale) : "0");
            }

            // Row 17 is a heading with an empty value for every project; the prices per product
            // type follow beneath it, unscaled.
            AddRow("17", "Цена реализации единицы товарной продукции", "", p => "");
            for (int i = 0; i < result.GeneralData.ProductTypes.Count; i++)
            {
                string typeName = result.GeneralData.ProductTypes[i].Name;
                AddRow("", $"  - {typeName}", $"{costUnscaledUnit}/{extractionUnscaledUnit}", p => i < p.ProductPrices.Count ? f(p.ProductPrices[i]) : "0");
            }

            AddRow("18", "Выручка", costUnit, p => f(p.TotalRevenue));
            for (int i = 0; i < result.GeneralData.ProductTypes.Count; i++)
            {
                string typeName = result.GeneralData.ProductTypes[i].Name;
                AddRow("", $"  - {typeName}", costUnit, p => i < p.RevenueByProduct.Count ? f(p.RevenueByProduct[i]) : "0");
            }
            
            AddRow("19", "Капитальные затраты", costUnit, p => f(p.TotalCapitalCosts));
            AddRow("20", "Инвестиционные затраты", costUnit, p => f(p.TotalInvestmentCosts));
            AddRow("21", "Оборотный капитал за горизонт расчёта", costUnit, p => f(p.TotalWorkingCapital));
            // The unit cost per unit of annual output is divided by prodScale, to match a unit
            // built from the unscaled cost and product units.
            AddRow("22", "Удельные капитальные затраты на 1 ед. годовой добычи", $"{costUnscaledUnit}/{productUnscaledUnit}", p => f(p.UnitCapitalCosts / prodScale));
            AddRow("23", "Прямые затраты, в т.ч.:", costUnit, p => f(p.TotalDirectCosts));
            AddRow("", "  - амортизация", costUnit, p => f(p.TotalDepreciation / costScale));
            AddRow("24", "Эксплуатационные затраты, в т.ч.:", costUnit, p => f(p.TotalIndirectCosts));
            AddRow("", "  - НДПИ", costUnit, p => f(p.TotalMineralExtractionTax));
            AddRow("25", "Полные затраты", costUnit, p => f(p.TotalFullCosts));
            AddRow("26", "Полная себестоимость товарной продукции", $"{costUnscaledUnit}/{productUnscaledUnit}", p => f(p.UnitFullCost));
            AddRow("27", "Балансовая прибыль", costUnit, p => f(p.GrossProfit));
            AddRow("28", "Налог на прибыль", costUnit, p => f(p.IncomeTax));
            AddRow("29", "Чистая прибыль", costUnit, p => f(p.NetProfit));

            AddRow("30", "Ставка дисконтирования", "%", p => f(p.GeneralData.DiscountRate));
            // This is the same NPV that sets the column order, so its values read in descending
            // order from left to right.
            AddRow("31", "Чистый дисконтированный доход", costUnit, p => f(p.EfficiencyIndicators.Npv));
            AddRow("32", "Индекс доходности", "доли ед.", p => f(p.EfficiencyIndicators.ProfitabilityIndex));
            AddRow("33", "Срок окупаемости капитальных вложений", "лет", p => f(p.EfficiencyIndicators.DiscountedPaybackPeriod));
            AddRow("34", "Внутренняя норма доходности", "%", p => f(p.EfficiencyIndicators.Irr));
            AddRow("35", "Бюджетная эффективность", costUnit, p => f(p.TotalBudgetEfficiency));
        }
        /// <summary>
        /// The toolkit's source generator turns this method into a CloseCommand property for the
        /// view to bind to.
        /// </summary>
        [RelayCommand]
        private void Close()
        {
            _closeDialog.Invoke();
        }
    }
}
