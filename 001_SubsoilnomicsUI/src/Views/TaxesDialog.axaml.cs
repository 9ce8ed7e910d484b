using Avalonia.Controls;
using Avalonia.Interactivity;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;
using System.Collections.ObjectModel;

namespace Subsoilnomics.UI.Views;

public partial class TaxesDialog : Window
{
    private bool _isInitializing = true;

    public TaxesDialog(ObservableCollection<Subsoilnomics.Models.Input.Tax> taxes, Window owner)
    {
        InitializeComponent();
        DataContext = new TaxesViewModel(taxes, this, result => Close(result), new DialogService());
        // Only after Loaded do selection changes count as user edits.
        Loaded += (s, e) => _isInitializing = false;
    }

    /// <summary>
    /// Parameterless constructor for the designer; it sets no view model.
    /// </summary>
    public TaxesDialog()
    {
        InitializeComponent();
        Loaded += (s, e) => _isInitializing = false;
    }

    private void TaxTypeComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged also fires while the grid binds each row's combo box, before Loaded,
        // and when scrolling hands a recycled combo box to another tax; only a pick in an open or
        // focused combo box applies type defaults, so existing rows keep their values.
        if (_isInitializing) return;

        if (sender is ComboBox cb && (cb.IsDropDownOpen || cb.IsKeyboardFocusWithin) &&
            cb.DataContext is TaxRow tax &&
            cb.SelectedItem is TaxTypeDescriptor desc &&
            DataContext is TaxesViewModel vm)
        {
            vm.ApplyTaxTypeDefaults(tax, desc);
        }
    }
}
