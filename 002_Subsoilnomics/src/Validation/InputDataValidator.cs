/*
 * Checks a GeneralData input against field ranges, allowed scale factors, product and tax naming,
 * tax budget splits, interval layout and project asset consistency. Every failure is collected as
 * a message rather than stopping at the first. Validate runs the checks in a fixed order into one
 * ValidationResult, so messages appear in that order and one field can produce several messages.
 */
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.Validation;

public class InputDataValidator
{
    /// <summary>
    /// Scales must be one of these powers of a thousand; decimal equality ignores trailing zeros,
    /// so 1.000m passes.
    /// </summary>
    private static readonly HashSet<decimal> AllowedScales = new() { 0.000001m, 0.001m, 1m, 1000m, 1000000m };

    public ValidationResult Validate(GeneralData data)
    {
        var result = new ValidationResult();

        ValidateGeneralFields(data, result);
        ValidateScales(data, result);
        ValidateProductOutput(data, result);
        ValidateTaxes(data, result);
        ValidateProjects(data, result);

        return result;
    }

    private static void ValidateGeneralFields(GeneralData data, ValidationResult result)
    {
        if (data.FirstYear <= 0) result.Errors.Add("1.3: Первый год > 0.");
        if (data.OperationPeriod <= 0) result.Errors.Add("1.4: Срок отработки > 0.");
        // The two horizon checks are independent. A horizon of 0 with a period of 5 yields only
        // the "> 0" message, while a horizon of 7 with a period of 5 yields only the "<=" one.
        if (data.CalculationHorizon > data.OperationPeriod) result.Errors.Add("1.5: Горизонт <= Срок отработки.");
        if (data.CalculationHorizon <= 0) result.Errors.Add("1.5: Горизонт > 0.");
        if (data.DiscountRate <= 0) result.Errors.Add("1.6: Ставка дисконта > 0.");
        if (data.DecimalPlaces < 0) result.Errors.Add("1.10: Знаков после запятой >= 0.");
        if (data.MaxCapacityReduction < 0) result.Errors.Add("1.8: Снижение мощности >= 0.");
    }

    private static void ValidateScales(GeneralData data, ValidationResult result)
    {
        if (!AllowedScales.Contains(data.ExtractionScale)) result.Errors.Add("1.11: Масштаб добычи неверен.");
        if (!AllowedScales.Contains(data.ProductScale)) result.Errors.Add("1.12: Масштаб продукции неверен.");
        if (!AllowedScales.Contains(data.CostScale)) result.Errors.Add("1.13: Масштаб стоимостей неверен.");
    }

    private static void ValidateProductOutput(GeneralData data, ValidationResult result)
    {
        foreach (var pt in data.ProductTypes)
        {
            if (string.IsNullOrWhiteSpace(pt.Name))
                result.Errors.Add("Товарная продукция не может иметь пустое наименование.");
        }
    }

    private static void ValidateTaxes(GeneralData data, ValidationResult result)
    {
        foreach (var tax in data.Taxes)
        {
            if (string.IsNullOrWhiteSpace(tax.Name))
                result.Errors.Add($"Налог: пустое наименование.");
            else
            {
                // Insurance taxes are exempt from the 100% split rule, matching their exclusion
                // from the budget split in BudgetEfficiencyCalculator.
                bool isInsurance = tax.TypeId.Equals("OPO_INSURANCE", StringComparison.OrdinalIgnoreCase) ||
                                   tax.Name.Contains("Страхование ОПО", StringComparison.OrdinalIgnoreCase);

                // The sum is compared exactly in decimal: 40+60+0 passes, but 33.33+33.33+33.33
                // fails.
                if (!isInsurance && (tax.FederalBudgetPercent + tax.RegionalBudgetPercent + tax.LocalBudgetPercent) != 100m)
                    result.Errors.Add($"Налог «{tax.Name}»: сумма процентов бюджетов (ФБ+РБ+МБ) должна быть равна 100.");
                if (tax.Value < 0)
                    result.Errors.Add($"Налог «{tax.Name}»: значение не может быть отрицательным (указано {tax.Value}).");
                if (tax.Intervals != null)
                    ValidateTaxIntervals(tax, result);
            }
        }
    }

