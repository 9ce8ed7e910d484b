/*
 * Exercises the investment-project dialog and the results screens. EditProject loads the sample
 * document, lets an optional callback change it, adds a spare linear asset, selects the project
 * node and opens the project dialog. The project tests check what Save writes back to the model,
 * how a stored asset missing from the asset list prunes its program row, the refusal of bad input,
 * and that Cancel changes nothing. CalculateTwoProjects runs a two-project document through
 * CalculationService for the results test. The last test calculates through CalculateCommand,
 * first on an empty document and then on a loaded one.
 */
using System.Reflection;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Providers;
using Subsoilnomics.Services;
using Subsoilnomics.UI.ViewModels;
using Subsoilnomics.UI.Views;
using static Subsoilnomics.Tests.UI.DocumentTests;

namespace Subsoilnomics.Tests.UI;

public class ProjectAndResultsTests
{
    /// <summary>
    /// The prepare callback runs before the spare asset is added and before the dialog opens, so
    /// its changes to projects and programs are what the dialog loads.
    /// </summary>
    private static (MainWindow window, MainWindowViewModel vm, InvestmentProjectDialog dialog, InvestmentProjectViewModel edit) EditProject(Action<GeneralData>? prepare = null)
    {
        var (window, vm) = StartMainWindow();
        vm.GeneralData = CalculationTests.LoadDocument();
        prepare?.Invoke(vm.GeneralData);
        // The excavator is in the document's asset list but not in the project, so tests can add
        // it from AvailableLinearAssets.
        vm.GeneralData.AllAssets.Add(new LinearDepreciationAsset { Name = "Экскаватор", Quantity = 1, InitialCost = 9000000, UsefulLife = 5 });
        vm.SelectedNode = vm.TreeNodes[0].Children[4].Children[0];
        vm.EditProjectCommand.Execute(vm.GeneralData.Projects[0]);
        var dialog = OwnedDialog<InvestmentProjectDialog>(window);
        return (window, vm, dialog, (InvestmentProjectViewModel)dialog.DataContext!);
    }

    [AvaloniaFact]
    public void ProjectSaveWritesCalendarsAssetsAndInvestmentProgram()
    {
        var (window, vm, dialog, edit) = EditProject();
        var project = vm.GeneralData.Projects[0];
        // The sample gives five year columns, starting at 2025.
        Assert.Equal([2025, 2026, 2027, 2028, 2029], edit.ExtractionYears.Select(y => y.Year));

        edit.ProjectName = "Карьер";
        edit.DirectCosts = "3500";
        edit.ExtractionYears[0].Value = 700;
        edit.ProductCalendarRows[0].Years[4].Value = 95;
        edit.WorkingCapitalReturn[4].Value = 50000;
        edit.AddLinearAssetCommand.Execute(edit.AvailableLinearAssets.Single(a => a.Name == "Экскаватор"));
        // Adding the second linear asset gives the program a second row, and Save writes it back
        // as a 2 by 5 array.
        edit.InvestmentProgramRows[1].Years[3].Value = "Экскаватор";
        edit.RemoveNonProdAssetCommand.Execute(edit.SelectedNonProductionAssets[0]);
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.False(dialog.IsVisible);
        Assert.Equal(("Карьер", 3500m), (project.Name, project.DirectCosts));
        // Only year 0 was edited, so the other four values are the sample's own.
        Assert.Equal([700m, 1000m, 1000m, 1000m, 900m], project.ExtractionCalendar);
        Assert.Equal(95m, project.ProductCalendar[0, 4]);
        Assert.Equal(50000m, project.WorkingCapital[1, 4]);
        Assert.Equal(["Самосвал", "Экскаватор"], project.LinearAssets);
        Assert.Empty(project.NonProductionAssets);
        Assert.Equal((2, 5), (project.InvestmentProgram.GetLength(0), project.InvestmentProgram.GetLength(1)));
        Assert.Equal("Экскаватор", project.InvestmentProgram[1, 3]);
        Assert.Equal("Карьер", vm.TreeNodes[0].Children[4].Children[0].DisplayName);
        // Only the TextBoxes ending in " шт." are collected, and they must read 1, 2 and 0 in
        // logical-tree order.
        var assetCounts = window.GetLogicalDescendants().OfType<TextBox>().Select(t => t.Text).Where(t => t?.EndsWith(" шт.") == true);
        Assert.Equal(["1 шт.", "2 шт.", "0 шт."], assetCounts);
    }

    [AvaloniaFact]
    public void AStoredAssetMissingFromTheAssetListTakesItsProgramRowWithIt()
    {
        // The written-off asset is absent from the document's asset list and fills program row 0.
        // Save drops both the asset and its row, so the excavator entry moves from row 1 to row 0.
        var (_, vm, _, edit) = EditProject(data =>
        {
            data.Projects[0].LinearAssets.Insert(0, "Списанный");
            data.Projects[0].InvestmentProgram = new[,] { { "", "", "Списанный", "", "" }, { "", "", "", "Экскаватор", "" } };
        });

        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var project = vm.GeneralData.Projects[0];
        Assert.Equal(["Самосвал"], project.LinearAssets);
        Assert.Equal("Экскаватор", project.InvestmentProgram[0, 3]);
        Assert.Equal(1, project.InvestmentProgram.GetLength(0));
    }

