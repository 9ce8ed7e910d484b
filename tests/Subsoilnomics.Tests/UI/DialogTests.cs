/*
 * Drives the main window's editing dialogs on Avalonia's headless platform with the sample
 * document loaded. Each test opens a dialog through a main-window command and changes its view
 * model directly. A refused Save must show an error and leave the document unchanged, while a
 * passing Save closes the dialog and writes the edits back. Saving the nested market-prices dialog
 * does not yet reach the document. Dispatcher.UIThread.RunJobs lets queued UI work, such as a
 * dialog closing, finish before the asserts.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Avalonia.Threading;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.ViewModels;
using Subsoilnomics.UI.Views;
using static Subsoilnomics.Tests.UI.DocumentTests;

namespace Subsoilnomics.Tests.UI;

public class DialogTests
{
    /// <summary>
    /// Swaps in a new load of the sample document, so every test starts from the same data.
    /// </summary>
    private static (MainWindow window, MainWindowViewModel vm) StartWithDocument()
    {
        var (window, vm) = StartMainWindow();
        vm.GeneralData = CalculationTests.LoadDocument();
        return (window, vm);
    }

    [AvaloniaFact]
    public void ProductsAndMarketPricesReachTheDocumentOnlyOnSave()
    {
        var (window, vm) = StartWithDocument();
        // A reference to the document's own list, so later asserts see only what a save wrote into
        // it.
        var products = vm.GeneralData.ProductTypes;
        vm.EditProductsCommand.Execute(null);
        var dialog = OwnedDialog<ProductsDialog>(window);
        var edit = (ProductsViewModel)dialog.DataContext!;

        edit.AddProductCommand.Execute(null);
        // A blank name in the new second row is refused, and the error names that row.
        edit.Products[1].Name = "";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Строка 2", ShownError(dialog));
        edit.Products[1].Name = "Щебень";
        // Non-numeric price text is refused with its own message; after both failures the document
        // still has one product.
        edit.Products[1].PlanPriceStr = "цена";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Цена для расчёта в строке 2", ShownError(dialog));
        Assert.Single(products);

        edit.Products[1].PlanPriceStr = "700";
        edit.Products[1].GostOrTuName = "ГОСТ 8267";
        // Market prices for the first product open in a dialog owned by the products dialog, not
        // by the main window.
        edit.EditMarketPricesCommand.Execute(edit.Products[0]);
        var pricesDialog = OwnedDialog<MarketPricesDialog>(dialog);
        var prices = (MarketPricesViewModel)pricesDialog.DataContext!;
        prices.AddPriceCommand.Execute(null);
        prices.AddPriceCommand.Execute(null);
        // Only the first price gets a source name; the second keeps none.
        prices.Prices[0].PriceStr = "290000";
        prices.Prices[0].SourceName = "Биржа";
        prices.Prices[1].PriceStr = "310000";
        prices.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // The prices dialog has been saved, yet the document's product still has no market prices,
        // because that Save went to the products dialog's copy.
        Assert.Empty(products[0].MarketPrices);

        // The outer Save closes the dialog and carries names, prices, the standard and the market
        // prices into the document.
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        Assert.False(dialog.IsVisible);
        Assert.Equal(["Концентрат", "Щебень"], products.Select(p => p.Name));
        // A product with only a plan price takes that price as effective, sourced «Плановая».
        Assert.Equal((700m, "ГОСТ 8267", "Плановая"), (products[1].EffectivePrice, products[1].GostOrTuName, products[1].PriceSource));
        // 300 000 lies midway between the two entered prices, 290 000 and 310 000, and the source
        // becomes «Рыночная».
        Assert.Equal((300000m, "Рыночная"), (products[0].EffectivePrice, products[0].PriceSource));
        Assert.Equal("Биржа", products[0].MarketPrices[0].SourceName);
    }

    [AvaloniaFact]
    public void CancelledProductsLeaveTheDocumentAsItWas()
    {
        var (window, vm) = StartWithDocument();
        vm.EditProductsCommand.Execute(null);
        var dialog = OwnedDialog<ProductsDialog>(window);
        var edit = (ProductsViewModel)dialog.DataContext!;

        // The rename and the removal both happen on the dialog's copy, and Cancel must drop both.
        edit.Products[0].Name = "Другое";
        edit.RemoveProductCommand.Execute(edit.Products[0]);
        edit.CancelCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        // The document still holds its single product under its old name.
        Assert.Equal("Концентрат", Assert.Single(vm.GeneralData.ProductTypes).Name);
    }

    [AvaloniaFact]
    public void TaxesSaveWithTheirTypeDefaultsAndASplitOtherThanAHundredIsRefused()
    {
        var (window, vm) = StartWithDocument();
        var taxes = vm.GeneralData.Taxes;
        vm.EditTaxesCommand.Execute(null);
        var dialog = OwnedDialog<TaxesDialog>(window);
        var edit = (TaxesViewModel)dialog.DataContext!;

        edit.AddTaxCommand.Execute(null);
        var water = edit.Taxes[^1];
        // Applying the water type fills in its name and a 20/80 federal/regional split.
        edit.ApplyTaxTypeDefaults(water, TaxTypeRegistry.GetById(TaxTypeRegistry.WATER)!);
        Assert.Equal(("Плата за водный источник", "20", "80"), (water.Name, water.FederalBudgetPercentStr, water.RegionalBudgetPercentStr));
        // 30 + 80 = 110, so Save is refused with the sum in the message, and the document keeps
        // its 8 taxes.
        water.FederalBudgetPercentStr = "30";
        edit.SaveCommand.Execute(null);
        Assert.Contains("Текущая сумма: 110%", ShownError(dialog));
        Assert.Equal(8, taxes.Count);

        water.FederalBudgetPercentStr = "20";
        water.ValueStr = "1500";
        // After water is added and the first row is removed, the count is 8 again and no VAT
        // remains.
        edit.RemoveTaxCommand.Execute(edit.Taxes[0]);
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.False(dialog.IsVisible);
        Assert.Equal(8, taxes.Count);
        Assert.DoesNotContain(taxes, t => t.TypeId == TaxTypeRegistry.VAT);
        var saved = taxes[^1];
        // The saved tax carries the water type id and the parsed value and split.
        Assert.Equal((TaxTypeRegistry.WATER, 1500m, 20m, 80m), (saved.TypeId, saved.Value, saved.FederalBudgetPercent, saved.RegionalBudgetPercent));
    }

    [AvaloniaFact]
    public void ScrollingALongTaxListKeepsEveryTaxsValues()
    {
        var (window, vm) = StartWithDocument();
        // Forty extra VAT rows make the grid long enough to scroll; the value i tells each row
        // apart.
        for (int i = 1; i <= 40; i++)
            vm.GeneralData.Taxes.Add(new Tax { TypeId = TaxTypeRegistry.VAT, Name = $"НДС {i}", Value = i, FederalBudgetPercent = 100 });
        vm.EditTaxesCommand.Execute(null);
        var dialog = OwnedDialog<TaxesDialog>(window);
        var edit = (TaxesViewModel)dialog.DataContext!;
        var grid = dialog.GetLogicalDescendants().OfType<DataGrid>().Single();

        // Scrolling to the end and back reuses row containers, and each tax must keep its own name
        // and value through that.
        grid.ScrollIntoView(edit.Taxes[^1], null);
        Dispatcher.UIThread.RunJobs();
        grid.ScrollIntoView(edit.Taxes[0], null);
        Dispatcher.UIThread.RunJobs();
        // Skip(8) passes over the document's 8 original taxes.
        Assert.Equal(Enumerable.Range(1, 40).Select(i => $"НДС {i}"), edit.Taxes.Skip(8).Select(t => t.Name));
        Assert.Equal(Enumerable.Range(1, 40).Select(i => i.ToString()), edit.Taxes.Skip(8).Select(t => t.ValueStr));

        // A type the user picks still brings its defaults.
        var combo = grid.GetVisualDescendants().OfType<ComboBox>().First(c => c.DataContext == edit.Taxes[0]);
        combo.Focus();
        // Setting SelectedItem on the focused combo, as a user would, fills in the water name and
        // the 20 % federal share.
        combo.SelectedItem = TaxTypeRegistry.GetById(TaxTypeRegistry.WATER);
        Assert.Equal(("Плата за водный источник", "20"), (edit.Taxes[0].Name, edit.Taxes[0].FederalBudgetPercentStr));
    }

    [AvaloniaFact]
    public void TaxIntervalsRefuseAnInvertedIntervalAndSaveTheEditedOnes()
    {
        var (window, vm) = StartWithDocument();
        // Held from before the edit; its Intervals count at the end shows that the save changed
        // this same tax object.
        var transport = vm.GeneralData.Taxes.Single(t => t.TypeId == TaxTypeRegistry.TRANSPORT);
        vm.EditTaxesCommand.Execute(null);
        var taxesDialog = OwnedDialog<TaxesDialog>(window);
        var taxes = (TaxesViewModel)taxesDialog.DataContext!;
        // The intervals dialog opens for the transport row, found through its Model's type id.
        taxes.EditIntervalsCommand.Execute(taxes.Taxes.Single(t => t.Model.TypeId == TaxTypeRegistry.TRANSPORT));
        var dialog = OwnedDialog<TaxIntervalsDialog>(taxesDialog);
        var edit = (TaxIntervalsViewModel)dialog.DataContext!;

        edit.AddIntervalCommand.Execute(null);
        var added = edit.Intervals[^1];
        added.TaxObjectType = "Автобус";
        added.MinValue = "200";
        // An end of 100 below a start of 200 is refused.
        added.MaxValue = "100";
        added.Rate = "50";
        edit.SaveCommand.Execute(null);
        Assert.Contains("должен быть строго больше начала", ShownError(dialog));

        // ∞ as the end is accepted and saved as decimal.MaxValue.
        added.MaxValue = "∞";
        // Removing the first interval leaves the document's 200–1000 truck band first and the new
        // bus band second.
        edit.RemoveIntervalCommand.Execute(edit.Intervals[0]);
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // The intervals Save runs first and the taxes Save second, before the document is read.
        taxes.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        var saved = vm.GeneralData.Taxes.Single(t => t.TypeId == TaxTypeRegistry.TRANSPORT).Intervals;
        Assert.Equal([("Грузовой автомобиль", 200m, 1000m), ("Автобус", 200m, decimal.MaxValue)],
            saved.Select(i => (i.TaxObjectType, i.MinValue, i.MaxValue)));
        Assert.Equal(2, transport.Intervals.Count);
    }

    [AvaloniaFact]
    public void AssetsOfEveryTypeSaveAndARenameReachesTheProjects()
    {
        var (window, vm) = StartWithDocument();
        var assets = vm.GeneralData.AllAssets;
        vm.EditAssetsCommand.Execute(null);
        var dialog = OwnedDialog<AssetsDialog>(window);
        var edit = (AssetsViewModel)dialog.DataContext!;

        // A rate asset opens its own editor owned by the assets dialog; while Quantity is empty,
        // its Save is refused with a message that names that field.
        edit.AddRateAssetCommand.Execute(null);
        var rateDialog = OwnedDialog<AssetEditDialog>(dialog);
        var rate = rateDialog.ViewModel;
        rate.Name = "Дробилка";
        rate.InitialCost = "3000000";
        rate.TaxBaseValue = "0";
        rate.SaveCommand.Execute(null);
        Assert.Contains("Количество", ShownError(rateDialog));
        rate.Quantity = "1";
        rate.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        edit.AddNonProductionAssetCommand.Execute(null);
        var landDialog = OwnedDialog<AssetEditDialog>(dialog);
        (landDialog.ViewModel.Name, landDialog.ViewModel.Quantity, landDialog.ViewModel.TaxBaseValue) = ("Отвал", "1", "500000");
        // A non-production asset needs only a name, a quantity and a tax base value here.
        landDialog.ViewModel.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        // Renames the first asset, the truck, and sets an 8-year life.
        edit.EditAssetCommand.Execute(edit.Assets[0]);
        var truckDialog = OwnedDialog<AssetEditDialog>(dialog);
        truckDialog.ViewModel.Name = "Самосвал БелАЗ";
        truckDialog.ViewModel.UsefulLife = "8";
        truckDialog.ViewModel.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();
        // Removes the second listed asset; the expected list shows what remains, in order.
        edit.RemoveAssetCommand.Execute(edit.Assets[1]);
        edit.SaveCommand.Execute(null);
        Dispatcher.UIThread.RunJobs();

        // New assets are appended after the existing ones, in the order they were added.
        Assert.Equal(["Самосвал БелАЗ", "Участок", "Дробилка", "Отвал"], assets.Select(a => a.Name));
        Assert.Equal(8, ((LinearDepreciationAsset)assets[0]).UsefulLife);
        var crusher = Assert.IsType<RateDepreciationAsset>(assets[2]);
        Assert.Equal((3000000m, 1), (crusher.InitialCost, crusher.Quantity));
        Assert.IsType<NonProductionAsset>(assets[3]);
        // The project's linear asset list refers to assets by name, so the rename must be carried
        // into it.
        Assert.Equal(["Самосвал БелАЗ"], vm.GeneralData.Projects[0].LinearAssets);
    }
}
