/*
 * Computes the land-tax table for a project, either as one fixed amount or per land plot taken
 * from the project's non-production assets. The tax record comes from the shared tax list. Its
 * Value is either the fixed amount or a percentage applied to each plot's cadastral value times
 * quantity, and all amounts are divided by CostScale. Null means there is no land tax or, in
 * per-plot mode, no qualifying plot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

/// <summary>
/// Расчёт налога на земельный участок.
/// Поддерживает два режима:
/// 1. Фиксированное значение (IsFixedValue == true): value используется как сумма налога.
/// 2. По объектам: кадастровая стоимость участков умножается на ставку taxRate из самого налога.
/// </summary>
public class LandTaxCalculator
{
    public LandTaxResult Calculate(InvestmentProject project, GeneralData generalData)
    {
        // The first tax that matches either the LAND type id or a name containing the land-tax
        // word, in any case, is used.
        var landTax = generalData.Taxes.FirstOrDefault(t => t.TypeId == "LAND" || t.Name.Contains("Земельный", StringComparison.OrdinalIgnoreCase));
        if (landTax == null) return null;

        // Fixed mode returns one amount row and an identical total row; CostScale has no fallback
        // here, so a value of 0 throws DivideByZeroException.
        if (landTax.IsFixedValue)
        {
            // Фиксированное значение: единое значение для всех видов деятельности
            decimal totalTax = landTax.Value / generalData.CostScale;

            return new LandTaxResult
            {
                Rows = new List<LandTaxRow>
                {
                    new LandTaxRow
                    {
                        Number = "1",
                        CadastralNumber = "Фиксированный земельный налог",
                        TaxAmount = totalTax
                    },
                    new LandTaxRow
                    {
                        Number = "",
                        IsSectionHeader = true,
                        CadastralNumber = "ИТОГО",
                        TaxAmount = totalTax
                    }
                },
                TotalTax = totalTax
            };
        }

        if (project.NonProductionAssets == null || project.NonProductionAssets.Count == 0)
            return null;

        // A name missing from AllAssets yields null, which OfType drops together with assets of
        // other types; only land plots with a positive tax base remain.
        var landAssets = project.NonProductionAssets
            .Select(name => generalData.AllAssets.FirstOrDefault(a => a.Name == name))
            .OfType<NonProductionAsset>()
            .Where(a => a != null && a.TaxObjectType == "Земельный участок" && a.TaxBaseValue > 0)
            .ToList();

        if (landAssets.Count == 0) return null;

        decimal taxRate = landTax.Value;

        var rows = new List<LandTaxRow>();
        decimal totalTaxAmount = 0;
        decimal totalCadastralValue = 0;
        foreach (var asset in landAssets)
        {
            if (asset == null) return null;

            decimal cadastralValue = asset.TaxBaseValue;
            decimal quantity = asset.Quantity;
            
            decimal assetCadastralValue = (cadastralValue * quantity) / generalData.CostScale;
            totalCadastralValue += assetCadastralValue;

            // Example: cadastral value 1,000,000, quantity 2, rate 1.5 and CostScale 1000 give a
            // displayed value of 2000 and a tax of 1,000,000 × 2 × 1.5 / 100 / 1000 = 30.
            decimal taxAmount = (cadastralValue * quantity * taxRate) / 100m / generalData.CostScale;
            totalTaxAmount += taxAmount;

            string itemName = asset?.Name ?? string.Empty;
            
            // Remove the "Земельный участок " prefix if present
            if (itemName.StartsWith("Земельный участок ", StringComparison.OrdinalIgnoreCase))
            {
                itemName = itemName.Substring("Земельный участок ".Length).Trim();
            }

            // Number is read before the row is added, so plots are numbered 1, 2, 3 in list order.
            rows.Add(new LandTaxRow
            {
                Number = $"{rows.Count + 1}",
                CadastralNumber = itemName,
                CadastralValue = assetCadastralValue,
                TaxRate = taxRate,
                TaxAmount = taxAmount
            });
        }

        // Итоговая строка
        rows.Add(new LandTaxRow
        {
            Number = "",
            CadastralNumber = "ИТОГО",
            IsSectionHeader = true,
            CadastralValue = totalCadastralValue,
            TaxRate = taxRate,
            TaxAmount = totalTaxAmount
        });

        return new LandTaxResult
        {
            Rows = rows,
            TotalTax = totalTaxAmount
        };
    }
}
