using Avalonia.Controls;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

public partial class GeneralDataDialog : Window
{
    /// <summary>
    /// Edits a copy of the general data; ShowDialog returns true when Save passed its checks, and
    /// the caller then takes GeneralDataViewModel.EditableData.
    /// </summary>
    public GeneralDataDialog(GeneralData generalData)
    {
        InitializeComponent();
        DataContext = new GeneralDataViewModel(generalData, result => Close(result), this, new DialogService());
    }

    // Для XAML Previewer
    public GeneralDataDialog() { InitializeComponent(); }
}
