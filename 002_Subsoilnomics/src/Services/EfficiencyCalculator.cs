/*
 * Derives summary efficiency indicators from a finished cash-flow report. Calculate finds report
 * rows by a substring of their Name and takes NPV as the last cumulative discounted value. From
 * the same rows it computes the profitability index and discounted payback, and it hands the
 * yearly net flows to the IrrCalculator held in a field. Missing rows become empty arrays or zero
 * totals instead of throwing.
 */
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

public class EfficiencyCalculator
{
    private readonly IrrCalculator _irrCalculator = new();

    public EfficiencyIndicatorsResult Calculate(CashFlowResult cashFlow, GeneralData generalData)
    {
        var totalCf = cashFlow.Rows.FirstOrDefault(r =>
            r.Name.Contains("Сальдо суммарного денежного потока"))?.YearValues ?? [];

        var accumulatedNpv = cashFlow.Rows.FirstOrDefault(r =>
            r.Name.Contains("Накопленный ЧДД"))?.YearValues ?? [];

        var discIncomes = cashFlow.Rows.FirstOrDefault(r =>
            r.Name.Contains("Приведённые доходы"));
        var discInvestments = cashFlow.Rows.FirstOrDefault(r =>
            r.Name.Contains("Приведённые инвестиционные затраты"));

        var discountedRevenue = discIncomes?.Total ?? 0m;
        var discountedInvestments = discInvestments?.Total ?? 0m;

        var npv = accumulatedNpv.Length > 0 ? accumulatedNpv[^1] : 0m;
        // PI is discounted incomes over discounted investments, or zero when the investments total
        // is zero.
        var pi = discountedInvestments != 0
            ? discountedRevenue / discountedInvestments : 0m;

        var paybackPeriod = CalculatePaybackPeriod(accumulatedNpv);
        var irr = _irrCalculator.Calculate(totalCf);

        return new EfficiencyIndicatorsResult
        {
            Npv = npv,
            ProfitabilityIndex = pi,
            DiscountedPaybackPeriod = paybackPeriod,
            Irr = irr.GetValueOrDefault(),
            DiscountedRevenue = discountedRevenue,
            DiscountedInvestments = discountedInvestments,
        };
    }

    /// <summary>
    /// Interpolates linearly inside the first year where cumulative NPV turns from negative to
    /// non-negative; −40 then 20 at years 1 and 2 give 1 + 40/60 ≈ 1.67. Returns −1 when no such
    /// crossing exists, which includes empty input.
    /// </summary>
    private static decimal CalculatePaybackPeriod(decimal[] accumulatedNpv)
    {
        for (int y = 1; y < accumulatedNpv.Length; y++)
        {
            if (accumulatedNpv[y] >= 0 && accumulatedNpv[y - 1] < 0)
            {
                var prev = Math.Abs(accumulatedNpv[y - 1]);
                var curr = accumulatedNpv[y];
                return (y - 1) + prev / (prev + curr);
            }
        }

        return -1m;
    }
}
