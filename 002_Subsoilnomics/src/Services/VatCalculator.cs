/*
 * Returns revenue times the rate (20% unless given) when IsVatEnabled is set, and otherwise zero;
 * VAT starts disabled.
 */
namespace Subsoilnomics.Services;

public class VatCalculator
{
    public bool IsVatEnabled { get; set; } = false;

    public decimal CalculateVat(decimal revenue, decimal rate = 0.20m)
    {
        if (!IsVatEnabled)
            return 0m;

        return revenue * rate;
    }
}
