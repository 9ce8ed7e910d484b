namespace Subsoilnomics.Services;

public static class MathHelpers
{
    /// <summary>
    /// This sits just below the largest decimal value (about 7.9e28), so a double cast to decimal
    /// after this check cannot overflow.
    /// </summary>
    private const double SafeDecimalMax = 7.0e28;

    /// <summary>
    /// Безопасное возведение в степень для дисконтирования. Страхует от 0^0, OverflowException и др.
    /// </summary>
    public static decimal SafePow(decimal rate, int y)
    {
        // A zero exponent returns 1 before any other checks, including when the base is 0.
        if (y == 0) return 1m;
        try
        {
            double baseRes = (double)(1m + rate);
            // A rate of -100% or lower gives a base at or below zero; the result is then 0 instead
            // of a power of a non-positive number.
            if (baseRes <= 0.0)
            {
                return 0m;
            }
            double res = Math.Pow(baseRes, y);
            
            if (double.IsInfinity(res) || double.IsNaN(res))
                return rate >= 0m ? decimal.MaxValue : decimal.MinValue;
                
            // Casting a double above the decimal range throws, so large values are clamped first.
            if (res > SafeDecimalMax) return decimal.MaxValue;
            if (res < -SafeDecimalMax) return decimal.MinValue;
            
            // Защита от потери точности
            if (res < 1e-28 && res > -1e-28) return 0m;
            
            return (decimal)res;
        }
        catch
        {
            return rate >= 0m ? decimal.MaxValue : decimal.MinValue;
        }
    }

    /// <summary>
    /// Дисконтирование с защитой: сначала делит double, потом приводит результат.
    /// Это избегает преждевременного переполнения, когда само дробное значение было бы в порядке.
    /// </summary>
    public static decimal SafeDiscount(decimal value, decimal rate, int y)
    {
        // Year 0 returns the value unchanged without converting to double, so no precision is
        // lost.
        if (y == 0) return value;

        // Нулевое значение после дисконтирования остается нулем.
        if (value == 0m) return 0m;

        try
        {
            double baseRes = (double)(1m + rate);
            // A rate of -100% or lower makes the value discount to 0.
            if (baseRes <= 0.0)
            {
                return 0m;
            }
            double powRes = Math.Pow(baseRes, y);

            if (double.IsInfinity(powRes) || double.IsNaN(powRes))
                return 0m; // Знаменатель бесконечен -> результат 0

            // A factor this large makes the discounted value negligible, and it also keeps the
            // later division and cast within range.
            if (powRes > SafeDecimalMax) 
                return 0m; // Коэфф. так велик, что discounted = 0

            // Защита от деления на супер-маленькое число (например, 1e-28)
            if (powRes < 1e-28 && powRes > -1e-28)
                 return value >= 0m ? decimal.MaxValue : decimal.MinValue;

            // The division is done in double, so a large value divided by a large factor does not
            // overflow before the cast.
            double res = (double)value / powRes;

            if (double.IsInfinity(res) || double.IsNaN(res))
                return value >= 0m ? decimal.MaxValue : decimal.MinValue;

            // The result is clamped before the cast because an out-of-range double would throw on
            // conversion to decimal.
            if (res > SafeDecimalMax) return decimal.MaxValue;
            if (res < -SafeDecimalMax) return decimal.MinValue;

            return (decimal)res;
        }
        catch (OverflowException)
        {
            return value >= 0m ? decimal.MaxValue : decimal.MinValue;
        }
        catch
        {
            // Любые другие ошибки (деление на 0 и т.д.)
            return 0m;
        }
    }
}
