/*
 * Builds the rows of the capital-costs sheet for one investment project over a horizon of years,
 * and returns three unscaled year series alongside them. Asset names from the project are resolved
 * in the shared asset list. Straight-line assets are simulated year by year with automatic
 * renewals, while rate assets are written off in proportion to the extraction calendar. Every year
 * array has horizon + 1 slots: slot 0 holds the opening state and slot y holds year y. Sections 7,
 * 9 and 10 are built from sums computed for earlier sections, and displayed cost values are
 * divided by the cost scale and rounded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

/// <summary>
/// Рассчитывает строки листа "Капитальные_затраты" для 10 блоков.
/// </summary>
public class InvestmentCostsCalculator
{
    /// <summary>
    /// Both name lookups use First, so a project asset name missing from AllAssets throws
    /// InvalidOperationException, and an asset of the other depreciation kind fails the cast with
    /// InvalidCastException.
    /// </summary>
    public InvestmentCostsResult Calculate(InvestmentProject project, GeneralData generalData)
    {
        int horizon = generalData.CalculationHorizon;
        var rows = new List<InvestmentCostsRow>();

        // Масштаб стоимости: выводимое значение = сумма / CostScale
        decimal costScale = generalData.CostScale > 0 ? generalData.CostScale : 1m;
        // Non-positive scales fall back to 1, so the divisions below never divide by zero;
        // extraction volumes use their own scale, separate from costs.
        decimal extractionScale = generalData.ExtractionScale > 0 ? generalData.ExtractionScale : 1m;
        // Passed to every Math.Round call, which throws ArgumentOutOfRangeException for values
        // outside 0..28.
        int decimals = generalData.DecimalPlaces;

        // Найти активы в общей базе по именам из проекта
        var linearAssets = project.LinearAssets
            .Select(name => (LinearDepreciationAsset)generalData.AllAssets.First(a => a.Name == name))
            .ToList();

        var rateAssets = project.ProductionAssets
            .Select(name => (RateDepreciationAsset)generalData.AllAssets.First(a => a.Name == name))
            .ToList();

        // Covers the whole calendar, including any years past the horizon, and is the denominator
        // of each rate asset's per-unit depreciation; it is 0 for a null or empty calendar.
        decimal totalExtraction = project.ExtractionCalendar?.Sum() ?? 0;
        // Combined opening cost of the rate assets, reused as part of the year-1 outlay in section
        // 9 and as the balance of the section 6 total.
        decimal totalInitialCostRate = rateAssets.Sum(a => a.InitialCost * a.Quantity);

        // ===== Расчёт линейно амортизирующих активов =====
        var linearResidual = new decimal[linearAssets.Count][];
        var linearDepreciation = new decimal[linearAssets.Count][];
        // Replacement amount per asset and year, nonzero only in years where the asset was
        // renewed.
        var renewals = new decimal[linearAssets.Count][];

        for (int a = 0; a < linearAssets.Count; a++)
        {
            linearResidual[a] = new decimal[horizon + 1];
            linearDepreciation[a] = new decimal[horizon + 1];
            renewals[a] = new decimal[horizon + 1];

            var la = linearAssets[a];
            // The opening residual comes from ResidualCost rather than InitialCost, so an asset
            // can start partly worn down; slot 0 of depreciation and renewals stays 0.
            linearResidual[a][0] = la.ResidualCost * la.Quantity;
        }

        for (int y = 1; y <= horizon; y++)
        {
            for (int a = 0; a < linearAssets.Count; a++)
            {
                var la = linearAssets[a];
                decimal originalCost = la.InitialCost * la.Quantity;
                // Take(y) covers slots 0..y-1, so the base is the latest renewal before this year,
                // and a renewal made in year y first changes depreciation in year y+1. Example:
                // InitialCost 100, Quantity 2, UsefulLife 4 and ResidualCost 50 give an opening
                // residual of 100 and depreciation of 50. Year 1 ends at 50, is renewed for 200
                // and closes at 250, and from year 2 the base is that 200.
                decimal lastInvested = renewals[a].Take(y).LastOrDefault(v => v > 0);
                decimal baseAmortCost = lastInvested > 0 ? lastInvested : originalCost;
                // A UsefulLife of 0 or less gives zero depreciation, which leaves the residual
                // unchanged.
                linearDepreciation[a][y] = la.UsefulLife > 0 ? baseAmortCost / la.UsefulLife : 0;

                linearResidual[a][y] = linearResidual[a][y - 1] - linearDepreciation[a][y];

                // Renewal happens when what remains cannot cover another full year of
                // depreciation; with zero depreciation this only triggers while the residual is 0
                // or below.
                if (linearResidual[a][y] <= linearDepreciation[a][y])
                {
                    bool invested = false;
                    // Rows of the investment program are indexed by asset and columns by year - 1.
                    if (project.InvestmentProgram != null && a < project.InvestmentProgram.GetLength(0) && y - 1 < project.InvestmentProgram.GetLength(1))
                    {
                        // A non-empty name must resolve to a linear asset, whose cost becomes the
                        // renewal amount instead of the original cost; a null or empty cell, a
                        // missing program or a cell outside its bounds falls through to renewal at
                        // the original cost.
                        string assetName = project.InvestmentProgram[a, y - 1];
                        if (!string.IsNullOrEmpty(assetName))
                        {
                            var invAsset = generalData.AllAssets.FirstOrDefault(x => x.Name == assetName) as LinearDepreciationAsset;
                            if (invAsset != null)
                            {
                                renewals[a][y] = invAsset.InitialCost * invAsset.Quantity;
                                invested = true;
                            }
                            else
                            {
                                throw new InvalidOperationException($"Ошибка инв. программы: актив '{assetName}' не найден или не линейный.");
                            }
                        }
                    }

                    if (!invested)
                        renewals[a][y] = originalCost;
                }

                // The renewal is added after depreciation, so the year's closing residual already
                // includes the new asset.
                linearResidual[a][y] += renewals[a][y];

                // Shortfalls smaller than 0.01 in magnitude are treated as rounding and zeroed.
                // Larger negatives throw only when an investment program exists; otherwise the
                // negative residual is kept and shown.
                if (linearResidual[a][y] < 0)
                {
                    if (Math.Abs(linearResidual[a][y]) < 0.01m)
                    {
                        linearResidual[a][y] = 0;
                    }
                    else if (project.InvestmentProgram != null)
                    {
                        throw new InvalidOperationException($"Отрицательная остаточная стоимость у {la.Name} в году {generalData.FirstYear + y}: {linearResidual[a][y]}. Ошибка в инвестиционной программе.");
                    }
                }
            }
        }

        // ===== 1. Остаточная стоимость линейно амортизирующих =====
        rows.Add(new InvestmentCostsRow
        {
            Number = "1",
            SectionNumber = "1",
            Name = "Остаточная стоимость линейно амортизирующих основных фондов",
            IsSectionHeader = true
        });

        // Each asset row shows the residual for every slot, with slot 0 as the opening balance,
        // and has no row total.
        for (int a = 0; a < linearAssets.Count; a++)
        {
            rows.Add(new InvestmentCostsRow
            {
                Number = $"1.{a + 1}",
                SectionNumber = "1",
                Name = linearAssets[a].Name,
                UsefulLifeOrVolume = null,
                BalanceValue = null,
                YearValues = linearResidual[a].Select(v => Math.Round(v / costScale, decimals)).ToArray(),
                Total = null
            });
        }

        // Unscaled total residual by slot; slot 0 feeds section 9, and the whole array is returned
        // as LinearResidualByYear.
        var s1Total = new decimal[horizon + 1];
        for (int y = 0; y <= horizon; y++)
        {
            for (int a = 0; a < linearAssets.Count; a++)
                s1Total[y] += linearResidual[a][y];
        }

        rows.Add(new InvestmentCostsRow
        {
            Number = "",
            SectionNumber = "1",
            Name = "ИТОГО",
            BalanceValue = null,
            YearValues = s1Total.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = null
        });

        // ===== 2. Поддерживающий капитал =====
        rows.Add(new InvestmentCostsRow
        {
            Number = "2",
            SectionNumber = "2",
            Name = "Поддерживающий капитал",
            IsSectionHeader = true
        });

        // Supporting capital is the sum of renewals, so slot 0 is always 0.
        var s2Total = new decimal[horizon + 1];
        for (int a = 0; a < linearAssets.Count; a++)
        {
            for (int y = 0; y <= horizon; y++)
                s2Total[y] += renewals[a][y];
        }

        for (int a = 0; a < linearAssets.Count; a++)
        {
            // BalanceValue shows the original cost, while the year values are renewals, which may
            // be priced from a different asset named in the investment program.
            rows.Add(new InvestmentCostsRow
            {
                Number = $"2.{a + 1}",
                SectionNumber = "2",
                Name = linearAssets[a].Name,
                BalanceValue = Math.Round((linearAssets[a].InitialCost * linearAssets[a].Quantity) / costScale, decimals),
                YearValues = renewals[a].Select(v => Math.Round(v / costScale, decimals)).ToArray(),
                Total = Math.Round(renewals[a].Sum() / costScale, decimals)
            });
        }

        decimal linearTotalInitialCost = linearAssets.Sum(a => a.InitialCost * a.Quantity);
        rows.Add(new InvestmentCostsRow
        {
            Number = "",
            SectionNumber = "2",
            Name = "ИТОГО",
            BalanceValue = Math.Round(linearTotalInitialCost / costScale, decimals),
            YearValues = s2Total.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s2Total.Sum() / costScale, decimals)
        });

        // ===== 3. Линейная амортизация =====
        rows.Add(new InvestmentCostsRow
        {
            Number = "3",
            SectionNumber = "3",
            Name = "Линейная амортизация",
            IsSectionHeader = true
        });

        var s3Total = new decimal[horizon + 1];
        for (int a = 0; a < linearAssets.Count; a++)
        {
            for (int y = 0; y <= horizon; y++)
                s3Total[y] += linearDepreciation[a][y];

            // Slot 0 of the depreciation row shows one year of straight-line depreciation on the
            // original cost, whereas linearDepreciation[a][0] stays 0. Row totals therefore sum only
            // years 1..horizon.
            decimal deprYear0 = linearAssets[a].UsefulLife > 0 ? (linearAssets[a].InitialCost * linearAssets[a].Quantity) / linearAssets[a].UsefulLife : 0;

            rows.Add(new InvestmentCostsRow
            {
                Number = $"3.{a + 1}",
                SectionNumber = "3",
                Name = linearAssets[a].Name,
                UsefulLifeOrVolume = linearAssets[a].UsefulLife.ToString(),
                YearValues = linearDepreciation[a].Select((v, idx) => Math.Round((idx == 0 ? deprYear0 : v) / costScale, decimals)).ToArray(),
                Total = Math.Round(linearDepreciation[a].Sum() / costScale, decimals)
            });
        }

        // Slot 0 of the total is the year-0 figure summed over all assets, while s3Total[0] itself
        // stays 0, so this displayed value does not reach section 7.
        rows.Add(new InvestmentCostsRow
        {
            Number = "",
            SectionNumber = "3",
            Name = "ИТОГО",
            YearValues = s3Total.Select((v, idx) => idx == 0 ? Math.Round(linearAssets.Sum(a => a.UsefulLife > 0 ? (a.InitialCost * a.Quantity) / a.UsefulLife : 0) / costScale, decimals) : Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s3Total.Sum() / costScale, decimals)
        });

        // ===== 4. Объем добычи =====
        var s4Values = new decimal[horizon + 1];
        // Slot y shows calendar entry y-1, and slot 0 and years past the calendar's end are 0.
        // Values are scaled and rounded here, and the Total sums these rounded figures. Example:
        // entries 1234.5 and 100 with ExtractionScale 1000 and 2 decimals give 1.23 and 0.10, with
        // a total of 1.33.
        for (int y = 0; y <= horizon; y++)
        {
            decimal val = (project.ExtractionCalendar != null && y > 0 && y - 1 < project.ExtractionCalendar.Length)
                ? project.ExtractionCalendar[y - 1]
                : 0;
            s4Values[y] = Math.Round(val / extractionScale, decimals);
        }

        rows.Add(new InvestmentCostsRow
        {
            Number = "4",
            SectionNumber = "4",
            IsSectionHeader = true,
            Name = "Добыча, " + generalData.ExtractionUnit,
            UsefulLifeOrVolume = "",
            YearValues = s4Values,
            Total = Math.Round(s4Values.Sum(), decimals)
        });

        // ===== 5. Остаточная стоимость (ставка) =====
        var rateDepreciation = rateAssets.Count > 0 ? new decimal[rateAssets.Count][] : Array.Empty<decimal[]>();
        // Both stay all zeros when there are no rate assets, so section 7 and RateResidualByYear
        // then get no rate-asset contribution.
        var rateDepreciationTotal = new decimal[horizon + 1];
        var total5 = new decimal[horizon + 1];

        if (rateAssets.Count > 0)
        {
            rows.Add(new InvestmentCostsRow
            {
                Number = "5",
                SectionNumber = "5",
                Name = "Остаточная стоимость основных фондов, амортизирующих по ставке",
                IsSectionHeader = true
            });

            var rateResidual = new decimal[rateAssets.Count][];
            for (int a = 0; a < rateAssets.Count; a++)
            {
                rateResidual[a] = new decimal[horizon + 1];
                rateDepreciation[a] = new decimal[horizon + 1];

                var ra = rateAssets[a];
                rateResidual[a][0] = ra.InitialCost * ra.Quantity;

                // Depreciation per unit extracted spreads the asset's cost over the whole
                // calendar's volume. Example: cost 1000 × 1, total extraction 500 and a year's
                // extraction of 100 give a rate of 2 and a depreciation of 200 that year. The
                // residual reaches 0 only if the full calendar falls within the horizon.
                decimal deprRate = totalExtraction > 0 ? (ra.InitialCost * ra.Quantity / totalExtraction) : 0;
                for (int y = 1; y <= horizon; y++)
                {
                    // Years past the end of the calendar extract nothing, so depreciation stops
                    // and the residual holds.
                    decimal extrYear = project.ExtractionCalendar != null && y - 1 < project.ExtractionCalendar.Length
                        ? project.ExtractionCalendar[y - 1]
                        : 0;
                    rateDepreciation[a][y] = deprRate * extrYear;
                    rateResidual[a][y] = rateResidual[a][y - 1] - rateDepreciation[a][y];
                }

                rows.Add(new InvestmentCostsRow
                {
                    Number = $"5.{a + 1}",
                    SectionNumber = "5",
                    Name = ra.Name,
                    BalanceValue = null,
                    YearValues = rateResidual[a].Select(v => Math.Round(v / costScale, decimals)).ToArray(),
                    Total = null
                });
            }

            for (int a = 0; a < rateAssets.Count; a++)
            {
                for (int y = 0; y <= horizon; y++)
                {
                    total5[y] += rateResidual[a][y];
                }
            }

            rows.Add(new InvestmentCostsRow
            {
                Number = "",
                SectionNumber = "5",
                Name = "ИТОГО",
                BalanceValue = null,
                YearValues = total5.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
                Total = null
            });

            // ===== 6. Амортизация по ставке =====
            rows.Add(new InvestmentCostsRow
            {
                Number = "6",
                SectionNumber = "6",
                Name = "Амортизация по ставке",
                IsSectionHeader = true
            });

            // Year 0 is skipped, which matches the 0 forced into slot 0 of the displayed values.
            for (int a = 0; a < rateAssets.Count; a++)
            {
                for (int y = 1; y <= horizon; y++)
                    rateDepreciationTotal[y] += rateDepreciation[a][y];

                decimal assetTotal6 = rateDepreciation[a].Sum();

                // UsefulLifeOrVolume shows the total extraction formatted with two decimals in the
                // current culture; unlike section 4, it is not divided by the extraction scale.
                rows.Add(new InvestmentCostsRow
                {
                    Number = $"6.{a + 1}",
                    SectionNumber = "6",
                    Name = rateAssets[a].Name,
                    UsefulLifeOrVolume = totalExtraction.ToString("F2"),
                    BalanceValue = Math.Round((rateAssets[a].InitialCost * rateAssets[a].Quantity) / costScale, decimals),
                    YearValues = rateDepreciation[a].Select((v, idx) => idx == 0 ? 0 : Math.Round(v / costScale, decimals)).ToArray(),
                    Total = Math.Round(assetTotal6 / costScale, decimals)
                });
            }

            rows.Add(new InvestmentCostsRow
            {
                Number = "",
                SectionNumber = "6",
                Name = "ИТОГО",
                UsefulLifeOrVolume = totalExtraction.ToString("F2"),
                BalanceValue = Math.Round(totalInitialCostRate / costScale, decimals),
                YearValues = rateDepreciationTotal.Select((v, idx) => idx == 0 ? 0 : Math.Round(v / costScale, decimals)).ToArray(),
                Total = Math.Round(rateDepreciationTotal.Sum() / costScale, decimals)
            });
        }
        else
        {
            // Пустые секции, если активов нет
            rows.Add(new InvestmentCostsRow
            {
                Number = "5",
                SectionNumber = "5",
                Name = "Остаточная стоимость основных фондов, амортизирующих по ставке",
                IsSectionHeader = true
            });
            rows.Add(new InvestmentCostsRow
            {
                Number = "",
                SectionNumber = "5",
                Name = "",
            });
            rows.Add(new InvestmentCostsRow
            {
                Number = "6",
                SectionNumber = "6",
                Name = "Амортизация по ставке",
                IsSectionHeader = true
            });
            rows.Add(new InvestmentCostsRow
            {
                Number = "",
                SectionNumber = "6",
                Name = "",
            });
        }

        // ===== 7. Амортизация (3.ИТОГО + 6.ИТОГО) =====
        var s7Values = new decimal[horizon + 1];
        // Starts at year 1, so slot 0 is 0 and leaves out the year-0 figures displayed in section
        // 3; this unscaled array is returned as DepreciationByYear.
        for (int y = 1; y <= horizon; y++)
            s7Values[y] = s3Total[y] + rateDepreciationTotal[y];

        rows.Add(new InvestmentCostsRow
        {
            Number = "7",
            SectionNumber = "7",
            Name = "Амортизация",
            IsSectionHeader = true,
            YearValues = s7Values.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s7Values.Sum() / costScale, decimals)
        });

        // ===== 8. Прочие капитальные затраты =====
        var s8Values = new decimal[horizon + 1];
        // Other capital costs fall entirely in year 1; with a horizon of 0 the array has only slot
        // 0 and the cost is dropped.
        if (horizon >= 1)
            s8Values[1] = project.OtherCapitalCosts;

        rows.Add(new InvestmentCostsRow
        {
            Number = "8",
            SectionNumber = "8",
            Name = "Прочие капитальные затраты",
            IsSectionHeader = true,
            YearValues = s8Values.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s8Values.Sum() / costScale, decimals)
        });

        // ===== 9. Капитальные затраты (1.ИТОГО + 6.ИТОГО + 8) =====
        var s9Values = new decimal[horizon + 1];
        // All initial capital lands in year 1: the linear assets' opening residual (from
        // ResidualCost), the rate assets' initial cost and the other costs.
        if (horizon >= 1)
            s9Values[1] = s1Total[0] + totalInitialCostRate + project.OtherCapitalCosts;

        rows.Add(new InvestmentCostsRow
        {
            Number = "9",
            SectionNumber = "9",
            Name = "Капитальные затраты",
            IsSectionHeader = true,
            YearValues = s9Values.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s9Values.Sum() / costScale, decimals)
        });

        // ===== 10. Инвестиционные затраты (9 + 2.ИТОГО) =====
        var s10Values = new decimal[horizon + 1];
        // Investment cost per slot is the capital cost of that slot plus that year's renewals.
        for (int y = 0; y <= horizon; y++)
            s10Values[y] = s9Values[y] + s2Total[y];

        rows.Add(new InvestmentCostsRow
        {
            Number = "10",
            SectionNumber = "10",
            Name = "Инвестиционные затраты",
            IsSectionHeader = true,
            YearValues = s10Values.Select(v => Math.Round(v / costScale, decimals)).ToArray(),
            Total = Math.Round(s10Values.Sum() / costScale, decimals)
        });

        // The returned series are raw amounts, neither scaled nor rounded, unlike the row values.
        return new InvestmentCostsResult
        {
            Rows = rows,
            DepreciationByYear = s7Values,
            LinearResidualByYear = s1Total,
            RateResidualByYear = total5
        };
    }
}
