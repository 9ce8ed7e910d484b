/*
 * Builds a comparison table of technical and economic indicators, with one column per investment
 * project, ordered from highest to lowest NPV. Build pairs each ProjectResult with its
 * InvestmentProject by position and sorts the pairs. It then appends rows in a fixed sequence:
 * project names, evaluation verdicts, then numbered indicator rows, each followed by its
 * unnumbered sub-rows. Values that come from GeneralData repeat identically in every column, while
 * per-project values come from each result. CreateRow wraps the numeric rows, and
 * GetEvaluationText turns the evaluation enum into verdict text.
 */
using System.Collections.Generic;
using System.Linq;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services
{
    /// <summary>
    /// Сборка таблицы ТЭП.
    /// Строки — показатели, столбцы — объекты сравнения,
    /// отсортированные по убыванию ЧДД (NPV).
    /// </summary>
    public class TeepBuilder
    {
        /// <summary>
        /// Zip pairs results and projects by index and stops at the shorter list, so both lists
        /// must be in the same order, and extra items in either list are left out.
        /// OrderByDescending is a stable sort, so projects with equal NPV keep their input order.
        /// Every row below reads from the same sorted list, so column k of each row always belongs
        /// to the same project.
        /// </summary>
        public List<TeepRow> Build(
            GeneralData generalData,
            List<ProjectResult> projectResults,
            List<InvestmentProject> projects)
        {
            // Сортировка по убыванию ЧДД (NPV)
            var sorted = projectResults.Zip(projects, (r, p) => (R: r, P: p))
                .OrderByDescending(x => x.R.EfficiencyIndicators.Npv)
                .ToList();

            // Rows are appended in the order written below; with N product types the finished list
            // holds 41 + 4N rows.
            var rows = new List<TeepRow>();

            // Маштабные коэффициенты
            decimal extScale = generalData.ExtractionScale > 0 ? generalData.ExtractionScale : 1;
            // prodScale divides the product output rows and the unit capital cost row below.
            decimal prodScale = generalData.ProductScale > 0 ? generalData.ProductScale : 1;
            // costScale is applied only to the depreciation sub-row; the other cost rows show
            // result values as they are.
            decimal costScale = generalData.CostScale > 0 ? generalData.CostScale : 1;

            // --- Строка: Инвестиционный проект (наименования) ---
            rows.Add(new TeepRow
            {
                Number = "",
                Indicator = "ИП",
                Unit = "",
                TextValues = sorted.Select(s => s.P.Name).ToList()
            });

            // --- Строка: Оценка эффективности ---
            rows.Add(new TeepRow
            {
                Number = "",
                Indicator = "Оценка",
                Unit = "",
                TextValues = sorted.Select(s => GetEvaluationText(s.R.Evaluation)).ToList()
            });

            // 1. Балансовые запасы
            rows.Add(CreateRow("1", "Балансовые запасы", generalData.ExtractionUnit,
                sorted.Select(s => generalData.BalanceReserves / extScale).ToList()));

            // 2. Общекарьерные потери
            rows.Add(CreateRow("2", "Общекарьерные потери", generalData.ExtractionUnit,
                sorted.Select(s => generalData.CommonLosses / extScale).ToList()));
            // Unnumbered sub-row under item 2 that gives the same losses as a percentage;
            // percentages are never divided by a scale.
            rows.Add(CreateRow("", "", "%", sorted.Select(s => generalData.CommonLossesPercent).ToList()));

            // 3. Погашаемые запасы
            rows.Add(CreateRow("3", "Погашаемые запасы", generalData.ExtractionUnit,
                sorted.Select(s => generalData.RepayableReserves / extScale).ToList()));

            // 4. Эксплуатационные потери
            rows.Add(CreateRow("4", "Эксплуатационные потери", generalData.ExtractionUnit,
                sorted.Select(s => generalData.OperationalLosses / extScale).ToList()));
            // Percentage sub-row for item 4, taken unscaled from GeneralData like the one under
            // item 2.
            rows.Add(CreateRow("", "", "%", sorted.Select(s => generalData.OperationalLossesPercent).ToList()));

            // 5. Промышленные запасы
            rows.Add(CreateRow("5", "Промышленные запасы", generalData.ExtractionUnit,
                sorted.Select(s => generalData.IndustrialReserves / extScale).ToList()));

            // 6. Разубоживание
            rows.Add(CreateRow("6", "Разубоживание", generalData.ExtractionUnit,
                sorted.Select(s => generalData.Dilution / extScale).ToList()));

            // 7. Эксплуатационные запасы
            rows.Add(CreateRow("7", "Эксплуатационные запасы", generalData.ExtractionUnit,
                sorted.Select(s => generalData.OperationalReserves / extScale).ToList()));

            // 8. Срок обеспеченности
            rows.Add(CreateRow("8", "Срок обеспеченности предприятия запасами", "лет",
                sorted.Select(s => s.R.LifeOfMine).ToList()));

            // 9. Горизонт расчета
            rows.Add(CreateRow("9", "Горизонт расчета", "лет",
                sorted.Select(s => (decimal)generalData.CalculationHorizon).ToList()));

            // 10. Год выхода предприятия на полную мощность
            rows.Add(CreateRow("10", "Год выхода предприятия на полную производственную мощность", "год",
                sorted.Select(s => (decimal)s.R.YearOfFullCapacity).ToList()));

            // 11. Производственная мощность
            rows.Add(CreateRow("11", "Производственная мощность предприятия", generalData.ExtractionUnit,
                sorted.Select(s => generalData.ProductionCapacity / extScale).ToList()));

            // 12. Коэффициент вскрыши
            rows.Add(CreateRow("12", "Коэффициент вскрыши", $"{generalData.ProductUnscaledUnit}/{generalData.ExtractionUnscaledUnit}",
                sorted.Select(s => generalData.StrippingRatio).ToList()));

            // 13. Горная масса
            rows.Add(CreateRow("13", "Горная масса", generalData.ProductUnit,
                sorted.Select(s => generalData.MiningMass / extScale).ToList()));

            // 14. Добыча за период оценки инвестиций
            rows.Add(CreateRow("14", "Добыча за период оценки инвестиций", generalData.ExtractionUnit,
                sorted.Select(s => s.R.TotalExtraction / extScale).ToList()));

            // 15. Выход товарной продукции
            rows.Add(CreateRow("15", "Выход товарной продукции", "%",
                sorted.Select(s => s.R.TotalProductYield).ToList()));
            // One sub-row per product type follows item 15. The count comes from GeneralData
            // rather than from the results, so every project gets the same number of rows.
            for (int t = 0; t < generalData.ProductTypes.Count; t++)
            {
                // ti is the product-type index read by the column selector. A result whose
                // ProductYields list is shorter than ProductTypes shows 0 for the missing types
                // instead of throwing an index error.
                int ti = t;
                // The leading dash before the product type name marks the row as a breakdown of
                // the numbered row above it.
                rows.Add(CreateRow("", $"- {generalData.ProductTypes[t].Name}", "%",
                    sorted.Select(s => ti < s.R.ProductYields.Count ? s.R.ProductYields[ti] : 0).ToList()));
            }

            // 16. Выпуск конечной товарной продукции
            rows.Add(CreateRow("16", "Выпуск конечной товарной продукции", generalData.ExtractionUnit,
                sorted.Select(s => s.R.TotalProductOutput / prodScale).ToList()));
            // Same per-product breakdown for item 16, using ProductOutputs, with each present
            // entry divided by prodScale.
            for (int t = 0; t < generalData.ProductTypes.Count; t++)
            {
                int ti = t;
                // For example, with prodScale 1000 an output of 250,000 is shown as 250; a missing
                // entry shows 0.
                rows.Add(CreateRow("", $"- {generalData.ProductTypes[t].Name}", generalData.ExtractionUnit,
                    sorted.Select(s => ti < s.R.ProductOutputs.Count ? s.R.ProductOutputs[ti] / prodScale : 0).ToList()));
            }

            // 17. Цена реализации единицы товарной продукции
            rows.Add(new TeepRow
            {
                Number = "17",
                Indicator = "Цена реализации единицы товарной продукции",
                TextValues = sorted.Select(_ => string.Empty).ToList()
            });
            // Item 17 is only a text header with an empty string per column, so the prices
            // themselves appear in these sub-rows.
            for (int t = 0; t < generalData.ProductTypes.Count; t++)
            {
                int ti = t;
                // The unit is built from the unscaled cost and extraction unit names, and prices
                // are shown without scaling; missing entries show 0.
                rows.Add(CreateRow("", $"- {generalData.ProductTypes[t].Name}",
                    $"{generalData.CostUnscaledUnit}/{generalData.ExtractionUnscaledUnit}",
                    sorted.Select(s => ti < s.R.ProductPrices.Count ? s.R.ProductPrices[ti] : 0).ToList()));
            }

            // 18. Выручка
            rows.Add(CreateRow("18", "Выручка", generalData.CostUnit,
                sorted.Select(s => s.R.TotalRevenue).ToList()));
            // Revenue per product type, taken from RevenueByProduct as stored, with 0 for any type
            // the result lacks.
            for (int t = 0; t < generalData.ProductTypes.Count; t++)
            {
                int ti = t;
                rows.Add(CreateRow("", $"- {generalData.ProductTypes[t].Name}", generalData.CostUnit,
                    sorted.Select(s => ti < s.R.RevenueByProduct.Count ? s.R.RevenueByProduct[ti] : 0).ToList()));
            }

            // 19. Капитальные затраты
            rows.Add(CreateRow("19", "Капитальные затраты", generalData.CostUnit,
                sorted.Select(s => s.R.TotalCapitalCosts).ToList()));

            // 20. Инвестиционные затраты
            rows.Add(CreateRow("20", "Инвестиционные затраты", generalData.CostUnit,
                sorted.Select(s => s.R.TotalInvestmentCosts).ToList()));

            // 21. Оборотный капитал
            rows.Add(CreateRow("21", "Оборотный капитал за горизонт расчёта", generalData.CostUnit,
                sorted.Select(s => s.R.TotalWorkingCapital).ToList()));

            // 22. Удельные капитальные затраты
            rows.Add(CreateRow("22", "Удельные капитальные затраты на 1 ед. годовой добычи",
                $"{generalData.CostUnscaledUnit}/{generalData.ProductUnscaledUnit}",
                sorted.Select(s => s.R.UnitCapitalCosts / prodScale).ToList()));

            // 23. Прямые затраты
            rows.Add(CreateRow("23", "Прямые затраты, в т.ч.:", generalData.CostUnit,
                sorted.Select(s => s.R.TotalDirectCosts).ToList()));
            // Depreciation is divided by costScale; with costScale 1000, a value of 3,000,000 is
            // shown as 3000.
            rows.Add(CreateRow("", "- амортизация", generalData.CostUnit,
                sorted.Select(s => s.R.TotalDepreciation / costScale).ToList()));

            // 24. Эксплуатационные затраты
            rows.Add(CreateRow("24", "Эксплуатационные затраты, в т.ч.:", generalData.CostUnit,
                sorted.Select(s => s.R.TotalIndirectCosts).ToList()));
            // Tax sub-row listed under item 24, taken from the result without scaling.
            rows.Add(CreateRow("", "- НДПИ", generalData.CostUnit,
                sorted.Select(s => s.R.TotalMineralExtractionTax).ToList()));

            // 25. Полные затраты
            rows.Add(CreateRow("25", "Полные затраты", generalData.CostUnit,
                sorted.Select(s => s.R.TotalFullCosts).ToList()));

            // 26. Полная себестоимость
            rows.Add(CreateRow("26", "Полная себестоимость товарной продукции",
                $"{generalData.CostUnscaledUnit}/{generalData.ProductUnscaledUnit}",
                sorted.Select(s => s.R.UnitFullCost).ToList()));

            // 27. Балансовая прибыль
            rows.Add(CreateRow("27", "Балансовая прибыль", generalData.CostUnit,
                sorted.Select(s => s.R.GrossProfit).ToList()));

            // 28. Налог на прибыль
            rows.Add(CreateRow("28", "Налог на прибыль", generalData.CostUnit,
                sorted.Select(s => s.R.IncomeTax).ToList()));

            // 29. Чистая прибыль
            rows.Add(CreateRow("29", "Чистая прибыль", generalData.CostUnit,
                sorted.Select(s => s.R.NetProfit).ToList()));

            // 30. Ставка дисконтирования
            rows.Add(CreateRow("30", "Ставка дисконтирования", "%",
                sorted.Select(s => generalData.DiscountRate).ToList()));

            // 31. ЧДД (NPV)
            rows.Add(CreateRow("31", "Чистый дисконтированный доход", generalData.CostUnit,
                sorted.Select(s => s.R.EfficiencyIndicators.Npv).ToList()));

            // 32. ИД (PI)
            rows.Add(CreateRow("32", "Индекс доходности", "доли ед.",
                sorted.Select(s => s.R.EfficiencyIndicators.ProfitabilityIndex).ToList()));

            // 33. Срок окупаемости
            rows.Add(CreateRow("33", "Срок окупаемости капитальных вложений", "лет",
                sorted.Select(s => s.R.EfficiencyIndicators.DiscountedPaybackPeriod).ToList()));

            // 34. ВНД (IRR)
            rows.Add(CreateRow("34", "Внутренняя норма доходности", "%",
                sorted.Select(s => s.R.EfficiencyIndicators.Irr).ToList()));

            // 35. Бюджетная эффективность
            rows.Add(CreateRow("35", "Бюджетная эффективность", generalData.CostUnit,
                sorted.Select(s => s.R.TotalBudgetEfficiency).ToList()));

            // With two product types, for example, this list holds 41 + 8 = 49 rows, each with one
            // value per sorted project.
            return rows;
        }

        /// <summary>
        /// Builds a numeric row. Values holds one decimal per column in sorted project order, while
        /// the two header rows and item 17 set TextValues instead.
        /// </summary>
        private static TeepRow CreateRow(string number, string indicator, string unit, List<decimal> values)
        {
            return new TeepRow
            {
                Number = number,
                Indicator = indicator,
                Unit = unit,
                Values = values
            };
        }

        /// <summary>
        /// Maps an evaluation verdict to its display text. Any value outside the four named cases
        /// yields the undefined text, so an unexpected enum value shows as undefined rather than
        /// causing a failure.
        /// </summary>
        private static string GetEvaluationText(Enums.EvaluationResult eval)
        {
            return eval switch
            {
                Enums.EvaluationResult.Effective => "эффективен",
                Enums.EvaluationResult.LessEffective => "менее эффективен",
                Enums.EvaluationResult.BreakEven => "на границе рентабельности",
                Enums.EvaluationResult.Ineffective => "неэффективен",
                _ => "не определено"
            };
        }
    }
}