    [AvaloniaFact]
    public void ProjectSaveRefusesAnEmptyNameAndABadNumberAndCancelChangesNothing()
    {
        var (_, vm, dialog, edit) = EditProject();
        var project = vm.GeneralData.Projects[0];

        // A name made only of whitespace counts as empty.
        edit.ProjectName = " ";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Наименование ИП", ShownError(dialog));
        edit.ProjectName = "Карьер";
        // With the name fixed, the negative payroll is the next refusal.
        edit.FixedPayroll = "-5";
        edit.SaveCommand.Execute(null);
        Assert.Contains("ФОТ", ShownError(dialog));

        // This edit comes after the failed saves and must also be discarded by Cancel; the sample
        // values "ИП 1", 500 and 800 are expected unchanged.
        edit.ExtractionYears[0].Value = 1;
        edit.CancelCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.False(dialog.IsVisible);
        Assert.Equal(("ИП 1", 500m, 800m), (project.Name, project.FixedPayroll, project.ExtractionCalendar[0]));
    }

    /// <summary>
    /// Copies the sample project, gives the copy much higher direct costs and inserts it first, so
    /// document order differs from NPV order. The extraction unit is changed so the test can see it
    /// reach the capacity row.
    /// </summary>
    private static Models.Output.CalculationResult CalculateTwoProjects()
    {
        var data = CalculationTests.LoadDocument();
        var weak = CloneHelper.DeepClone(data.Projects[0]);
        weak.Name = "ИП слабый";
        weak.DirectCosts = 15000;
        data.Projects.Insert(0, weak);
        data.ExtractionUnit = "тыс. м³";
        return new CalculationService(new UiInputDataProvider(data)).Calculate();
    }

    [AvaloniaFact]
    public void ResultsRankTheTeepByNpvAndBuildEveryTable()
    {
        var result = CalculateTwoProjects();
        // The results view model is built straight from the calculation output, with an empty
        // callback.
        var results = new ResultsViewModel(result, () => { });

        Assert.True(results.IsDemoMode);
        Assert.False(results.AreTablesVisible);
        // The ТЭП values are ranked by NPV, so the original project comes first even though the
        // weak one comes first in the document and in Projects.
        Assert.Equal(["ИП 1", "ИП слабый"], results.TeepTable[0].Values);
        Assert.Equal(["Эффективен", "Менее эффективен"], results.TeepTable[1].Values);
        Assert.Equal(["ИП слабый", "ИП 1"], results.Projects.Select(p => p.ProjectName));
        // Capacity is annual extraction and carries the extraction unit.
        Assert.Equal("тыс. м³", results.TeepTable.Single(r => r.IndicatorName == "Производственная мощность предприятия").Unit);
        var project = results.Projects[1];
        Assert.Equal("Эффективен", project.Evaluation);
        Assert.NotNull(project.AccumulatedNpvChart);
        Assert.NotNull(project.SensitivityChart);
        Assert.All(new System.Collections.ICollection[] { project.InvestmentCostsTable, project.FullCostsTable, project.TransportTaxTable,
            project.LandTaxTable, project.CashFlowTable, project.SensitivityTable, project.MinCapacityTable, project.EfficiencyIndicatorsTable },
            Assert.NotEmpty);
        // The last budget-efficiency row is a total that must equal the sum of all rows above it.
        var total = project.BudgetEfficiencyTable[^1];
        Assert.Equal("ИТОГО", total.TaxName);
        Assert.Equal(project.BudgetEfficiencyTable.SkipLast(1).Sum(r => r.TotalAmount), total.TotalAmount);

        // The ТЭП grid's headers follow the same ranking as the values under them.
        var dialog = new ResultsDialog(result);
        // DataGrid_Loaded is private and normally handles the Loaded event, so it is invoked by
        // reflection on a bare grid tagged as the ТЭП grid. The columns after the first three are
        // the project headers.
        var grid = new DataGrid { Tag = DataGridType.Teep, DataContext = ((ResultsViewModel)dialog.DataContext!).Projects[0] };
        typeof(ResultsDialog).GetMethod("DataGrid_Loaded", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(dialog, [grid, new Avalonia.Interactivity.RoutedEventArgs()]);
        Assert.Equal(["ИП 1", "ИП слабый"], grid.Columns.Skip(3).Select(c => c.Header));
    }

    [AvaloniaFact]
    public void CalculateShowsEveryValidationErrorAndExportStaysUnavailableInDemo()
    {
        var (window, vm) = StartMainWindow();

        // The main window starts with an empty document, so calculating reports every validation
        // error in one message, joined by newlines.
        vm.CalculateCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var text = ShownError(window);
        Assert.StartsWith("Ошибка валидации данных:", text);
        Assert.Contains("1.3: Первый год > 0.\n1.4: Срок отработки > 0.", text);
        // Export stays hidden after a failed calculation.
        Assert.False(vm.IsExportVisible);

        vm.GeneralData = CalculationTests.LoadDocument();
        // With a valid document, a results dialog opens and the result is kept on the view model,
        // but export still cannot run in demo mode.
        vm.CalculateCommand.Execute(null);
        var results = OwnedDialog<ResultsDialog>(window);
        Assert.NotNull(vm.LastCalculationResult);
        Assert.False(vm.ExportCommand.CanExecute(null));
        results.Close();
    }
}
