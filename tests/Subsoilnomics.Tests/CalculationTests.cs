/*
 * Runs the whole calculation on the sample JSON document and checks the resulting tables, taxes,
 * ratings and validation errors. It then exports a workbook and charts and inspects the files.
 * LoadDocument reads the file again on each call, which gives the other test classes an in-memory
 * document to edit.
 */
using ClosedXML.Excel;
using Subsoilnomics.Enums;
using Subsoilnomics.Export;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Providers;
using Subsoilnomics.Services;
using Subsoilnomics.Validation;

namespace Subsoilnomics.Tests;

public class CalculationTests
{
    /// <summary>
    /// Resolved against AppContext.BaseDirectory, so the file must be copied next to the test
    /// assembly.
    /// </summary>
    internal static string DocumentPath => Path.Combine(AppContext.BaseDirectory, "Data", "document.json");

    internal static GeneralData LoadDocument() => JsonInputDataProvider.FromFile(DocumentPath).GetGeneralData();

    [Fact]
    public void CalculatesEveryTableOfTheProjectFromAJsonDocument()
    {
        // The JSON provider reads the file directly; no UI state is involved.
        var result = new CalculationService(JsonInputDataProvider.FromFile(DocumentPath)).Calculate();

        var project = Assert.Single(result.ProjectResults);
        Assert.Equal("ИП 1", project.ProjectName);
        Assert.NotEmpty(project.InvestmentCosts.Rows);
        Assert.NotEmpty(project.FullCosts.Rows);
        Assert.NotEmpty(project.CashFlow.Rows);
        Assert.NotEmpty(project.Sensitivity.Points);
        Assert.NotEmpty(project.MinCapacity.Points);
        Assert.True(project.EfficiencyIndicators.Npv > 0);
        Assert.True(project.EfficiencyIndicators.Irr > 0);
        Assert.Equal(EvaluationResult.Effective, project.Evaluation);
        // With a single project, that project is also the most effective one.
        Assert.Equal("ИП 1", result.MostEffectiveProjectName);
        // 400 hp × 85 (the band from 200) × 2 trucks / 1000; 1 000 000 × 1.5 % / 1000.
        Assert.Equal(68m, project.TransportTax!.TotalTax);
        Assert.Equal(15m, project.LandTax!.TotalTax);
        // Cash-flow row 3 adds the full-costs depreciation (row 7.1) back: row 9 = row 8 + row 3.
        decimal[] CashRow(string n) => project.CashFlow.Rows.First(r => r.Number == n).YearValues;
        var depreciation = project.FullCosts.Rows.First(r => r.Number == "7.1").YearValues;
        Assert.Equal(depreciation, CashRow("3"));
        // Pinning one value catches a change in the depreciation itself, which the equality with
        // row 7.1 alone would miss.
        Assert.Equal(5904.26m, depreciation[1]);
        // Row 9 is compared element by element with the year-wise sum of rows 8 and 3.
        Assert.Equal(CashRow("8").Zip(CashRow("3"), (profit, d) => profit + d), CashRow("9"));
    }

    [Fact]
    public void ADocumentThatBreaksTheRulesListsEveryError()
    {
        var data = LoadDocument();
        // Clearing the projects and setting a horizon of 7 breaks two rules at once. The message
        // must contain both, so validation collects every error instead of stopping at the first.
        data.Projects.Clear();
        data.CalculationHorizon = 7;

        // The UI provider wraps the document after it was edited in memory.
        var ex = Assert.Throws<ValidationException>(() => new CalculationService(new UiInputDataProvider(data)).Calculate());

        Assert.Contains("Должен быть хотя бы один ИП.", ex.Message);
        Assert.Contains("1.5: Горизонт <= Срок отработки.", ex.Message);
    }

    [Fact]
    public void ExportsTheWorkbookAndTheCharts()
    {
        var result = new CalculationService(JsonInputDataProvider.FromFile(DocumentPath)).Calculate();
        // A GUID in the name keeps separate runs from sharing a file.
        var path = Path.Combine(Path.GetTempPath(), $"subsoilnomics-{Guid.NewGuid()}.xlsx");

        new XlsxExporter().Export(result, path, isDemoMode: false);

        // The workbook is disposed before File.Delete, so the file is no longer held open when it
        // is deleted.
        using (var workbook = new XLWorkbook(path))
        {
            string[] expected =
            [
                "ИП 1_ИнвестЗ", "ИП 1_ПолныеЗ", "ИП 1_ТранспНалог", "ИП 1_ЗемНалог", "ИП 1_БюджетЭфф",
                "ИП 1_ДенежПотоки", "ИП 1_Чувствительн", "ИП 1_ПоказателиЭфф", "ИП 1_МинМощность",
                "ИП 1_ЧДД", "ИП 1_ЧувствГраф", "ТЭП"
            ];
            // Order matters: each of the project's sheets is prefixed with its name, and the one
            // sheet without a prefix comes last.
            Assert.Equal(expected, workbook.Worksheets.Select(s => s.Name));
            // The ЧДД sheet must hold exactly one picture, the chart.
            Assert.Single(workbook.Worksheet("ИП 1_ЧДД").Pictures);
        }
        File.Delete(path);

        // Brackets and a colon are not allowed in a sheet name, and a long name is cut so each
        // sheet keeps its own suffix.
        var data = LoadDocument();
        data.Projects[0].Name = "Карьер [вариант 2]: Северный участок";
        new XlsxExporter().Export(new CalculationService(new UiInputDataProvider(data)).Calculate(), path, isDemoMode: false);
        using (var workbook = new XLWorkbook(path))
        {
            // Twelve distinct names mean the cut did not make two sheets collide.
            Assert.Equal(12, workbook.Worksheets.Select(s => s.Name).Distinct().Count());
            // [ ] and : became _, and the base was cut to 23 characters, so with _ИнвестЗ the name
            // is 31 characters, Excel's limit for a sheet name.
            Assert.Equal("Карьер _вариант 2__ Сев_ИнвестЗ", workbook.Worksheet(1).Name);
        }
        File.Delete(path);

        // Charts are built from the first run's project result in demo mode; the keys are ordered
        // before comparing.
        var charts = new ChartExporter().GenerateAll(result.ProjectResults[0], isDemoMode: true);
        Assert.Equal(["ИП 1_НакопленныйЧДД.png", "ИП 1_Чувствительность.png"], charts.Keys.Order());
        // Each chart must begin with the PNG file signature.
        Assert.All(charts.Values, png => Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png[..4]));
    }
}
