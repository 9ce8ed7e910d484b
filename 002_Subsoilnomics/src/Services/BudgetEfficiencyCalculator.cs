/*
 * Splits each tax's total from the full-cost table into federal, regional and local budget shares
 * using the tax's percentages, and sums each column. Insurance taxes are skipped. Rows are
 * numbered in tax order. Each share is rounded to DecimalPlaces while TotalAmount stays unrounded,
 * so the rounded shares may not add up exactly to the grand total.
 */
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

public class BudgetEfficiencyCalculator
{
    public BudgetEfficiencyResult Calculate(GeneralData generalData, FullCostsResult fullCosts)
    {
        var rows = new List<BudgetEfficiencyRow>();
        int counter = 1;

        foreach (var tax in generalData.Taxes)
        {
            // A tax counts as insurance if its type id matches or its name contains the insurance
            // phrase; either match excludes it.
            if (!tax.TypeId.Equals("OPO_INSURANCE", StringComparison.OrdinalIgnoreCase) && 
                !tax.Name.Contains("Страхование ОПО", StringComparison.OrdinalIgnoreCase))
            {
                decimal taxAmount = GetTaxAmount(fullCosts, tax.TypeId, tax.Name);

                decimal fedPct = tax.FederalBudgetPercent;
                decimal regPct = tax.RegionalBudgetPercent;
                decimal locPct = tax.LocalBudgetPercent;

                rows.Add(new BudgetEfficiencyRow
                {
                    Number = $"{counter++}",
                    TaxName = tax.Name,
                    FederalPercent = fedPct,
                    FederalAmount = Math.Round(taxAmount * fedPct / 100m, generalData.DecimalPlaces),
                    RegionalPercent = regPct,
                    RegionalAmount = Math.Round(taxAmount * regPct / 100m, generalData.DecimalPlaces),
                    LocalPercent = locPct,
                    LocalAmount = Math.Round(taxAmount * locPct / 100m, generalData.DecimalPlaces),
                    TotalAmount = taxAmount
                });
            }
        }

        return new BudgetEfficiencyResult
        {
            Rows = rows,
            TotalFederal = rows.Sum(r => r.FederalAmount),
            TotalRegional = rows.Sum(r => r.RegionalAmount),
            TotalLocal = rows.Sum(r => r.LocalAmount),
            GrandTotal = rows.Sum(r => r.TotalAmount)
        };
    }

    private static decimal GetTaxAmount(FullCostsResult fullCosts, string typeId, string taxName)
    {
        // The type id is tried first; cost rows without an id never match at this step.
        var tax = fullCosts.Rows.FirstOrDefault(r => !string.IsNullOrEmpty(r.TaxTypeId) && r.TaxTypeId.Equals(typeId, StringComparison.OrdinalIgnoreCase));
        if (tax != null) return tax.Total;

        // The fallback takes the first row whose name equals or contains the tax name, so a short
        // tax name can match a longer row name; with no match the tax contributes 0.
        var fallback = fullCosts.Rows.FirstOrDefault(r => r.Name.Equals(taxName, StringComparison.OrdinalIgnoreCase) || r.Name.Contains(taxName, StringComparison.OrdinalIgnoreCase));
        if (fallback != null) return fallback.Total;

        return 0m;
    }
}
