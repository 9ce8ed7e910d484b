/*
 * Finds a root of f by bisection between low and high. It returns null when the two endpoint
 * values share a sign. Otherwise it returns a midpoint once |f(mid)| or the interval width drops
 * below 0.001, or after 1000 halvings.
 */
namespace Subsoilnomics.Services;

public class BinarySearchSolver
{
    private const decimal Precision = 0.001m;
    private const int MaxIterations = 1000;

    public decimal? Solve(Func<decimal, decimal> f, decimal low, decimal high)
    {
        decimal fLow = f(low);
        decimal fHigh = f(high);
        
        // A zero at either end counts as a sign change, so bisection still runs instead of
        // returning null.
        if (SameSign(fLow, fHigh)) return null;
        
        int iter = 0;
        while (iter < MaxIterations)
        {
            decimal mid = (low + high) / 2;
            decimal fMid = f(mid);
            if (Math.Abs(fMid) < Precision || (high - low) < Precision) return mid;
            
            if (SameSign(fLow, fMid)) 
            { 
                low = mid; 
                fLow = fMid; 
            }
            else 
            { 
                high = mid; 
                fHigh = fMid; 
            }
            iter++;
        }
        return (low + high) / 2;
    }

    private static bool SameSign(decimal a, decimal b)
    {
        if (a == 0 || b == 0) return false;
        return (a > 0 && b > 0) || (a < 0 && b < 0);
    }
}
