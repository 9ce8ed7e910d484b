/*
 * Edits the list of taxes in a dialog. The constructor deep-clones the given collection into
 * TaxRow wrappers and links each one to a registry descriptor. Edits go through the rows, and
 * ApplyTaxTypeDefaults refills a row when a tax type is picked. Save checks the rows in order,
 * shows the first error and stops; only after all rows pass does it call ApplyToModel on each row
 * and refill the caller's collection with the row models, closing with true. Cancel closes with
 * false and leaves that collection untouched.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Helpers;

namespace Subsoilnomics.UI.ViewModels;

public partial class TaxesViewModel : ViewModelBase
{
    private readonly Action<bool> _closeDialog;

    private readonly Window? _ownerWindow;
    private readonly ObservableCollection<Tax> _originalTaxes;

    private readonly Subsoilnomics.UI.Services.IDialogService _dialogService;

    public TaxesViewModel(ObservableCollection<Tax> taxes, Window? ownerWindow, Action<bool> closeDialog, Subsoilnomics.UI.Services.IDialogService dialogService)
    {
        _closeDialog = closeDialog;
        _ownerWindow = ownerWindow;
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        // The caller's collection object itself is kept so Save can refill it in place.
        _originalTaxes = taxes;

        // Deep clones mean edits, interval edits included, reach the caller's taxes only through
        // Save.
        var clonedTaxes = CloneHelper.DeepClone(taxes.ToList()) ?? new List<Tax>();
        foreach (var t in clonedTaxes)
        {
            var row = new TaxRow(t);
            Taxes.Add(row);
        }

        InitializeSelectedTaxTypes();
    }

    /// <summary>
    ///     Привязываем descriptor по TypeId, если он есть.
    ///     Для старых записей без TypeId — пытаемся найти по имени.
    /// </summary>
    private void InitializeSelectedTaxTypes()
    {
        foreach (var row in Taxes)
        {
            TaxTypeDescriptor? descriptor = null;

            // Lookup goes by TypeId first; when that is empty or finds nothing, a case-insensitive
            // match on the display name is tried.
            if (!string.IsNullOrEmpty(row.Model.TypeId)) descriptor = TaxTypeRegistry.GetById(row.Model.TypeId);

            if (descriptor == null && !string.IsNullOrEmpty(row.Model.Name))
                descriptor = TaxTypeRegistry.All.FirstOrDefault(t =>
                    t.DisplayName.Equals(row.Model.Name, StringComparison.OrdinalIgnoreCase));

            if (descriptor != null)
            {
                row.SelectedTaxType = descriptor;

                // An Id found by name is written into the cloned model only, and reaches the
                // caller's list when Save runs.
                if (string.IsNullOrEmpty(row.Model.TypeId)) row.Model.TypeId = descriptor.Id;
            }
        }
    }

    public IReadOnlyList<TaxTypeDescriptor> AllowedTaxTypes => TaxTypeRegistry.All;
    public ObservableCollection<TaxRow> Taxes { get; } = new();

    /// <summary>
    ///     Применяет предустановленные значения из дескриптора к строке.
    ///     Для транспортного налога: дополнительно заполняет тарифную сетку.
    /// </summary>
    public void ApplyTaxTypeDefaults(TaxRow row, TaxTypeDescriptor descriptor)
    {
        if (descriptor == null || row == null)
        {
            return;
        }

        row.SelectedTaxType = descriptor;
        // Обновляем отображаемые строковые поля, чтобы View увидел изменения
        row.Name = descriptor.DisplayName;
        // Установка процентов из дескриптора через строковые поля
        row.FederalBudgetPercentStr = descriptor.FederalPercent > 0 ? descriptor.FederalPercent.ToString() : "";
        row.RegionalBudgetPercentStr = descriptor.RegionalPercent > 0 ? descriptor.RegionalPercent.ToString() : "";
        row.LocalBudgetPercentStr = descriptor.LocalPercent > 0 ? descriptor.LocalPercent.ToString() : "";

        // Для транспортного — подставляем предустановленные интервалы
        if (descriptor.Id == "TRANSPORT")
            row.Model.Intervals = TaxTypeRegistry.GetDefaultTransportIntervals();
        else
            // Очищаем интервалы для нетранспортных
            row.Model.Intervals = new ObservableCollection<TaxInterval>();
    }

    [RelayCommand]
    private void AddTax()
    {
        var newTax = new Tax
        {
            TypeId = "",
            Name = "",
            FederalBudgetPercent = 0,
            RegionalBudgetPercent = 0,
            LocalBudgetPercent = 0,
            IsFixedValue = false,
            Value = 0,
            SelectedTaxType = null!
        };
        // The new row has no name, so Save rejects it until one is entered.
        Taxes.Add(new TaxRow(newTax));
    }

    [RelayCommand]
    private void RemoveTax(TaxRow? row)
    {
        if (row != null) Taxes.Remove(row);
    }

    [RelayCommand]
    private async Task EditIntervals(TaxRow? row)
    {
        if (row == null) return;
        // The interval dialog receives row.Model, the cloned tax, not the caller's object.
        var dialog = new Views.TaxIntervalsDialog(row.Model);
        await dialog.ShowDialog(_ownerWindow!);
    }

    [RelayCommand]
    private async Task Save()
    {
        // Rows are checked in order, the first failure stops the save, and messages use 1-based
        // row numbers.
        for (var i = 0; i < Taxes.Count; i++)
        {
            var t = Taxes[i];

            // Для всех налогов: имя
            if (string.IsNullOrWhiteSpace(t.Name))
            {
                await ShowErrorDialog($"Строка {i + 1}: Наименование налога не может быть пустым.");
                return;
            }

            // Валидация значений
            var valCheck = ValidationHelper.ValidateDecimal(t.ValueStr, $"Значение налога в строке {i + 1}");
            if (!valCheck.isValid)
            {
                await ShowErrorDialog(valCheck.error);
                return;
            }

            var fedCheck = ValidationHelper.ValidateDecimal(t.FederalBudgetPercentStr, $"Федеральный бюджет % в строке {i + 1}");
            if (!fedCheck.isValid)
            {
                await ShowErrorDialog(fedCheck.error);
                return;
            }

            var regCheck = ValidationHelper.ValidateDecimal(t.RegionalBudgetPercentStr, $"Региональный бюджет % в строке {i + 1}");
            if (!regCheck.isValid)
            {
                await ShowErrorDialog(regCheck.error);
                return;
            }

            var locCheck = ValidationHelper.ValidateDecimal(t.LocalBudgetPercentStr, $"Местный бюджет % в строке {i + 1}");
            if (!locCheck.isValid)
            {
                await ShowErrorDialog(locCheck.error);
                return;
            }

            // ОПО: пропускаем проверку суммы процентов
            bool isOpo = t.Model.TypeId.Equals("OPO_INSURANCE", StringComparison.OrdinalIgnoreCase)
                         || t.Name.Contains("Страхование ОПО", StringComparison.OrdinalIgnoreCase);

            if (!isOpo)
            {
                // Проверка суммы процентов: должно быть ровно 100%
                var fedStr = t.FederalBudgetPercentStr;
                var regStr = t.RegionalBudgetPercentStr;
                var locStr = t.LocalBudgetPercentStr;

                // Example: 40, 60 and blank give a sum of 100 and pass, while 40 and 50 give 90
                // and fail. Unparsable fields count as 0, and any sum within 0.01 of 100 passes.
                decimal fed = decimal.TryParse(fedStr, out var f) ? f : 0;
                decimal reg = decimal.TryParse(regStr, out var r) ? r : 0;
                decimal loc = decimal.TryParse(locStr, out var l) ? l : 0;

                var sum = fed + reg + loc;
                if (Math.Abs(sum - 100m) > 0.01m)
                {
                    await ShowErrorDialog($"Налог '{t.Name}': Сумма процентов отчислений (ФБ + РБ + МБ) должна быть равна 100%.\nТекущая сумма: {sum}%");
                    return;
                }
            }
        }

        // Models are written only after every row has passed, so a failed save leaves the caller's
        // list untouched.
        foreach (var row in Taxes)
        {
            row.ApplyToModel();
        }

        // Clearing and re-adding keeps the same collection instance, so its observers see the
        // change; removed rows drop out and new ones appear in grid order.
        _originalTaxes.Clear();
        foreach (var row in Taxes) _originalTaxes.Add(row.Model);

        _closeDialog(true);
    }

    [RelayCommand]
    private void Cancel()
    {
        _closeDialog(false);
    }

    private async Task ShowErrorDialog(string message)
    {
        // Without an owner window the error is not shown, yet Save still stops.
        if (_ownerWindow != null) await _dialogService.ShowErrorAsync(_ownerWindow, message, "Ошибка ввода");
    }
}
