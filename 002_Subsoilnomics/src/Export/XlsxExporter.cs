/*
 * Builds an Excel workbook from a calculation result and saves it only after every sheet has been
 * added. For each project it adds table sheets filled by TableWriter and chart sheets built from
 * ChartExporter images. One summary sheet covering all projects follows. Sheet names are the
 * project name made valid for Excel plus a fixed suffix, cut to Excel's 31-character limit. Sheets
 * appear in the order the Write methods are called.
 */
using ClosedXML.Excel;
using Subsoilnomics.Export;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Models.Output;
using Subsoilnomics.Services;

namespace Subsoilnomics.Export;

public class XlsxExporter
{
    /// <summary>
    /// One writer and one chart exporter serve every project and sheet this exporter produces.
    /// </summary>
    private readonly TableWriter _writer = new();
    private readonly ChartExporter _chartExporter = new();

    /// <summary>
    /// The workbook exists only within this call and is disposed at its end. If any sheet step
    /// throws, SaveAs is not reached and no file is written. isDemoMode reaches only the chart
    /// step.
    /// </summary>
    public void Export(CalculationResult result, string filePath, bool isDemoMode)
    {
        using var workbook = new XLWorkbook();
        var data = result.GeneralData;

        foreach (var project in result.ProjectResults)
        {
            // projPrefix is the cleaned name used in sheet names, while projName keeps the raw
            // name for the titles written inside sheets. Sheet names must stay distinct across
            // projects, so project names need to differ within the characters kept after
            // truncation.
            var projPrefix = SanitizeSheetName(project.ProjectName);
            var projName = project.ProjectName;

            WriteInvestmentCosts(workbook, project, data, projPrefix, projName);
            WriteFullCosts(workbook, project, data, projPrefix, projName);
            WriteTransportTax(workbook, project, data, projPrefix, projName);
            WriteLandTax(workbook, project, data, projPrefix, projName);
            WriteBudgetEfficiency(workbook, project, data, projPrefix, projName);
            WriteCashFlows(workbook, project, data, projPrefix, projName);
            WriteSensitivity(workbook, project, data, projPrefix, projName);
            WriteEfficiencyIndicators(workbook, project, data, projPrefix, projName);
            WriteMinCapacity(workbook, project, data, projPrefix, projName);
            WriteCharts(workbook, project, projPrefix, projName, isDemoMode);
        }

        WriteTeep(workbook, result);

        workbook.SaveAs(filePath);
    }

    private void WriteInvestmentCosts(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_ИнвестЗ");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteInvestmentCostsTable(sheet, project.InvestmentCosts, data, projName);
    }

    private void WriteFullCosts(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_ПолныеЗ");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteFullCostsTable(sheet, project.FullCosts, data, projName);
    }

    private void WriteTransportTax(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        // The transport and land tax sheets are optional: a null result means no sheet is added,
        // whereas the other table sheets are always written.
        if (project.TransportTax == null) return;
        var sheetName = TruncateSheetName($"{prefix}_ТранспНалог");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteTransportTaxTable(sheet, project.TransportTax, data, projName);
    }

    private void WriteLandTax(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        if (project.LandTax == null) return;
        var sheetName = TruncateSheetName($"{prefix}_ЗемНалог");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteLandTaxTable(sheet, project.LandTax, data, projName);
    }

    private void WriteBudgetEfficiency(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_БюджетЭфф");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteBudgetEfficiencyTable(sheet, project.BudgetEfficiency, data, projName);
    }

    private void WriteCashFlows(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_ДенежПотоки");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteCashFlowTable(sheet, project.CashFlow, data, projName);
    }

    private void WriteSensitivity(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_Чувствительн");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteSensitivityTable(sheet, project.Sensitivity, data, projName);
    }

    private void WriteEfficiencyIndicators(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_ПоказателиЭфф");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteEfficiencyIndicatorsTable(sheet, project, data, projName);
    }

    private void WriteMinCapacity(XLWorkbook workbook, ProjectResult project, GeneralData data, string prefix, string projName)
    {
        var sheetName = TruncateSheetName($"{prefix}_МинМощность");
        var sheet = workbook.Worksheets.Add(sheetName);
        _writer.WriteMinCapacityTable(sheet, project.MinCapacity, data, projName);
    }

