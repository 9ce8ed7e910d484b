/*
 * Edits one product's market prices in a dialog. The constructor wraps deep clones of the prices
 * in MarketPriceRow objects, so adding, removing or typing changes only those copies. Save stops
 * at the first row whose price fails validation and shows an error. Otherwise it writes each row
 * back into its model and gives the product a new collection before closing with true. Cancel
 * closes with false and leaves the product as it was.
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

namespace Subsoilnomics.UI.ViewModels
{
    public partial class MarketPricesViewModel : ViewModelBase
    {
        private readonly Action<bool> _closeDialog;
        private readonly Window _ownerWindow;
        private readonly ProductType _product;
        private readonly IDialogService _dialogService;

        public ObservableCollection<MarketPriceRow> Prices { get; } = new();

        public MarketPricesViewModel(ProductType product, Window ownerWindow, Action<bool> closeDialog, IDialogService dialogService)
        {
            _closeDialog = closeDialog;
            _ownerWindow = ownerWindow;
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            _product = product;

            // A null price list and a null clone result both fall back to an empty list, so the
            // dialog then opens with no rows.
            var cloned = CloneHelper.DeepClone(product.MarketPrices?.ToList() ?? new List<MarketPrice>()) ?? new List<MarketPrice>();
            foreach (var p in cloned)
                Prices.Add(new MarketPriceRow(p));
        }

        [RelayCommand]
        private void AddPrice() => Prices.Add(new MarketPriceRow(new MarketPrice()) { PriceStr = "" });

        [RelayCommand]
        private void RemovePrice(MarketPriceRow? row)
        {
            if (row != null)
                Prices.Remove(row);
        }

        [RelayCommand]
        private async Task Save()
        {
            // Every row is checked before any model is touched, so a failed save leaves both the
            // rows and the product unchanged.
            for (int i = 0; i < Prices.Count; i++)
            {
                var p = Prices[i];
                var (success, error) = ValidationHelper.ValidateDecimal(p.PriceStr, $"Цена в строке {i + 1}", required: true, notNegative: true);
                if (!success)
                {
                    await ShowErrorDialog(error!);
                    return;
                }
            }
            var result = new ObservableCollection<MarketPrice>();
            foreach (var row in Prices)
                result.Add(row.GetModel());
            // A new collection replaces the old one rather than editing it, and rows removed in
            // the dialog are simply left out.
            _product.MarketPrices = result; // Ссылка на тот же продукт, что в списке продуктов
            _closeDialog(true);
        }

        [RelayCommand]
        private void Cancel() => _closeDialog(false);

        private async Task ShowErrorDialog(string message)
        {
            // Without an owner window no message appears, but Save still returns without closing.
            if (_ownerWindow != null)
            {
                await _dialogService.ShowErrorAsync(_ownerWindow, message, title: "Ошибка ввода");
            }
        }
    }

    public partial class MarketPriceRow : ObservableObject
    {
        private readonly MarketPrice _model;

        public MarketPriceRow(MarketPrice model)
        {
            _model = model;
            // A negative price shows as an empty field; a saved zero shows as "0" and can be saved
            // again.
            _priceStr = model.Price >= 0 ? model.Price.ToString() : "";
            // Null source fields become empty strings, and GetModel writes them back that way.
            _sourceName = model.SourceName ?? "";
            _sourceLink = model.SourceLink ?? "";
        }

        [ObservableProperty] private string _priceStr = "";
        [ObservableProperty] private string _sourceName = "";
        [ObservableProperty] private string _sourceLink = "";

        public MarketPrice GetModel()
        {
            // Text that fails to parse keeps the model's previous price; Save only calls this
            // after every price text has passed validation.
            if (decimal.TryParse(PriceStr, out var p))
                _model.Price = p;
            _model.SourceName = SourceName;
            _model.SourceLink = SourceLink;
            return _model;
        }
    }
}
