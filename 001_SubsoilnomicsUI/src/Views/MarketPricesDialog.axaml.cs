/*
 * Builds a window whose view model, made for one product, closes the window with its result
 * through a passed callback.
 */
using Avalonia.Data;
using Avalonia.Controls;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.ViewModels;
using Subsoilnomics.UI.Services;

namespace Subsoilnomics.UI.Views;

public partial class MarketPricesDialog : Window
{
    public MarketPricesDialog(ProductType product, Window owner)
    {
        InitializeComponent();
        DataContext = new MarketPricesViewModel(product, owner, result => Close(result), new DialogService());
    }

    /// <summary>
    /// This constructor sets no DataContext, so bindings have no view model.
    /// </summary>
    public MarketPricesDialog() { InitializeComponent(); }
}