    private static void ValidateTaxIntervals(Tax tax, ValidationResult result)
    {
        // Intervals are checked per tax object type, so ranges belonging to different types may
        // overlap.
        foreach (var group in tax.Intervals.GroupBy(i => i.TaxObjectType))
        {
            var sorted = group.OrderBy(i => i.MinValue).ToList();
            for (int i = 0; i < sorted.Count; i++)
            {
                var interval = sorted[i];
                if (interval.Rate <= 0) result.Errors.Add($"Налог «{tax.Name}»: ставка <= 0.");
                if (interval.MinValue < 0 || interval.MaxValue < 0) result.Errors.Add($"Налог «{tax.Name}»: мощность < 0.");
                if (interval.MinValue >= interval.MaxValue) result.Errors.Add($"Налог «{tax.Name}»: мин >= макс.");
                // Because the list is sorted by MinValue, checking each neighbour is enough to
                // find overlaps. Touching ranges such as 0–10 and 10–20 pass, since only a
                // MaxValue above the next MinValue is flagged.
                if (i > 0 && sorted[i - 1].MaxValue > interval.MinValue)
                    result.Errors.Add($"Налог «{tax.Name}»: перекрытие интервалов.");
            }
        }
    }

    private static void ValidateProjects(GeneralData data, ValidationResult result)
    {
        if (data.Projects.Count == 0) result.Errors.Add("Должен быть хотя бы один ИП.");

        foreach (var p in data.Projects)
        {
            if (string.IsNullOrWhiteSpace(p.Name)) result.Errors.Add("ИП: пустое имя.");
            if (p.LinearAssets.Count == 0 && p.ProductionAssets.Count == 0 && p.NonProductionAssets.Count == 0)
                result.Errors.Add($"ИП «{p.Name}»: нет активов.");
            if (p.ExtractionCalendar.Length == 0) result.Errors.Add($"ИП «{p.Name}»: нет календаря добычи.");
            // An empty calendar with a nonzero horizon reports both this message and the previous
            // one.
            if (p.ExtractionCalendar.Length != data.CalculationHorizon)
                result.Errors.Add($"ИП «{p.Name}»: календарь != горизонту.");

            ValidateAssetConsistency(p, data, result);
        }
    }

    private static void ValidateAssetConsistency(InvestmentProject project, GeneralData data, ValidationResult result)
    {
        var projectAssetNames = project.LinearAssets.Concat(project.ProductionAssets).Concat(project.NonProductionAssets).ToList();
        // Duplicates are sought across all three lists combined, so the same name in both the
        // linear and production lists is reported.
        var duplicates = projectAssetNames.GroupBy(n => n).Where(g => g.Count() > 1);
        foreach (var dup in duplicates)
        {
            result.Errors.Add($"ИП «{project.Name}»: дубль актива «{dup.Key}».");
        }

        var allAssetsNames = data.AllAssets.Select(a => a.Name).ToHashSet();
        foreach (var name in projectAssetNames)
        {
            if (!allAssetsNames.Contains(name))
            {
                result.Errors.Add($"ИП «{project.Name}»: актив «{name}» не найден в общем списке активов (п. 1.16).");
            }
        }

        // Cross-validate taxable assets of the project against the taxable flags of assets in general list
        foreach (var assetName in project.LinearAssets)
        {
            // Only linear assets are checked for a tax object type paired with a non-positive tax
            // base. Names missing from the general list are skipped here, since they were already
            // reported above.
            var asset = data.AllAssets.FirstOrDefault(a => a.Name == assetName);
            if (asset != null && !string.IsNullOrEmpty(asset.TaxObjectType) && asset.TaxBaseValue <= 0)
                result.Errors.Add($"ИП «{project.Name}», актив «{asset.Name}»: указан тип налога, но база <= 0.");
        }

        // Names absent from the general list are dropped first, so the Rate type check sees only
        // known assets.
        var projectRateAssets = project.ProductionAssets
            .Select(name => data.AllAssets.FirstOrDefault(a => a.Name == name))
            .Where(a => a != null)
            .ToList();

        if (projectRateAssets.Any(a => a?.Type != Subsoilnomics.Enums.AssetType.Rate))
        {
            result.Errors.Add($"ИП «{project.Name}»: в списке активов по ставке (5.3) найден актив не типа 'Rate'.");
        }
    }
}
