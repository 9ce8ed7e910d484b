/*
 * Computes transport tax for one project. It picks the tax by TypeId "TRANSPORT" or by a name
 * containing "Транспортный". A fixed tax yields a single row scaled by CostScale. Otherwise, the
 * project's linear asset names are resolved against AllAssets and kept when their TaxObjectType
 * appears in the tax's intervals and their TaxBaseValue is positive. Each kept asset is then
 * priced by its matching interval. The result is null when no tax or eligible asset exists, and an
 * asset with no fitting interval throws.
 */
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

public class TransportTaxCalculator
{
    public TransportTaxResult? Calculate(InvestmentProject project, GeneralData generalData)
    {
        // The first matching tax wins, and the name test ignores case.
        var tax = generalData.Taxes.FirstOrDefault(t => t.TypeId == "TRANSPORT" || t.Name.Contains("Транспортный", StringComparison.OrdinalIgnoreCase));
        if (tax == null) return null;

        // Фиксированная ставка транспортного налога
        if (tax.IsFixedValue)
        {
            // Dividing by CostScale converts to the report's cost units, so a CostScale of zero
            // throws DivideByZeroException.
            decimal fixedTaxValue = tax.Value / generalData.CostScale;
            return new TransportTaxResult
            {
                Rows = new List<TransportTaxRow>
                {
                    new() { Number = "1", AssetName = "Фиксированный транспортный налог", TaxAmount = fixedTaxValue }
                    , new() { Number = "", IsSectionHeader = true, AssetName = "ИТОГО", TaxAmount = fixedTaxValue }
                },
                TotalTax = fixedTaxValue
            };
        }

        // Only LinearAssets, which holds asset names, is considered for the interval-based tax.
        if (project.LinearAssets == null || project.LinearAssets.Count == 0)
            return null;

        // Динамически определяем TaxObjectType активов, ссылаясь на Интервалы налога
        var taxObjectTypes = tax.Intervals?.Select(i => i.TaxObjectType).Distinct().ToList() ?? new List<string>();

        // Находим все транспортные активы (авто, спецтехника, вахтовки), ссылаясь на TaxBaseValue
        var transportAssets = project.LinearAssets
            .Select(name => generalData.AllAssets.FirstOrDefault(a => a.Name == name))
            .Where(a => a != null && taxObjectTypes.Contains(a.TaxObjectType) && a.TaxBaseValue > 0)
            .ToList();

        if (transportAssets.Count == 0 || tax.Intervals == null)
            return null;

        var rows = new List<TransportTaxRow>();
        decimal totalTax = 0m;

        foreach (var asset in transportAssets)
        {
            if (asset == null) return null;
            decimal enginePower = asset.TaxBaseValue;

            var interval = FindInterval(tax, asset.TaxObjectType, enginePower);
            if (interval == null)
                throw new InvalidOperationException(
                    $"Для актива «{asset.Name}» с мощностью {enginePower} л.с. не найден подходящий интервал ставки транспортного налога. Проверьте настройки интервалов.");

            // Расчет: Мощность * Ставка * Количество
            decimal taxAmount = enginePower * interval.Rate * asset.Quantity / generalData.CostScale;
            totalTax += taxAmount;

            rows.Add(new TransportTaxRow
            {
                Number = $"{rows.Count + 1}",
                AssetName = asset.Name ?? string.Empty,
                EnginePower = enginePower,
                TaxRate = interval.Rate,
                Quantity = asset.Quantity,
                TaxAmount = taxAmount
            });
        }

        // The closing total row has an empty number so it stands apart from the numbered asset
        // rows.
        rows.Add(new TransportTaxRow { Number = "", AssetName = "ИТОГО", TaxAmount = totalTax });

        return new TransportTaxResult { Rows = rows, TotalTax = totalTax };
    }

    private static TaxInterval? FindInterval(Tax tax, string taxObjectType, decimal enginePower)
    {
        if (tax.Intervals == null) return null;
      
        // Intervals are half-open [MinValue, MaxValue), so a power equal to MaxValue falls into
        // the next interval. With overlaps, list order decides which interval is used.
        return tax.Intervals.FirstOrDefault(i =>
            i.TaxObjectType == taxObjectType &&
            enginePower >= i.MinValue && enginePower < i.MaxValue);
    }
}
