/*
 * Edits a list of products in a dialog and commits the result to the caller's collection only on
 * Save. The constructor deep-clones the list and wraps each clone in a ProductRow, and the nested
 * price dialog writes straight into a row's cloned model. Save validates every row first, then
 * trims names and copies row fields into the models. It then refills the caller's collection with
 * those models and closes with true. Cancel closes with false and discards all edits, including
 * price edits.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Helpers;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.Views;

namespace Subsoilnomics.UI.ViewModels
{
    public partial class ProductsViewModel : ViewModelBase
    {
        private readonly Action<bool> _closeDialog;
        private readonly Window _ownerWindow;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// The caller's own collection, modified only in Save, where it is cleared and refilled.
        /// </summary>
        private readonly ObservableCollection<ProductType> _originalProducts;

        public ObservableCollection<ProductRow> Products { get; } = new();

        public ProductsViewModel(ObservableCollection<ProductType> products, Window ownerWindow, Action<bool> closeDialog, IDialogService dialogService)
        {
            _closeDialog = closeDialog;
            _ownerWindow = ownerWindow;
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _originalProducts = products;
            // Working on clones keeps the caller's products untouched until Save succeeds.
            var cloned = CloneHelper.DeepClone(products.ToList()) ?? new List<ProductType>();
            foreach (var p in cloned)
                Products.Add(new ProductRow(p));
        }

        [RelayCommand]
        private void AddProduct()
        {
            Products.Add(new ProductRow(new ProductType
            {
                Name = "Новая товарная продукция",
                MarketPrices = new ObservableCollection<MarketPrice>(),
                PlanPrice = null
            }));
        }

        [RelayCommand]
        private async Task EditMarketPrices(ProductRow? row)
        {
            if (row == null) return;
            // The price dialog gets the row's cloned model, so prices saved there reach the caller
            // only if this dialog is saved too.
            var dialog = new MarketPricesDialog(row.Model, _ownerWindow);
            await dialog.ShowDialog(_ownerWindow);
        }

        [RelayCommand]
        private void RemoveProduct(ProductRow? row)
        {
            if (row != null)
                Products.Remove(row);
        }

        [RelayCommand]
        private async Task Save()
        {
            for (int i = 0; i < Products.Count; i++)
            {
                var p = Products[i];
                // A name made only of spaces trims to empty and is rejected.
                if (string.IsNullOrEmpty(p.Name.Trim()))
                {
                    await ShowErrorDialog($"Строка {i + 1}: Наименование товарной продукции не может быть пустым.");
                    return;
                }
                // The plan price is optional and may be negative, unlike market prices.
                var (success, error) = ValidationHelper.ValidateDecimal(
                    p.PlanPriceStr,
                    $"Цена для расчёта в строке {i + 1}",
                    required: false,
                    notNegative: false);
                if (!success) 
                { 
                    await ShowErrorDialog(error!); 
                    return; 
                }
            }
            // Reached only when every row is valid, so no model changes on a failed save.
            foreach (var row in Products)
            {
                row.Name = row.Name.Trim();
                row.ApplyToModel();
            }
            // Clearing and refilling keeps the same collection instance, so anything bound to it
            // sees the new list. Removed rows drop out, and the caller now holds the cloned
            // instances.
            _originalProducts.Clear();
            foreach (var r in Products)
                _originalProducts.Add(r.Model);
            _closeDialog(true);
        }

        [RelayCommand]
        private void Cancel() => _closeDialog(false);

        private async Task ShowErrorDialog(string message)
        {
            if (_ownerWindow != null)
            {
                await _dialogService.ShowErrorAsync(_ownerWindow, message, title: "Ошибка ввода");
            }
        }
    }

    public partial class ProductRow : ObservableObject
    {
        private readonly ProductType _model;

        public ProductRow(ProductType model)
        {
            _model = model;
            // A null name becomes an empty string, so Save can trim Name without a null check.
            _name = model.Name ?? "";
            _gostOrTuName = model.GostOrTuName ?? "";
            // Shown with every stored decimal, so saving without editing keeps the value.
            _planPriceStr = _model.PlanPrice.HasValue ? _model.PlanPrice.Value.ToString() : "";
        }

        [ObservableProperty] private string _name = "";
        [ObservableProperty] private string _gostOrTuName = "";
        [ObservableProperty] private string _planPriceStr = "";

        public ProductType Model => _model;

        public void ApplyToModel()
        {
            _model.Name = Name;
            _model.GostOrTuName = GostOrTuName;
            // Blank or whitespace text clears the plan price to null; text that fails to parse
            // leaves the previous value.
            if (string.IsNullOrWhiteSpace(PlanPriceStr))
                _model.PlanPrice = null;
            else if (decimal.TryParse(PlanPriceStr, out var pp))
                _model.PlanPrice = pp;
        }
    }
}
