/*
 * Avalonia window for editing a collection of assets: its view model gets the general data, the
 * collection, this window and a callback, and closes the window with that callback's result.
 */
using Avalonia.Controls;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.ViewModels;
using System.Collections.ObjectModel;

namespace Subsoilnomics.UI.Views
{
    public partial class AssetsDialog : Window
    {
        public AssetsDialog(GeneralData generalData, ObservableCollection<Asset> assets, Window owner)
        {
            InitializeComponent();
            DataContext = new AssetsViewModel(generalData, assets, this, result =>
            {
                // Close with a value completes a ShowDialog call awaiting this window, handing it
                // the result.
                Close(result);
            });
        }

        // Для конструктора без параметров (не используется, но нужен для XAML)
        public AssetsDialog() { InitializeComponent(); }
    }
}
