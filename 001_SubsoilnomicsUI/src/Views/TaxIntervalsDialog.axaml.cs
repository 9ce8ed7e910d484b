using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

/// <summary>
/// Диалог редактирования интервалов ставок налога.
/// </summary>
public partial class TaxIntervalsDialog : Window
{
    /// <summary>
    /// Конструктор с передачей объекта налога.
    /// </summary>
    public TaxIntervalsDialog(Tax tax)
    {
        InitializeComponent();

        // The view model closes the window through this callback, so its result becomes the value
        // returned by ShowDialog.
        var viewModel = new TaxIntervalsViewModel(
            tax,
            result => Close(result),
            this,
            new DialogService());

        // Row cells reach AvailableTaxObjectTypes and RemoveIntervalCommand through the window's
        // DataContext.
        DataContext = viewModel;
    }

    /// <summary>
    /// Конструктор для XAML-дизайнера.
    /// </summary>
    public TaxIntervalsDialog()
    {
        // No DataContext is set, so the grid and buttons stay unbound.
        InitializeComponent();
    }
}
