/*
 * Edits the interval grid of one Tax in a dialog. The constructor deep-clones the tax's intervals,
 * or for a transport tax without any the registry defaults, and wraps each clone in a
 * TaxIntervalRow, so edits touch only copies. Save checks every row, shows the first error and
 * stops; only then does it write the row texts into the clones and replace the tax's Intervals
 * with them before closing with true. Cancel closes with false and leaves the tax as it was.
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

public partial class TaxIntervalsViewModel : ViewModelBase
{
    private readonly Window? _ownerWindow;
    private readonly Subsoilnomics.UI.Services.IDialogService _dialogService;
    private readonly Action<bool> _closeDialog;
    private readonly Tax _tax;

    /// <summary>
    /// Варианты типов объектов в зависимости от вида налога.
    /// </summary>
    public IReadOnlyList<string> AvailableTaxObjectTypes =>
        _tax.TypeId?.Equals("TRANSPORT", StringComparison.OrdinalIgnoreCase) == true
            ? TaxTypeRegistry.TransportTaxObjectTypes
            : TaxTypeRegistry.StandardTaxObjectTypes;

    public ObservableCollection<TaxIntervalRow> Intervals { get; } = new();

    public TaxIntervalsViewModel(Tax tax, Action<bool> closeDialog, Window? ownerWindow, Subsoilnomics.UI.Services.IDialogService dialogService)
    {
        _ownerWindow = ownerWindow;
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        _closeDialog = closeDialog ?? throw new ArgumentNullException(nameof(closeDialog));
        _tax = tax ?? throw new ArgumentNullException(nameof(tax));

        bool isTransport = _tax.TypeId?.Equals("TRANSPORT", StringComparison.OrdinalIgnoreCase) == true;
        // A null Intervals gets defaults only for transport; any other type starts with an empty
        // grid.
        IEnumerable<TaxInterval> sourceIntervals = _tax.Intervals ?? (isTransport
            ? TaxTypeRegistry.GetDefaultTransportIntervals()
            : new ObservableCollection<TaxInterval>());

        // Working on clones keeps the tax's own intervals unchanged if the dialog is cancelled; a
        // null clone result gives an empty grid.
        var clonedIntervals = CloneHelper.DeepClone(sourceIntervals.ToList()) ?? new List<TaxInterval>();
        foreach (var interval in clonedIntervals)
        {
            var row = new TaxIntervalRow(interval);
            // Для транспортного: сопоставляем TaxObjectType с одним из предустановленных вариантов
            if (isTransport)
            {
                // Replaces the text the row constructor copied, so the shown object type matches
                // an entry of the transport choice list.
                row.TaxObjectType = GetBestMatchTransportType(interval);
            }
            Intervals.Add(row);
        }
    }

    /// <summary>
    /// Подбор наиболее подходящего Транспортного варианта для простой отрисовки
    /// </summary>
    private string GetBestMatchTransportType(TaxInterval interval)
    {
        // Resolution order: a blank type gets the first listed option, and a listed value is kept
        // as is. Next, an interval whose MinValue and MaxValue both equal a registry default takes
        // that default's type. Then a keyword match on "Легковой", "Грузовой" or "Самоходное"
        // picks the first option containing it. Otherwise the stored text is returned.
        if (string.IsNullOrWhiteSpace(interval.TaxObjectType))
            return AvailableTaxObjectTypes.FirstOrDefault() ?? "";

        if (AvailableTaxObjectTypes.Contains(interval.TaxObjectType))
            return interval.TaxObjectType;

        // Попытка сопоставить по границам интервала стандартных дефолтов
        var defaultMatch = TaxTypeRegistry.DefaultTransportIntervals.FirstOrDefault(def =>
            def.MinValue == interval.MinValue && def.MaxValue == interval.MaxValue);

        if (defaultMatch != null)
            return defaultMatch.TaxObjectType;

        // Фоллбэк через контейнс
        if (interval.TaxObjectType.Contains("Легковой", StringComparison.OrdinalIgnoreCase))
            return AvailableTaxObjectTypes.FirstOrDefault(t => t.Contains("Легковой")) ?? interval.TaxObjectType;
        if (interval.TaxObjectType.Contains("Грузовой", StringComparison.OrdinalIgnoreCase))
            return AvailableTaxObjectTypes.FirstOrDefault(t => t.Contains("Грузовой")) ?? interval.TaxObjectType;
        if (interval.TaxObjectType.Contains("Самоходное", StringComparison.OrdinalIgnoreCase))
            return AvailableTaxObjectTypes.FirstOrDefault(t => t.Contains("Самоходное")) ?? interval.TaxObjectType;

        return interval.TaxObjectType;
    }

    [RelayCommand]
    private void AddInterval()
    {
        // MaxValue 0 is shown as "0", not ∞, so with MinValue 0 the new row fails Save's
        // end-after-start check until edited.
        var newInterval = new TaxInterval
        {
            MinValue = 0,
            MaxValue = 0,
            Rate = 0,
            TaxObjectType = AvailableTaxObjectTypes.FirstOrDefault() ?? ""
        };
        Intervals.Add(new TaxIntervalRow(newInterval));
    }

    [RelayCommand]
    private void RemoveInterval(TaxIntervalRow? row)
    {
        if (row != null) Intervals.Remove(row);
    }

    [RelayCommand]
    private async Task Save()
    {
        // Валидация перед сохранением — без игнорирования ошибок
        foreach (var row in Intervals)
        {
            // Обязательный тип объекта
            if (string.IsNullOrWhiteSpace(row.TaxObjectType))
            {
                await ShowErrorDialog("Тип объекта налогообложения не может быть пустым.");
                return;
            }

            // Числовые поля
            var minCheck = ValidationHelper.ValidateDecimal(row.MinValue, "Начало интервала");
            if (!minCheck.isValid)
            {
                await ShowErrorDialog(minCheck.error);
                return;
            }

            var maxStr = row.MaxValue.Trim();
            // An empty or ∞ end means an open interval, so it is not checked as a number.
            if (maxStr != "∞" && !string.IsNullOrWhiteSpace(maxStr))
            {
                var maxCheck = ValidationHelper.ValidateDecimal(row.MaxValue, "Конец интервала");
                if (!maxCheck.isValid)
                {
                    await ShowErrorDialog(maxCheck.error);
                    return;
                }
            }

            var rateCheck = ValidationHelper.ValidateDecimal(row.Rate, "Ставка налога");
            if (!rateCheck.isValid)
            {
                await ShowErrorDialog(rateCheck.error);
                return;
            }

            // Интервал: конец должен быть строго больше начала (кроме ∞)
            if (decimal.TryParse(row.MinValue, out var minVal))
            {
                decimal maxVal;
                if (maxStr == "∞" || string.IsNullOrWhiteSpace(maxStr))
                    maxVal = decimal.MaxValue;
                else if (!decimal.TryParse(maxStr, out maxVal))
                    maxVal = 0;

                if (maxVal != decimal.MaxValue && maxVal <= minVal)
                {
                    await ShowErrorDialog($"Конец интервала ({maxVal}) должен быть строго больше начала ({minVal}).");
                    return;
                }
            }
        }

        // Writing back starts only after every row has passed, so a failed save leaves all clones
        // as they were loaded.
        foreach (var row in Intervals)
        {
            row.ApplyToInterval();
        }

        // A new collection holds exactly the rows left after adds and removals, in grid order.
        _tax.Intervals = new ObservableCollection<TaxInterval>(Intervals.Select(r => r.Interval));
        _closeDialog(true);
    }

    private async Task ShowErrorDialog(string message)
    {
        // Without an owner window no message appears, yet Save still returns without saving.
        if (_ownerWindow != null && _dialogService != null)
        {
            await _dialogService.ShowErrorAsync(_ownerWindow, message, "Ошибка ввода");
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        _closeDialog(false);
    }
}
