using System.Collections.ObjectModel;
using Avalonia.Controls;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

public partial class ProductsDialog : Window
{
    /// <summary>
    /// Dialog over the caller's product collection; the view model receives it with this dialog
    /// as the owner of its nested windows, and the dialog closes with whatever result the view
    /// model passes.
    /// </summary>
    public ProductsDialog(ObservableCollection<ProductType> products, Window owner)
    {
        InitializeComponent();
        // The callback lets the view model close this window and return its result to the caller.
        DataContext = new ProductsViewModel(products, this, result => Close(result), new DialogService());
    }

    // Для XAML Previewer
    public ProductsDialog() { InitializeComponent(); }
}
