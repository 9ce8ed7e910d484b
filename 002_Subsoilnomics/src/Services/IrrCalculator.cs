using System;
using System.Linq;

namespace Subsoilnomics.Services;

/// <summary>
/// Расчёт внутренней нормы доходности (IRR) методом бисекции.
/// </summary>
public class IrrCalculator
{
    private const double Precision = 0.00001;
    private const int MaxIterations = 1000;

    /// <summary>
    /// Рассчитывает IRR (в процентах) для денежных потоков.
    /// Возвращает null, если корректный корень найти нельзя.
    /// cashFlows[0] — поток 0-го года, cashFlows[1..] — последующие годы.
    /// </summary>
    public decimal? Calculate(decimal[] cashFlows)
    {
        // At least two flows are required, and the flows must change sign; otherwise NPV has no
        // root.
        if (cashFlows == null || cashFlows.Length < 2)
            return null;

        // Условие бисекции: наличие отрицательных и положительных значений
        bool hasPositive = cashFlows.Any(c => c > 0);
        bool hasNegative = cashFlows.Any(c => c < 0);

        if (!hasPositive || !hasNegative)
            return null;

        double[] cf = cashFlows.Select(c => (double)c).ToArray();

        // Rates are fractions. The lower bound stays above -1 so that 1 + rate never reaches zero.
        double minBound = -0.9999;
        double maxBound = 1.0;

        double npvMin = CalculateNpvDouble(cf, minBound);
        double npvMax = CalculateNpvDouble(cf, maxBound);

        // Если на обоих концах положительное NPV, расширяем границу вправо
        if (npvMin > 0 && npvMax > 0)
        {
            // Doubling stops at a rate of 128 (12800 %). If NPV is still positive there, no root
            // is reported.
            while (npvMax > 0 && maxBound < 100.0)
            {
                maxBound *= 2.0;
                npvMax = CalculateNpvDouble(cf, maxBound);
            }
            if (npvMax > 0)
                return null; // NPV не опускается ниже 0
        }
        // Если на обоих концах отрицательное NPV, проверяем NPV при ставке 10.0
        else if (npvMin < 0 && npvMax < 0)
        {
            // Only the upper end is moved to 10.0 here, so minBound keeps -0.9999.
            maxBound = 10.0;
            npvMax = CalculateNpvDouble(cf, maxBound);
            if (npvMin < 0 && npvMax < 0)
                return null; // Затраты выше доходов гарантированно, IRR не существует
        }

        // В диапазоне нельзя найти монотонно корректный корень
        if (npvMin * npvMax > 0)
        {
            return null;
        }

        for (int i = 0; i < MaxIterations; i++)
        {
            double cMid = (minBound + maxBound) / 2.0;
            double npvMid = CalculateNpvDouble(cf, cMid);

            // Найден корень
            if (Math.Abs(npvMid) < Precision || (maxBound - minBound < Precision))
            {
                return (decimal)(cMid * 100.0); // В процентах
            }

            // Бисекция
            if ((npvMin > 0 && npvMid > 0) || (npvMin < 0 && npvMid < 0))
            {
                minBound = cMid;
                npvMin = npvMid;
            }
            else
            {
                maxBound = cMid;
                npvMax = npvMid;
            }
        }

        // If the iteration limit is reached, the midpoint of the last interval is returned, still
        // as a percentage.
        return (decimal)((minBound + maxBound) / 2.0 * 100.0);
    }

    /// <summary>
    /// Рассчитывает NPV для заданного массива и ставки дисконтирования (double precision).
    /// cashFlows[0] делится на 1, начиная с cashFlows[1] делим на (1+rate)^1.
    /// </summary>
    private static double CalculateNpvDouble(double[] cashFlows, double rate)
    {
        double npv = 0;
        double factor = 1.0;
        
        for (int t = 0; t < cashFlows.Length; t++)
        {
            if (t > 0)
            {
                factor *= (1.0 + rate);
                // With very large rates the factor overflows; later flows are skipped because
                // their discounted value is effectively zero.
                if (double.IsInfinity(factor) || factor == 0) break;
            }
            
            npv += cashFlows[t] / factor;
        }
        
        return npv;
    }
}
