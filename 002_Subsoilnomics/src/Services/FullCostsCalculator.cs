/*
 * Builds the rows of a yearly full-cost and profit table for an investment project. The rows run
 * from output and sales revenue, through direct costs with payroll levies and depreciation, then
 * operating taxes and fees, to full cost, balance profit, profit tax, state income and net profit.
 * Calculate combines the project calendars, the general settings (horizon, scales, units,
 * rounding, products, taxes) and the depreciation and residual values of an already computed
 * investment-cost result, appending rows in display order to one list. Every value array spans
 * years 0..horizon, and later rows reuse arrays built for earlier ones, so the order of the steps
 * matters. GetRate and GetFixed look taxes up by exact name and split them into percentage rates
 * and fixed annual sums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Services;

/// <summary>
/// Each Calculate call allocates its own row list and arrays, so results from separate calls share
/// no arrays.
/// </summary>
public class FullCostsCalculator
{
	/// <summary>
	/// Several returned rows hold the very arrays that later steps read (the product calendars feed
	/// revenue, fot feeds the payroll levies), so changing an array before a later step would
	/// change those later rows too.
	/// </summary>
	public FullCostsResult Calculate(InvestmentProject project, GeneralData data, InvestmentCostsResult invCosts)
	{
		ArgumentNullException.ThrowIfNull(project);
		ArgumentNullException.ThrowIfNull(data);
		ArgumentNullException.ThrowIfNull(invCosts);

		// Without depreciation from invCosts, a zero array of horizon+1 entries stands in, so
		// depreciation adds nothing to direct costs and row 7.1 shows zeros.
		var depreciationByYear = invCosts.DepreciationByYear ?? new decimal[data.CalculationHorizon + 1];

		// --- 1. Расчет Таблицы 1.5 (Полные затраты) ---
		var horizon = data.CalculationHorizon;
		var rows = new List<FullCostsRow>(50); // Предварительная емкость для снижения нагрузки на GC

		// This is the raw, unscaled sum of the whole calendar, including any entries past the
		// horizon; it is the denominator for spreading payroll in the direct-cost section.
		decimal totalExtraction = project.ExtractionCalendar?.Sum() ?? 0;
		decimal totalProduct = 0.0m;
		
		// One array per product type, each filled below with horizon+1 scaled and rounded yearly
		// values.
		var productTypeEffectiveCalendar = new decimal[data.ProductTypes.Count][];
		var productYearValues = new decimal[horizon + 1];
		var extractionYearValues = new decimal[horizon + 1];

		// Extraction calendar calculation
		for (int t = 0; t <= horizon; t++)
		{
			// Year t takes calendar entry t-1, so year 0 and years past the calendar stay 0.
			// Example: calendar [1200, 1500], ExtractionScale 1000, 2 decimals gives [0, 1.20,
			// 1.50, 0, ...].
			extractionYearValues[t] = project.ExtractionCalendar != null && t > 0 && (t - 1) < project.ExtractionCalendar.Length
				? Math.Round(project.ExtractionCalendar[t - 1] / data.ExtractionScale, data.DecimalPlaces)
				: 0;
		}

		// Product calendar calculation
		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			productTypeEffectiveCalendar[p] = new decimal[horizon + 1];
			for (int t = 0; t <= horizon; t++)
			{
				// Same one-year shift for product row p; product types beyond the calendar's first
				// dimension get all zeros.
				productTypeEffectiveCalendar[p][t] = project.ProductCalendar != null && t > 0 && p < project.ProductCalendar.GetLength(0) && (t - 1) < project.ProductCalendar.GetLength(1)
					? Math.Round(project.ProductCalendar[p, t - 1] / data.ProductScale, data.DecimalPlaces)
					: 0;

				// The yearly total adds the already rounded per-product values, so row 3 equals
				// the sum of rows 3.x exactly.
				productYearValues[t] += productTypeEffectiveCalendar[p][t];
			}
			// totalProduct stays in scaled units; the per-unit cost formulas multiply it back by
			// ProductScale.
			totalProduct += productTypeEffectiveCalendar[p].Sum();
		}

		// --- Table 1.5-1: Выпуск товарной продукции ---
		rows.Add(new FullCostsRow
		{
			Number = "", Name = "Выпуск товарной продукции", IsSectionHeader = true,
			Unit = string.Empty, YearValues = [], Total = 0
		});

		// Добыча
		rows.Add(new FullCostsRow
		{
			Number = "1", Name = "Добыча", Unit = data.ExtractionUnit, YearValues = extractionYearValues, Total = extractionYearValues.Sum()
		});

		// Выход товарной продукции (расчетная)
		var extractionYields = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Yield is product over extraction in percent, both in scaled units, and 0 when there
			// is no extraction so no division by zero occurs. Example: product 0.90 over
			// extraction 1.20 gives 75.00.
			extractionYields[t] = extractionYearValues[t] > 0
				? Math.Round(productYearValues[t] / extractionYearValues[t] * 100, data.DecimalPlaces) : 0;
		}

		// Total is left 0 because yearly percentages are not summed.
		rows.Add(new FullCostsRow
		{
			Number = "2", Name = "Выход товарной продукции", Unit = "%", YearValues = extractionYields, Total = 0
		});

		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			var pYields = new decimal[horizon + 1];
			for (int t = 0; t <= horizon; t++)
			{
				// Same percentage as row 2, taken for a single product type.
				pYields[t] = extractionYearValues[t] > 0 ? Math.Round(productTypeEffectiveCalendar[p][t] / extractionYearValues[t] * 100, data.DecimalPlaces) : 0;
			}
			rows.Add(new FullCostsRow
			{
				Number = $"2.{p + 1}", Name = data.ProductTypes[p].Name, Unit = "%", YearValues = pYields, Total = 0
			});
		}

		rows.Add(new FullCostsRow
		{
			Number = "3", Name = "Товарная продукция", Unit = data.ProductUnit, YearValues = productYearValues, Total = productYearValues.Sum()
		});

		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			// Rows 3.x reuse the per-product arrays that the revenue calculation reads next.
			rows.Add(new FullCostsRow
			{
				Number = $"3.{p + 1}", Name = data.ProductTypes[p].Name, Unit = data.ProductUnit, YearValues = productTypeEffectiveCalendar[p],
				Total = productTypeEffectiveCalendar[p].Sum()
			});
		}

		// --- Section 4 & 5: Sales & Revenue ---
		rows.Add(new FullCostsRow
		{
			Number = "", Name = "Продажи товарной продукции", IsSectionHeader = true,
			Unit = string.Empty, YearValues = [], Total = 0
		});

		// Цена реализации плановая (без индексации)
		rows.Add(new FullCostsRow
		{
			Number = "4", Name = "Цена реализации", Unit = string.Empty, YearValues = [], Total = 0
		});

		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			var pt = data.ProductTypes[p];
			// The displayed price is the average market price when any exist, else PlanPrice, else
			// 0, repeated unchanged in every year with no indexation.
			var priceDecimal = pt.MarketPrices != null && pt.MarketPrices.Any() ? pt.MarketPrices.Average(x => x.Price) : pt.PlanPrice ?? 0m;
			rows.Add(new FullCostsRow
			{
				Number = $"4.{p + 1}", Name = pt.Name, Unit = data.CostUnscaledUnit + "/" + data.ProductUnscaledUnit,
				YearValues = Enumerable.Repeat(priceDecimal, horizon + 1).ToArray(), Total = 0,
			});
		}

		var revByProduct = new decimal[data.ProductTypes.Count][];
		var totalRevenue = new decimal[horizon + 1];
		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			var pt = data.ProductTypes[p];
			// Revenue uses the same price choice, with the market average rounded to DecimalPlaces
			// before use.
			var priceDecimal = pt.MarketPrices != null && pt.MarketPrices.Any() ? Math.Round(pt.MarketPrices.Average(x => x.Price), data.DecimalPlaces) : pt.PlanPrice ?? 0m;
			revByProduct[p] = new decimal[horizon + 1];
			for (int t = 0; t <= horizon; t++)
			{
				// Scaled output is turned back to natural units, priced, then converted to cost
				// units. Example: 1.5 with ProductScale 1000 is 1500 units, times price 200 is
				// 300000, and with CostScale 1000 that is 300.00.
				revByProduct[p][t] = Math.Round((productTypeEffectiveCalendar[p][t] * data.ProductScale * priceDecimal) / data.CostScale, data.DecimalPlaces);
				// The yearly revenue total adds the rounded per-product revenues.
				totalRevenue[t] += revByProduct[p][t];
			}
		}

		rows.Add(new FullCostsRow
		{
			Number = "5", Name = "Выручка от реализации", Unit = data.CostUnit, YearValues = totalRevenue,
			Total = Math.Round(totalRevenue.Sum(), data.DecimalPlaces)
		});
		for (int p = 0; p < data.ProductTypes.Count; p++)
		{
			rows.Add(new FullCostsRow
			{
				Number = $"5.{p + 1}", Name = data.ProductTypes[p].Name, Unit = data.CostUnit, YearValues = revByProduct[p], Total = revByProduct[p].Sum()
			});
		}

		// --- Section 7: Direct Costs ---
		var fot = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Payroll is spread using the unscaled calendar entry, matching the unscaled
			// totalExtraction.
			decimal currentExtraction = project.ExtractionCalendar != null && t > 0 && (t - 1) < project.ExtractionCalendar.Length
				? project.ExtractionCalendar[t - 1] : 0;
			
			// FixedPayroll is split across years in proportion to each year's share of extraction.
			// Example: payroll 900, calendar [1200, 1500, 600] with total 3300 gives year 1
			// 900*1200/3300 ≈ 327.27 before scaling. A zero total extraction gives zero payroll in
			// every year.
			decimal payrollForYear = totalExtraction > 0 ? (project.FixedPayroll * currentExtraction / totalExtraction) : 0;
			fot[t] = Math.Round(payrollForYear / data.CostScale, data.DecimalPlaces);
		}

		// The levy is a percentage of the yearly payroll; GetRate returns 0 when the tax is absent
		// or set as a fixed sum.
		decimal ndflRate = GetRate(data, "НДФЛ");
		var ndfl = fot.Select(v => v * ndflRate / 100).ToArray();

		decimal insRate = GetRate(data, "Страховые взносы");
		var insurance = fot.Select(v => v * insRate / 100).ToArray();

		decimal insExtraRate = GetRate(data, "Страховые взносы по дополнительному тарифу");
		var insuranceExtra = fot.Select(v => v * insExtraRate / 100).ToArray();

		// --- Section 7: Direct Costs ---
		var totalDepreciation = depreciationByYear.Sum();
		// One project-wide unit cost: DirectCosts plus all depreciation, both in unscaled money,
		// over total output in natural units. Example: 800000 + 200000 over 5 scaled units with
		// ProductScale 1000 gives 1000000/5000 = 200 per unit.
		decimal directCostPerUnit = totalProduct > 0 ? (project.DirectCosts + totalDepreciation) / (totalProduct * data.ProductScale) : 0;

		rows.Add(new FullCostsRow
		{
			Number = "", Name = "Прямые затраты", IsSectionHeader = true, Unit = string.Empty, YearValues = [], Total = 0
		});

		// Row 6 shows the rounded unit cost, while the yearly direct costs below use the unrounded
		// value.
		rows.Add(new FullCostsRow
		{
			Number = "6", Name = "Себестоимость по прямым затратам", Unit = data.CostUnscaledUnit + "/" + data.ProductUnscaledUnit,
			YearValues = Enumerable.Repeat(Math.Round(directCostPerUnit, data.DecimalPlaces), horizon + 1).ToArray(), Total = 0
		});

		var directCosts = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Example continuing: 1.5 scaled output * 1000 * 200 / CostScale 1000 = 300.
			directCosts[t] = Math.Round(directCostPerUnit * productYearValues[t] * data.ProductScale / data.CostScale, data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "7", Name = "Прямые затраты", Unit = data.CostUnit, YearValues = directCosts, Total = directCosts.Sum()
		});

		// Амортизация добавляется в состав прямых затрат (строка 7.1)
		var amort = depreciationByYear.Select(v => Math.Round(v / data.CostScale, data.DecimalPlaces)).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "7.1", Name = "Амортизация", Unit = data.CostUnit, YearValues = amort, Total = Math.Round(amort.Sum(), data.DecimalPlaces)
		});
		rows.Add(new FullCostsRow
		{
			Number = "7.2", Name = "ФОТ", Unit = data.CostUnit, YearValues = fot, Total = Math.Round(fot.Sum(), data.DecimalPlaces)
		});
		rows.Add(new FullCostsRow
		{
			Number = "7.3", Name = "НДФЛ", Unit = data.CostUnit, YearValues = ndfl, Total = Math.Round(ndfl.Sum(), data.DecimalPlaces)
		});
		rows.Add(new FullCostsRow
		{
			Number = "7.4", Name = "Страховые взносы", Unit = data.CostUnit, YearValues = insurance, Total = Math.Round(insurance.Sum(), data.DecimalPlaces)
		});
		rows.Add(new FullCostsRow
		{
			Number = "7.5", Name = "Страховые взносы по доп. тарифу", Unit = data.CostUnit, YearValues = insuranceExtra,
			Total = Math.Round(insuranceExtra.Sum(), data.DecimalPlaces)
		});

		var margProfit = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Both operands are already rounded, so the margin needs no further rounding.
			margProfit[t] = totalRevenue[t] - directCosts[t];
		}

		rows.Add(new FullCostsRow
		{
			Number = "8", Name = "Маржинальная прибыль", Unit = data.CostUnit, YearValues = margProfit, Total = Math.Round(margProfit.Sum(), data.DecimalPlaces)
		});

		// --- Section 9: Operations (Indirect Costs) ---
		// В Таблице 1.5 показывается по одной строке на каждый налог
		var ndpiTax = data.Taxes.FirstOrDefault(t => t.TypeId == "NDPI" || t.Name.Contains("НДПИ", StringComparison.OrdinalIgnoreCase));
		decimal ndpiRate = GetRate(data, "НДПИ");
		// The extraction tax is a percentage of each year's total revenue.
		var ndpi = totalRevenue.Select(v => Math.Round(v * ndpiRate / 100, data.DecimalPlaces)).ToArray();

		rows.Add(new FullCostsRow
		{
			Number = "", Name = "Эксплуатационные (косвенные) затраты", IsSectionHeader = true, Unit = string.Empty, YearValues = [], Total = 0
		});

		rows.Add(new FullCostsRow
		{
			Number = "9", Name = "НДПИ", Unit = data.CostUnit, YearValues = ndpi, Total = Math.Round(ndpi.Sum(), data.DecimalPlaces),
			TaxTypeId = ndpiTax?.TypeId
		});

		var transportTax = data.Taxes.FirstOrDefault(t => t.TypeId == "TRANSPORT" || t.Name.Contains("Транспортный", StringComparison.OrdinalIgnoreCase));
		// The fixed annual sum is converted to cost units and repeated in every year, year 0
		// included.
		var transport = Enumerable.Repeat(Math.Round(GetFixed(data, "Транспортный налог") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "10", Name = "Транспортный налог", Unit = data.CostUnit, YearValues = transport, Total = Math.Round(transport.Sum(), data.DecimalPlaces),
			TaxTypeId = transportTax?.TypeId
		});

		var propertyTax = data.Taxes.FirstOrDefault(t => t.TypeId == "PROPERTY" || t.Name.Contains("имуществ", StringComparison.OrdinalIgnoreCase));
		var property = new decimal[horizon + 1];
		decimal propRate = GetRate(data, "Налог на имущество");
		decimal propFixAnn = GetFixed(data, "Налог на имущество") / data.CostScale;

		// A positive fixed amount takes precedence. Because a matching tax is either fixed or not,
		// GetRate and GetFixed give at most one nonzero value for the same name.
		if (propFixAnn > 0)
		{
			property = Enumerable.Repeat(Math.Round(propFixAnn, data.DecimalPlaces), horizon + 1).ToArray();
		}
		else if (propRate > 0 && invCosts.LinearResidualByYear != null)
		{
			// Year 0 stays 0 in this branch. Each year t uses the mean of the residual values at
			// t-1 and t, and a year whose index reaches past an array gets nothing from that
			// array. Example: linear residuals 1000 and 800 at rate 2.2 give an average of 900 and
			// 19.8 before scaling.
			for (int t = 1; t <= horizon; t++)
			{
				decimal avgAssets = 0;
				if (invCosts.LinearResidualByYear.Length > t && t > 0)
				{
					avgAssets += (invCosts.LinearResidualByYear[t - 1] + invCosts.LinearResidualByYear[t]) / 2;
				}
				if (invCosts.RateResidualByYear != null && invCosts.RateResidualByYear.Length > t && t > 0)
				{
					avgAssets += (invCosts.RateResidualByYear[t - 1] + invCosts.RateResidualByYear[t]) / 2;
				}
				
				// Residual values are in unscaled money, so the result is divided by CostScale
				// after applying the rate.
				property[t] = Math.Round((avgAssets * propRate / 100) / data.CostScale, data.DecimalPlaces);
			}
		}

		rows.Add(new FullCostsRow
		{
			Number = "11", Name = "Налог на имущество", Unit = data.CostUnit, YearValues = property, Total = Math.Round(property.Sum(), data.DecimalPlaces),
			TaxTypeId = propertyTax?.TypeId
		});

		var ecoTax = data.Taxes.FirstOrDefault(t => t.TypeId == "ECOLOGY" || t.Name.Contains("загрязнен", StringComparison.OrdinalIgnoreCase));
		var eco = Enumerable.Repeat(Math.Round(GetFixed(data, "Плата за загрязнение окружающей среды") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "12", Name = "Плата за загрязнение окружающей среды", Unit = data.CostUnit, YearValues = eco, Total = Math.Round(eco.Sum(), data.DecimalPlaces),
			TaxTypeId = ecoTax?.TypeId
		});

		var landTax = data.Taxes.FirstOrDefault(t => t.TypeId == "LAND" || t.Name.Contains("Земельный", StringComparison.OrdinalIgnoreCase));
		var land = Enumerable.Repeat(Math.Round(GetFixed(data, "Земельный налог") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "13", Name = "Земельный налог", Unit = data.CostUnit, YearValues = land, Total = Math.Round(land.Sum(), data.DecimalPlaces),
			TaxTypeId = landTax?.TypeId
		});

		var landRentTax = data.Taxes.FirstOrDefault(t => t.TypeId == "LAND_RENT" || t.Name.Contains("Арендная", StringComparison.OrdinalIgnoreCase));
		var landRent = Enumerable.Repeat(Math.Round(GetFixed(data, "Арендная плата за землю") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "14", Name = "Арендная плата за землю", Unit = data.CostUnit, YearValues = landRent, Total = Math.Round(landRent.Sum(), data.DecimalPlaces),
			TaxTypeId = landRentTax?.TypeId
		});

		var waterTax = data.Taxes.FirstOrDefault(t => t.TypeId == "WATER" || t.Name.Contains("водн", StringComparison.OrdinalIgnoreCase));
		var water = Enumerable.Repeat(Math.Round(GetFixed(data, "Плата за пользование водным источником") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "15", Name = "Плата за пользование водным источником", Unit = data.CostUnit, YearValues = water, Total = Math.Round(water.Sum(), data.DecimalPlaces),
			TaxTypeId = waterTax?.TypeId
		});

		var opoTax = data.Taxes.FirstOrDefault(t => t.TypeId == "OPO_INSURANCE" || t.Name.Contains("ОПО", StringComparison.OrdinalIgnoreCase));
		var opo = Enumerable.Repeat(Math.Round(GetFixed(data, "Страхование ОПО") / data.CostScale, data.DecimalPlaces), horizon + 1).ToArray();
		rows.Add(new FullCostsRow
		{
			Number = "16", Name = "Страхование ОПО", Unit = data.CostUnit, YearValues = opo, Total = Math.Round(opo.Sum(), data.DecimalPlaces),
			TaxTypeId = opoTax?.TypeId
		});

		var operatingCosts = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Operating costs are the sum of rows 9 to 16 for the year.
			operatingCosts[t] = Math.Round(
				ndpi[t] + transport[t] + property[t] + eco[t] + land[t] + landRent[t] + water[t] + opo[t],
				data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "17", Name = "Эксплуатационные затраты", Unit = data.CostUnit, YearValues = operatingCosts, Total = Math.Round(operatingCosts.Sum(), data.DecimalPlaces)
		});

		var fullCosts = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Full cost is direct cost (row 7) plus operating cost (row 17).
			fullCosts[t] = Math.Round(directCosts[t] + operatingCosts[t], data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "", Name = "Прибыль", IsSectionHeader = true, Unit = string.Empty, YearValues = [], Total = 0
		});
		rows.Add(new FullCostsRow
		{
			Number = "18", Name = "Полные затраты", Unit = data.CostUnit, YearValues = fullCosts, Total = Math.Round(fullCosts.Sum(), data.DecimalPlaces)
		});

		// A single unit cost over the whole horizon: full costs back in money over output in
		// natural units. Example: a sum of 450 with CostScale 1000 over 5 scaled units with
		// ProductScale 1000 gives 450000/5000 = 90.
		decimal fullCostPerUnit = totalProduct > 0
			? Math.Round((fullCosts.Sum() * data.CostScale) / (totalProduct * data.ProductScale), data.DecimalPlaces)
			: 0;

		rows.Add(new FullCostsRow
		{
			Number = "19",
			Name = "Полная себестоимость",
			Unit = data.CostUnscaledUnit + "/" + data.ProductUnscaledUnit,
			YearValues = Enumerable.Repeat(fullCostPerUnit, horizon + 1).ToArray(),
			Total = 0
		});

		var balanceProfit = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// Balance profit can be negative in years with little or no revenue.
			balanceProfit[t] = Math.Round(totalRevenue[t] - fullCosts[t], data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "20", Name = "Балансовая прибыль", Unit = data.CostUnit, YearValues = balanceProfit, Total = Math.Round(balanceProfit.Sum(), data.DecimalPlaces)
		});

		var profitTax = data.Taxes.FirstOrDefault(t => t.TypeId == "PROFIT" || t.Name.Contains("прибыль", StringComparison.OrdinalIgnoreCase));
		var profitRate = GetRate(data, "Налог на прибыль");
		// Tax is charged only in years with positive balance profit; loss years give 0, and losses
		// do not reduce tax in other years.
		var incomeTax = balanceProfit.Select(v => Math.Round(v > 0 ? v * profitRate / 100 : 0, data.DecimalPlaces)).ToArray();

		rows.Add(new FullCostsRow
		{
			Number = "21", Name = "Налог на прибыль", Unit = data.CostUnit, YearValues = incomeTax, Total = Math.Round(incomeTax.Sum(), data.DecimalPlaces),
			TaxTypeId = profitTax?.TypeId
		});

		var stateIncome = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// State income adds the payroll levies, rows 9 to 15 and profit tax; row 16 (OPO
			// insurance) is not part of this sum.
			stateIncome[t] = Math.Round(ndfl[t] + insurance[t] + insuranceExtra[t] + ndpi[t] + transport[t] + property[t] +
			                            eco[t] + land[t] + landRent[t] + water[t] + incomeTax[t], data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "22", Name = "Государственный доход", Unit = data.CostUnit, YearValues = stateIncome,
			Total = Math.Round(stateIncome.Sum(), data.DecimalPlaces)
		});

		var netProfit = new decimal[horizon + 1];
		for (int t = 0; t <= horizon; t++)
		{
			// In loss years tax is 0, so net profit equals the negative balance profit.
			netProfit[t] = Math.Round(balanceProfit[t] - incomeTax[t], data.DecimalPlaces);
		}

		rows.Add(new FullCostsRow
		{
			Number = "23", Name = "Чистая прибыль", Unit = data.CostUnit, YearValues = netProfit, Total = Math.Round(netProfit.Sum(), data.DecimalPlaces)
		});

		return new FullCostsResult { Rows = rows };
	}

	/// <summary>
	/// Takes the first tax whose name equals name ignoring case and returns its Value only when it
	/// is a rate; a missing or fixed tax gives 0, so the rows built from it stay zero.
	/// </summary>
	private static decimal GetRate(GeneralData data, string name)
	{
		ArgumentNullException.ThrowIfNull(data);
		ArgumentNullException.ThrowIfNull(name);

		var tax = data.Taxes.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		return tax is { IsFixedValue: false } ? tax.Value : 0;
	}

	/// <summary>
	/// Mirrors GetRate and returns Value only for a fixed-sum tax, so any one name yields either a
	/// rate or a fixed sum, never both. Later taxes with the same name are ignored.
	/// </summary>
	private static decimal GetFixed(GeneralData data, string name)
	{
		ArgumentNullException.ThrowIfNull(data);
		ArgumentNullException.ThrowIfNull(name);

		var tax = data.Taxes.FirstOrDefault(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase));
		return tax is { IsFixedValue: true } ? tax.Value : 0;
	}

	private readonly TransportTaxCalculator _transportTax = new();
	private readonly LandTaxCalculator _landTax = new();
}
