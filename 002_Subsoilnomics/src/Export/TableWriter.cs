/*
 * Writes a project's computed results into ClosedXML worksheets and adds two sheets that hold
 * chart images. Each table method follows the same order. It writes a title into A1 through
 * WriteHeader and column headers from row 2. It fills data rows below the headers, merges row 1
 * across the table width, and then calls ApplyFormat with the first row after the table. Numeric
 * cells go through one of two helper families. WriteCellValue turns zero (or null) into a blank
 * cell. WriteCellValueAlways writes the number, zero included. Both build the display format from
 * DecimalPlaces. The class holds no fields, so all state lives in the worksheet passed to each
 * call.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Subsoilnomics.Models.Output;

namespace Subsoilnomics.Export
{
    public class TableWriter
    {
        /// <summary>
        /// Puts the project and table names into A1 in bold, centred and wrapped. The font size
        /// comes from TableStyle, or 11 when TableStyle or its FontSize is null. A1 is not merged
        /// here: each table method merges row 1 only after its data is written, once its column
        /// count is known.
        /// </summary>
        private void WriteHeader(ClosedXML.Excel.IXLWorksheet ws, string projName, string tableName, Models.Input.GeneralData data)
        {
            ws.Cell(1, 1).Value = "ИП: " + projName + " | Таблица: " + tableName;
            ws.Cell(1, 1).Style.Font.Bold = true;
            ws.Cell(1, 1).Style.Font.FontSize = (double)(data.TableStyle?.FontSize ?? 11);
            ws.Cell(1, 1).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            ws.Cell(1, 1).Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            ws.Cell(1, 1).Style.Alignment.WrapText = true;
        }

        /// <summary>
        /// Writes one header per argument, left to right from column 1 of the given row, in bold,
        /// wrapped and centred. The number of headers fixes the table width, so each caller's
        /// totalCol has to match the count it passes.
        /// </summary>
        private void WriteColumnHeaders(ClosedXML.Excel.IXLWorksheet ws, int row, params string[] headers)
        {
            for (int i = 0; i < headers.Length; i++)
            {
                var cell = ws.Cell(row, i + 1);
                cell.Value = headers[i];
                cell.Style.Font.Bold = true;
                cell.Style.Alignment.WrapText = true;
                cell.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                cell.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            }
        }

        /// <summary>
        /// Zero becomes an empty string, so zero amounts show as blanks. Any other value is written
        /// with the format "0" plus DecimalPlaces zeros after a point: DecimalPlaces 2 gives
        /// "0.00", so 1234.5 displays as 1234.50, and DecimalPlaces 0 or below gives "0". On zero
        /// no format is set, so the cell keeps whatever format it had.
        /// </summary>
        private void WriteCellValue(ClosedXML.Excel.IXLCell cell, decimal value, Models.Input.GeneralData data)
        {
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            if (value == 0)
            {
                cell.Value = string.Empty;
                return;
            }
            cell.Value = value;
            cell.Style.NumberFormat.Format = format;
        }

        /// <summary>
        /// Integer version of the blank-on-zero rule. The decimal-place format still applies, so 5
        /// with DecimalPlaces 2 displays as 5.00.
        /// </summary>
        private void WriteCellValue(ClosedXML.Excel.IXLCell cell, int value, Models.Input.GeneralData data)
        {
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            if (value == 0)
            {
                cell.Value = string.Empty;
                return;
            }
            cell.Value = value;
            cell.Style.NumberFormat.Format = format;
        }

        /// <summary>
        /// Takes a format string the caller built once for the whole table, instead of rebuilding
        /// it from DecimalPlaces for every cell.
        /// </summary>
        private void WriteCellValue(ClosedXML.Excel.IXLCell cell, decimal value, string format)
        {
            if (value == 0)
            {
                cell.Value = string.Empty;
                return;
            }
            cell.Value = value;
            cell.Style.NumberFormat.Format = format;
        }

        /// <summary>
        /// Null is handled like zero, so a missing value and a zero value look the same in the
        /// sheet.
        /// </summary>
        private void WriteCellValue(ClosedXML.Excel.IXLCell cell, decimal? value, string format)
        {
            if (!value.HasValue || value == 0)
            {
                cell.Value = string.Empty;
            }
            else
            {
                cell.Value = value.Value;
                cell.Style.NumberFormat.Format = format;
            }
        }

        /// <summary>
        /// Columns 1–4 hold number, name, useful life or volume, and balance value. Year columns
        /// start at column 5, one for each year index from 0 to CalculationHorizon, and the total
        /// takes the next column. With CalculationHorizon 3, the years fill columns 5–8 and the
        /// total sits in column 9. The header block spans rows 2–4 and data starts at row 5.
        /// </summary>
        public void WriteInvestmentCostsTable(
            ClosedXML.Excel.IXLWorksheet ws,
            InvestmentCostsResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Инвестиционные затраты", data);

            int calcHorizon = data.CalculationHorizon;

            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";

            ws.Cell(2, 1).Value = "№";
            ws.Cell(2, 2).Value = "Наименование";
            ws.Cell(2, 3).Value = "Срок или объём полезного использования, лет | " + data.ExtractionUnit;
            ws.Cell(2, 4).Value = "Балансовая стоимость основных средств, " + data.CostUnit;

            int yearsStartCol = 5;
            // yearsEndCol is inclusive, so there are CalculationHorizon + 1 year columns, counting
            // index 0.
            int yearsEndCol = 5 + calcHorizon;
            int totalCol = yearsEndCol + 1;
            int lastColumn = totalCol;

            ws.Cell(2, yearsStartCol).Value = "Года";
            // With a horizon of 0 the range would be a single cell, so the merge is skipped.
            if (calcHorizon > 0)
            {
                ws.Range(2, yearsStartCol, 2, yearsEndCol).Merge();
            }
            ws.Cell(2, totalCol).Value = "Итого";

            for (int y = 0; y <= calcHorizon; y++)
            {
                ws.Cell(3, yearsStartCol + y).Value = y;
            }

            // Row 4 holds calendar years starting one year before FirstYear. With FirstYear 2025
            // and horizon 3 it reads 2024, 2025, 2026, 2027, under year indexes 0–3 in row 3.
            for (int i = 0; i <= calcHorizon; i++)
            {
                ws.Cell(4, yearsStartCol + i).Value = (data.FirstYear - 1) + i;
            }

            // Bolds and centres rows 2–4 before the data is written. ApplyFormat later sets the
            // font family, size and borders over the whole table.
            var headerRange = ws.Range(2, 1, 4, lastColumn);
            headerRange.Style.Font.Bold = true;
            headerRange.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            headerRange.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            headerRange.Style.Alignment.WrapText = true;

            int lastRow = 5;
            foreach (var row in result.Rows)
            {
                ws.Cell(lastRow, 1).Value = row.Number;
                ws.Cell(lastRow, 2).Value = row.Name;
                ws.Cell(lastRow, 3).Value = row.UsefulLifeOrVolume;
                // Written as stored rather than through a number helper, then right-aligned so it
                // lines up with the numeric columns.
                ws.Cell(lastRow, 3).Style.Alignment.Horizontal =
                    ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
                
                WriteCellValue(ws.Cell(lastRow, 4), row.BalanceValue, format);

                // Rows in sections 2, 7, 8, 9 and 10 show every year value and their total even
                // when zero. All other sections blank out zeros.
                bool isInvestmentMeasure = row.SectionNumber == "2" || 
                    row.SectionNumber == "7" || 
                    row.SectionNumber == "8" || 
                    row.SectionNumber == "9" || 
                    row.SectionNumber == "10";

                // Writes one cell per element of YearValues, starting at column 5, so element y
                // falls under year index y.
                for (int y = 0; y < row.YearValues.Length; y++)
                {
                    var cell = ws.Cell(lastRow, yearsStartCol + y);
                    // The year-index-0 column stays empty for sections 4, 6, 7, 8, 9 and 10
                    // whatever the stored value. For 7–10 this check wins over the always-write
                    // rule.
                    if (y == 0 && (row.SectionNumber == "4" || row.SectionNumber == "6" || 
                                   row.SectionNumber == "7" || row.SectionNumber == "8" || 
                                   row.SectionNumber == "9" || row.SectionNumber == "10"))
                    {
                        cell.Value = string.Empty; 
                    }
                    else
                    {
                        if (isInvestmentMeasure)
                        {
                            WriteCellValueAlways(cell, row.YearValues[y], data);
                        }
                        else
                        {
                            WriteCellValue(cell, row.YearValues[y], format);
                        }
                    }
                }

                // A row with no year values gets no total cell.
                if (row.YearValues.Length > 0)
                {
                    var totalCell = ws.Cell(lastRow, totalCol);
                    if (isInvestmentMeasure)
                    {
                        // A null total is written as 0 for these sections. In other sections the
                        // same total shows blank.
                        WriteCellValueAlways(totalCell, row.Total ?? 0, data);
                    }
                    else
                    {
                        WriteCellValue(totalCell, row.Total, format);
                    }
                }

                // Matched by exact name. The whole row, through the total column, turns bold and
                // the label is right-aligned.
                if (row.Name == "ИТОГО")
                {
                    ws.Range(lastRow, 1, lastRow, lastColumn).Style.Font.Bold = true;
                    ws.Cell(lastRow, 2).Style.Alignment.Horizontal =
                        ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
                }

                if (row.IsSectionHeader)
                {
                    ws.Cell(lastRow, 2).Style.Font.Bold = true;
                }
                lastRow++;
            }

            // The title merge waits until lastColumn is known. ApplyFormat receives 4 header rows,
            // so rows 1–4 all end up bold.
            ws.Range(1, 1, 1, lastColumn).Merge();
            ApplyFormat(ws, lastRow, lastColumn, data, 4);

            // Vertical merge for aligned headers
            ws.Range(2, 1, 4, 1).Merge();
            ws.Range(2, 2, 4, 2).Merge();
            ws.Range(2, 3, 4, 3).Merge();
            ws.Range(2, 4, 4, 4).Merge();
            // The total header also spans rows 2–4. Year columns are not merged vertically,
            // because rows 3 and 4 carry a label for each year.
            ws.Range(2, totalCol, 4, totalCol).Merge();
        }

        /// <summary>
        /// Has three fixed columns, then one column per calendar year from FirstYear to FirstYear +
        /// CalculationHorizon − 1, then the total. Unlike the investment table, there is no
        /// year-index-0 column.
        /// </summary>
        public void WriteFullCostsTable(
            ClosedXML.Excel.IXLWorksheet ws,
            FullCostsResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Полные затраты", data);

            int calcHorizon = data.CalculationHorizon;
            var yearHeaders = new List<string> { "№", "Наименование", "Ед.изм." };
            for (int y = 1; y <= calcHorizon; y++)
            {
                yearHeaders.Add($"{data.FirstYear + y - 1}");
            }
            yearHeaders.Add("Итого");

            WriteColumnHeaders(ws, 2, yearHeaders.ToArray());

            // For example, horizon 3 gives year columns 4–6 and the total in column 7.
            int totalCol = 3 + calcHorizon + 1;
            int lastRow = 3;

            foreach (var row in result.Rows)
            {
                ws.Cell(lastRow, 1).Value = row.Number;
                ws.Cell(lastRow, 2).Value = row.Name;
                ws.Cell(lastRow, 3).Value = row.Unit;

                if (row.YearValues.Length > 0)
                {
                    // The slice starts at source index 1, skipping YearValues[0], so YearValues[1]
                    // lands under FirstYear. Indexes past the end of the array are written as 0,
                    // and zeros are shown rather than blanked.
                    WriteYearValuesSliceAlways(ws, lastRow, 4, row.YearValues, data, 1, calcHorizon);
                }

                // Rows whose unit is a price (the unscaled cost unit followed by "/") or a
                // percentage get no total cell.
                if (!IsPriceOrCost(row.Unit, data))
                {
                    if (row.YearValues.Length > 0)
                    {
                        // 4 + CalculationHorizon is the same column as totalCol.
                        WriteCellValueAlways(ws.Cell(lastRow, 4 + calcHorizon), row.Total, data);
                    }
                }

                if (row.IsSectionHeader)
                {
                    ws.Cell(lastRow, 2).Style.Font.Bold = true;
                    // Section headers without a number are also set in italics.
                    if (string.IsNullOrEmpty(row.Number))
                    {
                        ws.Cell(lastRow, 2).Style.Font.Italic = true;
                    }
                }
                lastRow++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            // ApplyFormat receives the next free row and formats only up to the row before it.
            ApplyFormat(ws, lastRow, totalCol, data, 2);
        }

        /// <summary>
        /// Six fixed columns. Section-header rows and the row named ИТОГО are both drawn as a total
        /// line.
        /// </summary>
        public void WriteTransportTaxTable(
            ClosedXML.Excel.IXLWorksheet ws,
            TransportTaxResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Транспортный налог", data);

            WriteColumnHeaders(ws, 2, "№", "Техника", "Мощность двигателя, л.с.", $"Налоговая ставка, {data.CostUnit}/л.с.", "Кол-во, шт.", $"Налог, {data.CostUnit}");

            int totalCol = 6;
            int rowIdx = 3;
            foreach (var row in result.Rows)
            {
                // Either condition gives the same layout: columns 1–5 are merged and labelled
                // ИТОГО, replacing the row's own name, and only the tax amount is written, in
                // column 6.
                if (row.IsSectionHeader || row.AssetName == "ИТОГО")
                {
                    var totalRange = ws.Range(rowIdx, 1, rowIdx, 5);
                    totalRange.Merge();
                    totalRange.Value = "ИТОГО";
                    totalRange.Style.Font.Bold = true;
                    totalRange.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
                    totalRange.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

                    var numCell = ws.Cell(rowIdx, 6);
                    // A zero tax total shows as a blank here, whereas the land tax total prints 0.
                    WriteCellValue(numCell, row.TaxAmount, data);
                    numCell.Style.Font.Bold = true;
                    numCell.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                }
                else
                {
                    ws.Cell(rowIdx, 1).Value = row.Number;
                    ws.Cell(rowIdx, 2).Value = row.AssetName;
                    // Each numeric field is blank when zero. The overload is picked by the field's
                    // type.
                    WriteCellValue(ws.Cell(rowIdx, 3), row.EnginePower, data);
                    WriteCellValue(ws.Cell(rowIdx, 4), row.TaxRate, data);
                    WriteCellValue(ws.Cell(rowIdx, 5), row.Quantity, data);
                    WriteCellValue(ws.Cell(rowIdx, 6), row.TaxAmount, data);
                }
                rowIdx++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// Five fixed columns, with the same total-row handling as the transport table. Here the
        /// merged label covers only columns 1–2, and the value, rate and amount in the total row
        /// are all written and bolded.
        /// </summary>
        public void WriteLandTaxTable(
            ClosedXML.Excel.IXLWorksheet ws,
            LandTaxResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Земельный налог", data);

            WriteColumnHeaders(ws, 2, "№", "Кадастровый номер", $"Кадастровая стоимость, {data.CostUnit}", "Ставка земельного налога", $"Земельный налог, {data.CostUnit}");

            int totalCol = 5;
            int rowIdx = 3;
            foreach (var row in result.Rows)
            {
                if (row.IsSectionHeader || row.CadastralNumber == "ИТОГО")
                {
                    var totalRange = ws.Range(rowIdx, 1, rowIdx, 2);
                    totalRange.Merge();
                    totalRange.Value = "ИТОГО";
                    totalRange.Style.Font.Bold = true;
                    totalRange.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Right;
                    totalRange.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

                    WriteCellValue(ws.Cell(rowIdx, 3), row.CadastralValue, data);
                    ws.Cell(rowIdx, 3).Style.Font.Bold = true;
                    ws.Cell(rowIdx, 3).Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

                    WriteCellValue(ws.Cell(rowIdx, 4), row.TaxRate, data);
                    ws.Cell(rowIdx, 4).Style.Font.Bold = true;
                    ws.Cell(rowIdx, 4).Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

                    // The total tax amount is always written, so a zero total shows 0. Cadastral
                    // value and rate in the same row still blank on zero.
                    WriteCellValueAlways(ws.Cell(rowIdx, 5), row.TaxAmount, data);
                    ws.Cell(rowIdx, 5).Style.Font.Bold = true;
                    ws.Cell(rowIdx, 5).Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                }
                else
                {
                    ws.Cell(rowIdx, 1).Value = row.Number;
                    ws.Cell(rowIdx, 2).Value = row.CadastralNumber;
                    WriteCellValue(ws.Cell(rowIdx, 3), row.CadastralValue, data);
                    WriteCellValue(ws.Cell(rowIdx, 4), row.TaxRate, data);
                    WriteCellValue(ws.Cell(rowIdx, 5), row.TaxAmount, data);
                }
                rowIdx++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// For each tax it writes the percentage and amount for three budget levels, plus a total.
        /// The closing totals row takes its figures from the result's own totals rather than
        /// summing the rows here.
        /// </summary>
        public void WriteBudgetEfficiencyTable(
            ClosedXML.Excel.IXLWorksheet ws,
            BudgetEfficiencyResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Бюджетная эффективность", data);

            WriteColumnHeaders(ws, 2, "№", "Налог", "ФБ %", $"ФБ, {data.CostUnit}", "РБ %", $"РБ, {data.CostUnit}", "МБ %", $"МБ, {data.CostUnit}", $"Всего, {data.CostUnit}");

            int totalCol = 9;
            int rowIdx = 3;
            foreach (var row in result.Rows)
            {
                ws.Cell(rowIdx, 1).Value = row.Number;
                ws.Cell(rowIdx, 2).Value = row.TaxName;
                // A null percentage becomes 0 and therefore shows as a blank.
                WriteCellValue(ws.Cell(rowIdx, 3), row.FederalPercent ?? 0, data);
                WriteCellValue(ws.Cell(rowIdx, 4), row.FederalAmount, data);
                WriteCellValue(ws.Cell(rowIdx, 5), row.RegionalPercent ?? 0, data);
                WriteCellValue(ws.Cell(rowIdx, 6), row.RegionalAmount, data);
                WriteCellValue(ws.Cell(rowIdx, 7), row.LocalPercent ?? 0, data);
                WriteCellValue(ws.Cell(rowIdx, 8), row.LocalAmount, data);
                WriteCellValue(ws.Cell(rowIdx, 9), row.TotalAmount, data);
                rowIdx++;
            }

            // Add totals
            ws.Cell(rowIdx, 2).Value = "ИТОГО";
            ws.Cell(rowIdx, 2).Style.Font.Bold = true;
            ws.Cell(rowIdx, 2).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Right;

            // The label goes in column 2 without merging, column 1 stays empty, and the percentage
            // columns get nothing in this row. A zero total shows blank.
            WriteCellValue(ws.Cell(rowIdx, 4), result.TotalFederal, data);
            ws.Cell(rowIdx, 4).Style.Font.Bold = true;
            WriteCellValue(ws.Cell(rowIdx, 6), result.TotalRegional, data);
            ws.Cell(rowIdx, 6).Style.Font.Bold = true;
            WriteCellValue(ws.Cell(rowIdx, 8), result.TotalLocal, data);
            ws.Cell(rowIdx, 8).Style.Font.Bold = true;
            WriteCellValue(ws.Cell(rowIdx, 9), result.GrandTotal, data);
            ws.Cell(rowIdx, 9).Style.Font.Bold = true;
            // Steps past the totals row so that ApplyFormat's range includes it in the borders.
            rowIdx++;

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// Uses the same column layout and year slicing as the full costs table.
        /// </summary>
        public void WriteCashFlowTable(
            ClosedXML.Excel.IXLWorksheet ws,
            CashFlowResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Денежные потоки", data);

            int calcHorizon = data.CalculationHorizon;
            var yearHeaders = new List<string> { "№ п/п", "Показатели", "Ед.изм." };
            for (int y = 1; y <= calcHorizon; y++)
            {
                yearHeaders.Add($"{data.FirstYear + y - 1}");
            }
            yearHeaders.Add("Итого");

            WriteColumnHeaders(ws, 2, yearHeaders.ToArray());

            int totalCol = 3 + calcHorizon + 1;
            int rowIdx = 3;

            foreach (var row in result.Rows)
            {
                // A row counts as a section if it is flagged, or if its name exactly matches one
                // of the two activity titles. Such a row becomes one merged cell across the full
                // width, bold and italic, and its numbers are not written even if it has year
                // values.
                if (row.IsSectionHeader || row.Name == "Операционная деятельность" || row.Name == "Инвестиционная деятельность")
                {
                    var sectionRange = ws.Range(rowIdx, 1, rowIdx, totalCol);
                    sectionRange.Merge();
                    sectionRange.Value = row.Name;
                    sectionRange.Style.Font.Bold = true;
                    sectionRange.Style.Font.Italic = true;
                    sectionRange.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Left;
                    sectionRange.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
                }
                else
                {
                    ws.Cell(rowIdx, 1).Value = row.Number;
                    ws.Cell(rowIdx, 2).Value = row.Name;
                    ws.Cell(rowIdx, 3).Value = row.Unit;

                    if (row.YearValues.Length > 0)
                    {
                        // Uses the same index-1 slice as the full costs table, so YearValues[0] is
                        // never shown.
                        WriteYearValuesSliceAlways(ws, rowIdx, 4, row.YearValues, data, 1, calcHorizon);
                    }
                    if (!IsPriceOrCost(row.Unit, data))
                    {
                        if (row.YearValues.Length > 0)
                        {
                            WriteCellValueAlways(ws.Cell(rowIdx, 4 + calcHorizon), row.Total, data);
                        }
                    }
                }
                rowIdx++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// A fixed grid with two name/unit/value triples side by side in each row. The sixth row
        /// fills only the left triple, though ApplyFormat still borders columns 4–6. Every value is
        /// written with the always-write helpers, so zeros appear as 0.
        /// </summary>
        public void WriteEfficiencyIndicatorsTable(
            ClosedXML.Excel.IXLWorksheet ws,
            ProjectResult project,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Показатели эффективности", data);

            WriteColumnHeaders(ws, 2, "Наименование", "Ед.изм.", "Значение", "Наименование", "Ед.изм.", "Значение");

            string costUnit = data.CostUnit;
            int totalCol = 6;
            int rowIdx = 3;

            // Row 1
            ws.Cell(rowIdx, 1).Value = "Горизонт расчета (оценки инвестиций)";
            ws.Cell(rowIdx, 2).Value = "лет";
            // CalculationHorizon uses the int overload, which still applies decimal places: 10
            // shows as 10.00 with DecimalPlaces 2.
            WriteCellValueAlways(ws.Cell(rowIdx, 3), data.CalculationHorizon, data);
            ws.Cell(rowIdx, 4).Value = "Дисконтированный срок окупаемости";
            ws.Cell(rowIdx, 5).Value = "лет";
            WriteCellValueAlways(ws.Cell(rowIdx, 6), project.EfficiencyIndicators.DiscountedPaybackPeriod, data);
            rowIdx++;

            // Row 2
            ws.Cell(rowIdx, 1).Value = "Инвестиционные затраты (без НДС)";
            ws.Cell(rowIdx, 2).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 3), project.TotalInvestmentCosts, data);
            ws.Cell(rowIdx, 4).Value = "Капитальные затраты";
            ws.Cell(rowIdx, 5).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 6), project.TotalCapitalCosts, data);
            rowIdx++;

            // Row 3
            ws.Cell(rowIdx, 1).Value = "Косвенные затраты";
            ws.Cell(rowIdx, 2).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 3), project.TotalIndirectCosts, data);
            ws.Cell(rowIdx, 4).Value = "Чистая прибыль";
            ws.Cell(rowIdx, 5).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 6), project.NetProfit, data);
            rowIdx++;

            // Row 4
            ws.Cell(rowIdx, 1).Value = "Бюджетный доход";
            ws.Cell(rowIdx, 2).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 3), project.TotalBudgetEfficiency, data);
            ws.Cell(rowIdx, 4).Value = "Чистый дисконтированный доход";
            ws.Cell(rowIdx, 5).Value = costUnit;
            WriteCellValueAlways(ws.Cell(rowIdx, 6), project.EfficiencyIndicators.Npv, data);
            rowIdx++;

            // Row 5
            ws.Cell(rowIdx, 1).Value = "Ставка дисконтирования";
            ws.Cell(rowIdx, 2).Value = "%";
            // DiscountRate, and Irr two lines below, are written exactly as stored next to a "%"
            // unit, with no scaling.
            WriteCellValueAlways(ws.Cell(rowIdx, 3), data.DiscountRate, data);
            ws.Cell(rowIdx, 4).Value = "Внутренняя норма доходности";
            ws.Cell(rowIdx, 5).Value = "%";
            WriteCellValueAlways(ws.Cell(rowIdx, 6), project.EfficiencyIndicators.Irr, data);
            rowIdx++;

            // Row 6
            ws.Cell(rowIdx, 1).Value = "Индекс доходности";
            ws.Cell(rowIdx, 2).Value = "";
            WriteCellValueAlways(ws.Cell(rowIdx, 3), project.EfficiencyIndicators.ProfitabilityIndex, data);
            rowIdx++;

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// Writes one row per point, in the given order. Consecutive points with the same
        /// IndicatorName form a group: the name appears only in the group's first row and is merged
        /// down column 1 when the group ends.
        /// </summary>
        public void WriteSensitivityTable(
            ClosedXML.Excel.IXLWorksheet ws,
            SensitivityResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Чувствительность", data);

            WriteColumnHeaders(ws, 2, "Наименование показателя", "Изменение показателя", $"ЧДД, {data.CostUnit}");

            int totalCol = 3;
            int rowIdx = 3;
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";

            // currentIndicator is the name of the group being written, and indicatorStartRow is
            // that group's first row.
            string? currentIndicator = null;
            int indicatorStartRow = rowIdx;

            foreach (var point in result.Points)
            {
                // A change of name closes the previous group by merging indicatorStartRow through
                // rowIdx − 1. Points with the same name that are not adjacent start a new group.
                if (currentIndicator == null || point.IndicatorName != currentIndicator)
                {
                    if (currentIndicator != null)
                    {
                        MergeIndicatorName(ws, indicatorStartRow, rowIdx - 1);
                    }
                    currentIndicator = point.IndicatorName;
                    indicatorStartRow = rowIdx;
                    ws.Cell(rowIdx, 1).Value = point.IndicatorName;
                }

                // The change is written as text rounded to two places with a percent sign. NPV is
                // written directly, so a zero NPV shows as 0, not blank.
                ws.Cell(rowIdx, 2).Value = $"{System.Math.Round(point.ChangePercent, 2)}%";
                ws.Cell(rowIdx, 3).Value = point.Npv;
                ws.Cell(rowIdx, 3).Style.NumberFormat.Format = format;

                rowIdx++;
            }

            // Merge the last group
            if (currentIndicator != null)
            {
                // The last group has no following name change, so it is closed here. For names A,
                // A, B, rows 3–4 are merged and row 5 stays alone. With no points,
                // currentIndicator stays null and nothing is merged.
                MergeIndicatorName(ws, indicatorStartRow, rowIdx - 1);
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// Merges column 1 over the group's rows and aligns the name left and centred. A one-row
        /// group (endRow equal to startRow) is left unmerged.
        /// </summary>
        private static void MergeIndicatorName(ClosedXML.Excel.IXLWorksheet ws, int startRow, int endRow)
        {
            if (endRow <= startRow) return;
            var range = ws.Range(startRow, 1, endRow, 1);
            range.Merge();
            range.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;
            range.Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Left;
        }

        public void WriteMinCapacityTable(
            ClosedXML.Excel.IXLWorksheet ws,
            MinCapacityResult result,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "Минимальная мощность", data);

            WriteColumnHeaders(ws, 2, "Изменение мощности, %", $"Произв. мощность, {data.ExtractionUnit}", $"ЧДД, {data.CostUnit}");

            int totalCol = 3;
            int rowIdx = 3;

            // A scale of zero or below is replaced by 1, so the division below never divides by
            // zero.
            decimal extractionScale = data.ExtractionScale > 0 ? data.ExtractionScale : 1m;

            foreach (var point in result.Points)
            {
                // The reduction is shown as negative text: 0 gives "0%" and 12.3456 gives
                // "-12.35%".
                string percTxt = point.CapacityReductionPercent == 0 ? "0%" : $"-{System.Math.Round(point.CapacityReductionPercent, 2)}%";
                ws.Cell(rowIdx, 1).Value = percTxt;
                // Capacity is shown in scaled units: 500000 with a scale of 1000 displays as 500.
                WriteCellValueAlways(ws.Cell(rowIdx, 2), point.ProductionCapacity / extractionScale, data);
                WriteCellValueAlways(ws.Cell(rowIdx, 3), point.Npv, data);
                rowIdx++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        public void WriteTeepTable(
            ClosedXML.Excel.IXLWorksheet ws,
            List<TeepRow> rows,
            Models.Input.GeneralData data,
            string projName)
        {
            WriteHeader(ws, projName, "ТЭП", data);

            // The number of value columns is the largest Values.Count or TextValues.Count over all
            // rows. Rows with 2 numbers and 3 texts give 3 columns, ИП 1 to ИП 3. An empty list
            // gives 0 value columns, and the table is then 3 columns wide.
            var maxCols = rows.Count > 0 ? rows.Max(r => System.Math.Max(r.Values.Count, r.TextValues.Count)) : 0;
            var teepHeaders = new List<string> { "№", "Показатели", "Ед.изм." };
            for (int i = 0; i < maxCols; i++)
            {
                teepHeaders.Add($"ИП {i + 1}");
            }

            WriteColumnHeaders(ws, 2, teepHeaders.ToArray());

            int totalCol = 3 + maxCols;
            int rowIdx = 3;

            foreach (var row in rows)
            {
                ws.Cell(rowIdx, 1).Value = row.Number;
                ws.Cell(rowIdx, 2).Value = row.Indicator;
                ws.Cell(rowIdx, 3).Value = row.Unit;

                // A row with any text values shows only those, and its numeric Values are not
                // written.
                if (row.TextValues.Count > 0)
                {
                    for (int i = 0; i < row.TextValues.Count; i++)
                    {
                        ws.Cell(rowIdx, 4 + i).Value = row.TextValues[i];
                    }
                }
                else
                {
                    for (int i = 0; i < row.Values.Count; i++)
                    {
                        // Numbers are always written, so zeros show as 0.
                        WriteCellValueAlways(ws.Cell(rowIdx, 4 + i), row.Values[i], data);
                    }
                }
                rowIdx++;
            }

            ws.Range(1, 1, 1, totalCol).Merge();
            ApplyFormat(ws, rowIdx, totalCol, data, 2);
        }

        /// <summary>
        /// Writes each element into consecutive columns from startCol, blanking zeros.
        /// </summary>
        private void WriteYearValues(ClosedXML.Excel.IXLWorksheet ws, int row, int startCol, decimal[] values, string format)
        {
            for (int i = 0; i < values.Length; i++)
            {
                WriteCellValue(ws.Cell(row, startCol + i), values[i], format);
            }
        }

        /// <summary>
        /// Writes count cells taken from values[startIndex] onward. Indexes past the end become 0
        /// and so show blank. For example, startIndex 1 and count 3 on a three-element array give
        /// values[1], values[2] and a blank.
        /// </summary>
        private void WriteYearValuesSlice(ClosedXML.Excel.IXLWorksheet ws, int row, int startCol, decimal[] values, Models.Input.GeneralData data, int startIndex, int count)
        {
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            for (int i = 0; i < count; i++)
            {
                int srcIndex = startIndex + i;
                decimal val = srcIndex < values.Length ? values[srcIndex] : 0;
                WriteCellValue(ws.Cell(row, startCol + i), val, format);
            }
        }

        /// <summary>
        /// Builds the format from DecimalPlaces, then hands off to the format-string overload.
        /// </summary>
        private void WriteYearValues(ClosedXML.Excel.IXLWorksheet ws, int row, int startCol, decimal[] values, Models.Input.GeneralData data)
        {
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            WriteYearValues(ws, row, startCol, values, format);
        }

        /// <summary>
        /// True when the unit contains the unscaled cost unit immediately followed by "/" anywhere
        /// in the string, or is exactly "%". The substring match is case-sensitive.
        /// </summary>
        private static bool IsPriceOrCost(string unit, Models.Input.GeneralData data)
        {
            return unit.Contains(data.CostUnscaledUnit + "/") ||
                   unit == "%";
        }

        /// <summary>
        /// lastRow is the first row after the table, so the range covers rows 1 to lastRow − 1.
        /// headerRows counts the title row, so the default of 2 bolds the title and one header row.
        /// The font family defaults to Times New Roman and the size to 11.
        /// </summary>
        private void ApplyFormat(ClosedXML.Excel.IXLWorksheet ws, int lastRow, int lastCol, Models.Input.GeneralData data, int headerRows = 2)
        {
            var range = ws.Range(1, 1, lastRow - 1, lastCol);
            range.Style.Font.FontName = data.TableStyle?.FontFamily ?? "Times New Roman";
            range.Style.Font.FontSize = (double)(data.TableStyle?.FontSize ?? 11);

            // Borders
            range.Style.Border.SetInsideBorder(ClosedXML.Excel.XLBorderStyleValues.Thin);
            range.Style.Border.SetOutsideBorder(ClosedXML.Excel.XLBorderStyleValues.Thin);

            range.Style.Alignment.Vertical = ClosedXML.Excel.XLAlignmentVerticalValues.Center;

            // Bold Headers
            var headerRange = ws.Range(1, 1, headerRows, lastCol);
            headerRange.Style.Font.Bold = true;

            // Auto-fit measures cell content, so it has to run after every cell is written. The
            // cap loop that follows has to come after it, or auto-fit would widen the capped
            // columns again.
            ws.Columns().AdjustToContents();

            // Limit maximum column width to 40 characters (approx 40 width in ClosedXML) to flow wrap text cells
            foreach (var col in ws.Columns())
            {
                if (col.Width > 40)
                {
                    col.Width = 40;
                }
            }
        }

        // Always writes the number even if zero (no blank cells in data rows)
        private void WriteCellValueAlways(ClosedXML.Excel.IXLCell cell, decimal value, Models.Input.GeneralData data)
        {
            // Uses the same format rule as WriteCellValue, but zero is stored as the number 0 and
            // displayed in the format, for example 0.00.
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            cell.Value = value;
            cell.Style.NumberFormat.Format = format;
        }
        // Always writes the number even if zero (no blank cells in data rows)
        private void WriteCellValueAlways(ClosedXML.Excel.IXLCell cell, int value, Models.Input.GeneralData data)
        {
            // The int version also applies decimal places to whole numbers.
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            cell.Value = value;
            cell.Style.NumberFormat.Format = format;
        }

        /// <summary>
        /// Works like WriteYearValuesSlice, but every cell gets a number. Startindex 1 and count 3
        /// on a three-element array write values[1], values[2] and 0.
        /// </summary>
        private void WriteYearValuesSliceAlways(ClosedXML.Excel.IXLWorksheet ws, int row, int startCol, decimal[] values, Models.Input.GeneralData data, int startIndex, int count)
        {
            var format = data.DecimalPlaces > 0 ? "0." + new string('0', data.DecimalPlaces) : "0";
            for (int i = 0; i < count; i++)
            {
                int srcIndex = startIndex + i;
                decimal val = srcIndex < values.Length ? values[srcIndex] : 0;
                ws.Cell(row, startCol + i).Value = val;
                ws.Cell(row, startCol + i).Style.NumberFormat.Format = format;
            }
        }

        /// <summary>
        /// Adds a worksheet sheet named "Накопленный ЧДД" with an accumulated NPV chart.
        /// </summary>
        public void AddAccumulatedNpvChartSheet(
            ClosedXML.Excel.IXLWorkbook workbook,
            ProjectResult project,
            string projName,
            ChartExporter chartExporter,
            bool isDemoMode)
        {
            // The sheet name is fixed, and ClosedXML rejects duplicate sheet names in a workbook,
            // so this can run only once per workbook. The title uses a fixed size of 12 rather
            // than TableStyle and is merged across the first ten columns.
            var ws = workbook.AddWorksheet("Накопленный ЧДД");
            ws.Cell(1, 1).Value = $"ИП: {projName} | График: Накопленный ЧДД";
            ws.Cell(1, 1).Style.Font.Bold = true;
            ws.Cell(1, 1).Style.Font.FontSize = 12;
            ws.Cell(1, 1).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            ws.Range(1, 1, 1, 10).Merge();

            // Asks for a 1200×600 PNG. An empty byte array means there is nothing to plot: only a
            // message goes into A3 and no picture is added.
            var chartBytes = chartExporter.CreateAccumulatedNpvPng(project, isDemoMode, 1200, 600);
            if (chartBytes.Length == 0)
            {
                ws.Cell(3, 1).Value = "Нет данных для построения графика";
                return;
            }

            // The using declaration keeps the stream open until the method returns. The picture is
            // anchored at A3, below the title.
            using var chartStream = new MemoryStream(chartBytes);
            var picture = ws.AddPicture(chartStream);
            picture.MoveTo(ws.Cell("A3"));
            // Reduce to leave margins around the image (approx 5% on each side)
            picture.Scale(0.9, false);
        }

        /// <summary>
        /// Adds a worksheet sheet named "Чувствительность (график)" with a sensitivity chart.
        /// </summary>
        public void AddSensitivityChartSheet(
            ClosedXML.Excel.IXLWorkbook workbook,
            ProjectResult project,
            string projName,
            ChartExporter chartExporter,
            bool isDemoMode)
        {
            // Builds the sensitivity chart sheet with the same fixed-name rule, title layout and
            // ten-column merge as the accumulated NPV sheet.
            var ws = workbook.AddWorksheet("Чувствительность (график)");
            ws.Cell(1, 1).Value = $"ИП: {projName} | График: Анализ чувствительности";
            ws.Cell(1, 1).Style.Font.Bold = true;
            ws.Cell(1, 1).Style.Font.FontSize = 12;
            ws.Cell(1, 1).Style.Alignment.Horizontal = ClosedXML.Excel.XLAlignmentHorizontalValues.Center;
            ws.Range(1, 1, 1, 10).Merge();

            // Uses the same size request and empty-result fallback as the accumulated NPV chart.
            var chartBytes = chartExporter.CreateSensitivityPng(project, isDemoMode, 1200, 600);
            if (chartBytes.Length == 0)
            {
                ws.Cell(3, 1).Value = "Нет данных для построения графика";
                return;
            }

            using var chartStream = new MemoryStream(chartBytes);
            var picture = ws.AddPicture(chartStream);
            picture.MoveTo(ws.Cell("A3"));
            // Reduce to leave margins around the image (approx 5% on each side)
            picture.Scale(0.9, false);
        }
    }
}
