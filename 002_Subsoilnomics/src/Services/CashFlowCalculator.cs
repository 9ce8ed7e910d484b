/*
 * Builds the yearly cash-flow report for an investment project from already computed full-cost and
 * investment-cost results. Calculate pulls selected rows out of both results by row number. It
 * then derives operating profit figures, working-capital flows, investment totals and discounted
 * values for each year from 0 to the horizon, and emits them as an ordered list of report rows.
 * Each derived value is rounded to the configured decimal places as it is produced, so later
 * figures are built from rounded ones. Section header rows carry only a name.
 */
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

public class CashFlowCalculator
{
    /// <summary>
    /// Expects per-year arrays of length CalculationHorizon + 1 in both inputs; a row of any other
    /// length is treated as absent and replaced by zeros instead of failing.
    /// </summary>
    public CashFlowResult Calculate(InvestmentProject project, GeneralData data,
        InvestmentCostsResult invCosts, FullCostsResult fullCosts)
    {
        var horizon = data.CalculationHorizon;
        var rows = new List<CashFlowRow>();

        // DiscountRate is given in percent, so 10 becomes 0.1.
        var dr = data.DiscountRate / 100m;
        // Years run from 0 through horizon inclusive, so each array has horizon + 1 slots; a
        // horizon of 5 gives 6.
        var hPlus1 = horizon + 1;
        // A non-positive CostScale falls back to 1 so the working-capital division below cannot
        // divide by zero; here the scale is applied only to working-capital values.
        var scale = data.CostScale > 0 ? data.CostScale : 1m;
        var decimals = data.DecimalPlaces;

        // Извлечение значений
        decimal[] GetFull(FullCostsResult r, string n) =>
            r.Rows.FirstOrDefault(x => x.Number == n)?.YearValues is { Length: var len } && len == hPlus1
                ? r.Rows.First(x => x.Number == n).YearValues
                : new decimal[hPlus1];

        // GetFull above and GetInv both take the first row with the given number; if it is missing
        // or its length differs from horizon + 1, a fresh zero array is returned. A found array is
        // returned by reference, so the report row built from it shares that array with the input
        // result.
        decimal[] GetInv(InvestmentCostsResult r, string n) =>
            r.Rows.FirstOrDefault(x => x.Number == n)?.YearValues is { Length: var len } && len == hPlus1
                ? r.Rows.First(x => x.Number == n).YearValues
                : new decimal[hPlus1];

        // Keys are row numbers in the full-costs result, not the numbers of the report rows built
        // below; for example, full-costs row 21 feeds report row 7.
        var revenueRow = GetFull(fullCosts, "5");
        var costsRow = GetFull(fullCosts, "7");
        var amortizationRow = GetFull(fullCosts, "7.1");
        var totalCostsRow = GetFull(fullCosts, "17");
        var ndpiRow = GetFull(fullCosts, "9");
        var profitRow = GetFull(fullCosts, "21");
        // These keys index rows of the investment-costs result.
        var capexRow = GetInv(invCosts, "9");
        var maintenanceRow = GetInv(invCosts, "2");
        var investRow = GetInv(invCosts, "10");

        // Расчёты по формулам
        var marginalProfit = new decimal[hPlus1];
        var balanceProfit = new decimal[hPlus1];
        var netProfit = new decimal[hPlus1];
        var operatingBalance = new decimal[hPlus1];

        // Each step feeds the next: margin = revenue − direct costs, balance = margin − operating
        // costs, net = balance − row 21 value, operating balance = net + amortization. For
        // example, 100, 40, 20, 8 and 5 give 60, 40, 32 and 37.
        for (int y = 0; y <= horizon; y++)
        {
            marginalProfit[y] = Math.Round(revenueRow[y] - costsRow[y], decimals);
            balanceProfit[y] = Math.Round(marginalProfit[y] - totalCostsRow[y], decimals);
            netProfit[y] = Math.Round(balanceProfit[y] - profitRow[y], decimals);
            operatingBalance[y] = Math.Round(netProfit[y] + amortizationRow[y], decimals);
        }

        // === Строки отчёта ===
        rows.Add(new CashFlowRow { Name = "Операционная деятельность" });

        // Totals sum every yearly value including year 0, then round.
        rows.Add(new CashFlowRow
        {
            Number = "1", Name = "Выручка от реализации продукции",
            Unit = data.CostUnit, YearValues = revenueRow,
            Total = Math.Round(revenueRow.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "2", Name = "Прямые затраты",
            Unit = data.CostUnit, YearValues = costsRow,
            Total = Math.Round(costsRow.Sum(), decimals)
        });
        rows.Add(new CashFlowRow
        {
            Number = "3", Name = "- в том числе амортизация",
            Unit = data.CostUnit, YearValues = amortizationRow,
            Total = Math.Round(amortizationRow.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "4", Name = "Маржинальная прибыль",
            Unit = data.CostUnit, YearValues = marginalProfit,
            Total = Math.Round(marginalProfit.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "5", Name = "Эксплуатационные затраты",
            Unit = data.CostUnit, YearValues = totalCostsRow,
            Total = Math.Round(totalCostsRow.Sum(), decimals)
        });
        // An empty Number marks an auxiliary line; this one is shown for information and takes no
        // part in the formulas above.
        rows.Add(new CashFlowRow
        {
            Number = "", Name = "- в том числе НДПИ",
            Unit = data.CostUnit, YearValues = ndpiRow,
            Total = Math.Round(ndpiRow.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "6", Name = "Балансовая прибыль",
            Unit = data.CostUnit, YearValues = balanceProfit,
            Total = Math.Round(balanceProfit.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "7", Name = "Налог на прибыль",
            Unit = data.CostUnit, YearValues = profitRow,
            Total = Math.Round(profitRow.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "8", Name = "Чистая прибыль",
            Unit = data.CostUnit, YearValues = netProfit,
            Total = Math.Round(netProfit.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "9", Name = "Сальдо потока от операционной деятельности",
            Unit = data.CostUnit, YearValues = operatingBalance,
            Total = Math.Round(operatingBalance.Sum(), decimals)
        });

        // Приведённые доходы
        var discIncomes = operatingBalance.Select((v, y) =>
            Math.Round(MathHelpers.SafeDiscount(v, dr, y), decimals)).ToArray();
        // Discounted incomes pass each operating balance with its year index to
        // MathHelpers.SafeDiscount, then round. EfficiencyCalculator locates this row, the
        // discounted-investment row, the net-flow row and the cumulative NPV row by a substring of
        // Name, so renaming them breaks its lookups.
        rows.Add(new CashFlowRow
        {
            Number = "", Name = "Приведённые доходы",
            Unit = data.CostUnit, YearValues = discIncomes,
            Total = Math.Round(discIncomes.Sum(), decimals)
        });

        // === Инвестиционная деятельность ===
        rows.Add(new CashFlowRow { Name = "Инвестиционная деятельность" });
        rows.Add(new CashFlowRow
        {
            Number = "10", Name = "Капитальные затраты",
            Unit = data.CostUnit, YearValues = capexRow,
            Total = Math.Round(capexRow.Sum(), decimals)
        });
        rows.Add(new CashFlowRow
        {
            Number = "10.1", Name = "Поддерживающий капитал",
            Unit = data.CostUnit, YearValues = maintenanceRow,
            Total = Math.Round(maintenanceRow.Sum(), decimals)
        });
        // This row is only displayed; the investment balance below is built from capex,
        // maintenance capital and working capital, not from it.
        rows.Add(new CashFlowRow
        {
            Number = "", Name = "Инвестиционные затраты",
            Unit = data.CostUnit, YearValues = investRow,
            Total = Math.Round(investRow.Sum(), decimals)
        });

        // Оборотный капитал
        var capitalGrowth = new decimal[hPlus1];
        var capitalReturn = new decimal[hPlus1];

        // Index 0 of the working-capital array holds growth and index 1 holds return, and column y
        // − 1 maps to year y, so year 0 always stays zero. Years past the last column get zero: 3
        // columns with horizon 5 fill years 1–3 and leave 4–5 at zero. Values are divided by the
        // scale, so 1500 with scale 1000 becomes 1.5. With no working capital, both arrays stay
        // zero.
        if (project.WorkingCapital is { } wc)
        {
            var len = wc.GetLength(1);
            for (int y = 1; y <= horizon; y++)
            {
                var growth = y - 1 < len ? wc[0, y - 1] : 0m;
                var returned = y - 1 < len ? wc[1, y - 1] : 0m;
                capitalGrowth[y] = Math.Round(growth / scale, decimals);
                capitalReturn[y] = Math.Round(returned / scale, decimals);
            }
        }

        // Приведённые инвестиционные затраты
        var totalInvestments = new decimal[hPlus1];
        for (int y = 0; y <= horizon; y++)
        {
            // Returned working capital lowers the investment outflow; capex 10, maintenance 2,
            // growth 3 and return 1 give 14.
            totalInvestments[y] = Math.Round(
                capexRow[y] + maintenanceRow[y] + capitalGrowth[y] - capitalReturn[y], decimals);
        }

        var discInvestments = totalInvestments.Select((v, y) =>
            Math.Round(MathHelpers.SafeDiscount(v, dr, y), decimals)).ToArray();

        rows.Add(new CashFlowRow
        {
            Number = "", Name = "Приведённые инвестиционные затраты",
            Unit = data.CostUnit, YearValues = discInvestments,
            Total = Math.Round(discInvestments.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "11", Name = "Прирост оборотного капитала",
            Unit = data.CostUnit, YearValues = capitalGrowth,
            Total = Math.Round(capitalGrowth.Sum(), decimals)
        });

        // The asset-sale line is always reported as zeros.
        rows.Add(new CashFlowRow
        {
            Number = "12", Name = "Реализация имущества при прекращении инвестиционного проекта",
            Unit = data.CostUnit, YearValues = new decimal[hPlus1],
            Total = 0m
        });

        rows.Add(new CashFlowRow
        {
            Number = "13", Name = "Возврат оборотного капитала",
            Unit = data.CostUnit, YearValues = capitalReturn,
            Total = Math.Round(capitalReturn.Sum(), decimals)
        });

        // The investment balance holds outflows as positive numbers, which is why the net flow
        // below subtracts it.
        rows.Add(new CashFlowRow
        {
            Number = "14", Name = "Сальдо потока от инвестиционной деятельности",
            Unit = data.CostUnit, YearValues = totalInvestments,
            Total = Math.Round(totalInvestments.Sum(), decimals)
        });

        // Суммарный денежный поток
        var totalCf = new decimal[hPlus1];
        var accumulated = new decimal[hPlus1];
        var npv = new decimal[hPlus1];
        var accumulatedNpv = new decimal[hPlus1];

        for (int y = 0; y <= horizon; y++)
        {
            // Net flow = operating balance − investment outflow; 37 − 14 gives 23.
            totalCf[y] = Math.Round(operatingBalance[y] - totalInvestments[y], decimals);
            npv[y] = Math.Round(MathHelpers.SafeDiscount(totalCf[y], dr, y), decimals);

            // Running sums start from year 0's own value, and each later year adds to the rounded
            // previous sum; flows −50, 20, 40 accumulate to −50, −30, 10.
            accumulated[y] = y == 0 ? totalCf[y]
                : Math.Round(accumulated[y - 1] + totalCf[y], decimals);
            accumulatedNpv[y] = y == 0 ? npv[y]
                : Math.Round(accumulatedNpv[y - 1] + npv[y], decimals);
        }

        rows.Add(new CashFlowRow
        {
            Number = "15", Name = "Сальдо суммарного денежного потока (чистый денежный поток)",
            Unit = data.CostUnit, YearValues = totalCf,
            Total = Math.Round(totalCf.Sum(), decimals)
        });

        // This total sums the running balances themselves, not the flows, so it differs from row
        // 15's total.
        rows.Add(new CashFlowRow
        {
            Number = "", Name = "Накопленный чистый денежный поток",
            Unit = data.CostUnit, YearValues = accumulated,
            Total = Math.Round(accumulated.Sum(), decimals)
        });

        rows.Add(new CashFlowRow
        {
            Number = "16", Name = "Чистый дисконтированный доход",
            Unit = data.CostUnit, YearValues = npv,
            Total = Math.Round(npv.Sum(), decimals)
        });

        // The last element of this row is the value EfficiencyCalculator reports as NPV.
        rows.Add(new CashFlowRow
        {
            Number = "", Name = "Накопленный ЧДД",
            Unit = data.CostUnit, YearValues = accumulatedNpv,
            Total = Math.Round(accumulatedNpv.Sum(), decimals)
        });

        return new CashFlowResult { Rows = rows };
    }
}