    private void WriteCharts(XLWorkbook workbook, ProjectResult project, string prefix, string projName, bool isDemoMode)
    {
        // Images are requested at 1200×600 pixels and scaled to 90% when placed.
        var chartWidth = 1200;
        var chartHeight = 600;

        // 1. Chart: Accumulated NPV (ЧДД)
        var npvChartBytes = _chartExporter.CreateAccumulatedNpvPng(project, isDemoMode, chartWidth, chartHeight);
        // An empty byte array means there is no chart, so no sheet is created for it; the two
        // charts are checked independently.
        if (npvChartBytes.Length > 0)
        {
            var sheet = workbook.Worksheets.Add(TruncateSheetName($"{prefix}_ЧДД"));
            sheet.Cell(1, 1).Value = $"ИП: {projName} | График: Накопленный ЧДД";
            sheet.Cell(1, 1).Style.Font.Bold = true;
            sheet.Cell(1, 1).Style.Font.FontSize = 14;
            sheet.Range(1, 1, 1, 10).Merge();
            sheet.Cell(1, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            using var stream = new MemoryStream(npvChartBytes);
            var pic = sheet.AddPicture(stream);
            // Anchoring the image's top-left corner at A3 leaves row 2 empty between the merged
            // title and the chart.
            pic.MoveTo(sheet.Cell(3, 1));
            pic.Scale(0.9);
        }

        // 2. Chart: Sensitivity Analysis
        var sensChartBytes = _chartExporter.CreateSensitivityPng(project, isDemoMode, chartWidth, chartHeight);
        if (sensChartBytes.Length > 0)
        {
            var sheet = workbook.Worksheets.Add(TruncateSheetName($"{prefix}_ЧувствГраф"));
            sheet.Cell(1, 1).Value = $"ИП: {projName} | График: Анализ чувствительности";
            sheet.Cell(1, 1).Style.Font.Bold = true;
            sheet.Cell(1, 1).Style.Font.FontSize = 14;
            sheet.Range(1, 1, 1, 10).Merge();
            sheet.Cell(1, 1).Style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center;

            using var stream = new MemoryStream(sensChartBytes);
            var pic = sheet.AddPicture(stream);
            pic.MoveTo(sheet.Cell(3, 1));
            pic.Scale(0.9);
        }
    }

    private void WriteTeep(XLWorkbook workbook, CalculationResult result)
    {
        // The summary sheet's name is fixed and short, so it does not go through
        // TruncateSheetName.
        var sheet = workbook.Worksheets.Add("ТЭП");
        var builder = new TeepBuilder();
        // Each project result is paired with the input project of the same Name, keeping the order
        // of the results. First throws if a result has no matching input project, and when names
        // repeat the first match is used.
        var teepRows = builder.Build(result.GeneralData, result.ProjectResults, result.ProjectResults.Select(p => result.GeneralData.Projects.First(pr => pr.Name == p.ProjectName)).ToList());
        _writer.WriteTeepTable(sheet, teepRows, result.GeneralData, "Сводная ТЭП");
    }

    private static string SanitizeSheetName(string name)
    {
        // Replace all characters that are invalid in file names or in Excel sheet names
        var invalidChars = Path.GetInvalidFileNameChars().Concat(@":\/?*[]").ToArray();
        char[] chars = new char[name.Length];
        for (var i = 0; i < name.Length; i++)
        {
            chars[i] = Array.IndexOf(invalidChars, name[i]) >= 0 ? '_' : name[i];
        }
        return new string(chars);
    }

    private static string TruncateSheetName(string name)
    {
        var sanitized = SanitizeSheetName(name);
        // Excel allows at most 31 characters in a sheet name; the cut is made after sanitizing and
        // from the project name before the last '_', so every sheet keeps its own suffix.
        var suffix = sanitized[sanitized.LastIndexOf('_')..];
        return sanitized.Length > 31 ? sanitized[..(31 - suffix.Length)] + suffix : sanitized;
    }
}
