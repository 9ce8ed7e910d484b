/*
 * Drives the main window and its general-data dialog in a headless Avalonia session, and checks
 * that a document survives a JSON save and reopen. The three internal helpers are shared with
 * ProjectAndResultsTests. StartMainWindow shows a window and returns its view model. OwnedDialog
 * flushes the dispatcher and then finds the dialog a command opened among the owner's windows.
 * ShownError reads and closes the single owned error window. The dialog tests change string
 * properties, run SaveCommand or CancelCommand, and then check either the refusal or the
 * replacement of vm.GeneralData.
 */
using System.Reflection;
using System.Text.Json;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.ViewModels;
using Subsoilnomics.UI.Views;

namespace Subsoilnomics.Tests.UI;

public class DocumentTests
{
    /// <summary>
    /// Returns the shown window and its DataContext cast to the main view model. Tests run commands
    /// through the view model and find the dialogs those commands open through the window's
    /// OwnedWindows.
    /// </summary>
    internal static (MainWindow window, MainWindowViewModel vm) StartMainWindow()
    {
        var window = new MainWindow();
        window.Show();
        return (window, (MainWindowViewModel)window.DataContext!);
    }

    /// <summary>
    /// Runs pending dispatcher jobs first, so a dialog queued by a command exists before the
    /// lookup. Single then needs exactly one owned window of type T and throws when there are none
    /// or several.
    /// </summary>
    internal static T OwnedDialog<T>(Window owner) where T : Window
    {
        Dispatcher.UIThread.RunJobs();
        return owner.OwnedWindows.OfType<T>().Single();
    }

    /// <summary>
    /// Takes the owner's only owned window and returns the text of its first TextBlock in
    /// logical-tree order. Running the jobs after Close processes the close, so a later call does
    /// not find a leftover error window and fail in Single.
    /// </summary>
    internal static string ShownError(Window owner)
    {
        var errorWindow = owner.OwnedWindows.Single();
        var text = errorWindow.GetLogicalDescendants().OfType<TextBlock>().First().Text!;
        errorWindow.Close();
        Dispatcher.UIThread.RunJobs();
        return text;
    }

    [AvaloniaFact]
    public void GeneralDataSaveStopsAtTheFirstFailingFieldAndCancelKeepsTheDocument()
    {
        var (window, vm) = StartMainWindow();
        var original = vm.GeneralData;
        vm.EditGeneralDataCommand.Execute(null);
        var dialog = OwnedDialog<GeneralDataDialog>(window);
        var edit = (GeneralDataViewModel)dialog.DataContext!;

        // Both values here are bad, but only the first-year message is expected, because the save
        // stops at the first failing field.
        edit.FirstYear = "год";
        edit.DiscountRate = "-1";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Первый год отработки", ShownError(dialog));

        edit.FirstYear = "2025";
        edit.DiscountRate = "10";
        // With the earlier fields now valid, 150 percent is the next refusal, and the dialog must
        // stay open after an error.
        edit.CommonLossesPercent = "150";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Общекарьерные потери (%)", ShownError(dialog));
        Assert.True(dialog.IsVisible);

        edit.CancelCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(dialog.IsVisible);
        // Cancel must leave the very same GeneralData instance with its default zeros, so the
        // dialog's edits were not written into the document.
        Assert.Same(original, vm.GeneralData);
        Assert.Equal((0, 0m, 0m), (original.FirstYear, original.DiscountRate, original.CommonLossesPercent));
    }

    [AvaloniaFact]
    public void ValidGeneralDataReplacesTheDocumentAndTheTreeShowsIt()
    {
        var (window, vm) = StartMainWindow();
        vm.EditGeneralDataCommand.Execute(null);
        var dialog = OwnedDialog<GeneralDataDialog>(window);
        var edit = (GeneralDataViewModel)dialog.DataContext!;

        // The project name is set on EditableData directly, while the numeric fields are strings
        // that SaveCommand parses.
        edit.EditableData.ProjectName = "Карьер Северный";
        edit.FirstYear = "2030";
        edit.CalculationHorizon = "10";
        edit.OperationPeriod = "12";
        edit.DiscountRate = "12";
        edit.CostUnit = "тыс. руб.";
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.False(dialog.IsVisible);
        Assert.Equal((2030, 10, 12, 12m, "тыс. руб."), (vm.GeneralData.FirstYear, vm.GeneralData.CalculationHorizon,
            vm.GeneralData.OperationPeriod, vm.GeneralData.DiscountRate, vm.GeneralData.CostUnit));
        // The root tree node takes its display name from the project name of the new document.
        Assert.Equal("Карьер Северный", vm.TreeNodes[0].DisplayName);
    }

    [Fact]
    public void TheSavedDocumentOpensAgainWithEveryValue()
    {
        // The options SaveDocument and OpenDocument use.
        var options = (JsonSerializerOptions)typeof(MainWindowViewModel)
            .GetField("JsonOptions", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
        // The sample document gets a market price, a text investment program and a table style, so
        // those parts are also covered by the round trip.
        var document = CalculationTests.LoadDocument();
        document.ProductTypes[0].MarketPrices.Add(new MarketPrice { Price = 310000, SourceName = "Биржа", SourceLink = "https://example.org" });
        document.Projects[0].InvestmentProgram = new[,] { { "", "Самосвал", "", "", "" } };
        document.TableStyle = new TableStyle();

        // The options come from the view model's private static JsonOptions field, read by
        // reflection, so renaming that field breaks this test.
        var saved = JsonSerializer.Serialize(document, options);
        var opened = JsonSerializer.Deserialize<GeneralData>(saved, options)!;

        // Serializing the reopened document must give identical text, so the round trip neither
        // loses nor changes a value.
        Assert.Equal(saved, JsonSerializer.Serialize(opened, options));
        // The polymorphic asset list is written with a "$type" discriminator and the asset type as
        // a string. This lets the three asset subclasses come back as the same types in the same
        // order.
        Assert.Contains("\"$type\": \"Linear\"", saved);
        Assert.Contains("\"Type\": \"NonProduction\"", saved);
        Assert.Equal(["LinearDepreciationAsset", "RateDepreciationAsset", "NonProductionAsset"],
            opened.AllAssets.Select(a => a.GetType().Name));
        // These spot checks cover a property found only on a subclass, cells of the
        // two-dimensional arrays, a tax's interval list and a product's price source.
        Assert.Equal(4, ((LinearDepreciationAsset)opened.AllAssets[0]).UsefulLife);
        Assert.Equal(90m, opened.Projects[0].ProductCalendar[0, 4]);
        Assert.Equal("Самосвал", opened.Projects[0].InvestmentProgram[0, 1]);
        Assert.Equal(100000m, opened.Projects[0].WorkingCapital[1, 4]);
        Assert.Equal(2, opened.Taxes.Single(t => t.TypeId == "TRANSPORT").Intervals.Count);
        Assert.Equal("Рыночная", opened.ProductTypes[0].PriceSource);
    }
}
