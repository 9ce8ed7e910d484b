/*
 * Wraps one TaxInterval as editable text fields for one grid row. The constructor formats the
 * interval's numbers as strings, the user edits those strings, and ApplyToInterval parses them
 * back into the same interval object, which Interval exposes once edits are done.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI.ViewModels;

/// <summary>
/// Строка таблицы тарифной сетки транспортного налога.
/// </summary>
public partial class TaxIntervalRow : ObservableObject
{
    private readonly TaxInterval _interval;

    [ObservableProperty] private string _minValue = "";
    [ObservableProperty] private string _maxValue = "";
    [ObservableProperty] private string _rate = "";
    [ObservableProperty] private string _taxObjectType = "";

    public TaxIntervalRow(TaxInterval interval)
    {
        _interval = interval;
        _minValue = interval.MinValue >= 0 ? interval.MinValue.ToString() : "";
        // decimal.MaxValue marks an open upper bound and is shown as the ∞ sign; ApplyToInterval
        // turns ∞ or blank back into decimal.MaxValue.
        _maxValue = interval.MaxValue == decimal.MaxValue ? "∞" : interval.MaxValue.ToString();
        _rate = interval.Rate >= 0 ? interval.Rate.ToString() : "";
        _taxObjectType = interval.TaxObjectType ?? "";
    }

    public TaxInterval Interval => _interval;

    public void ApplyToInterval()
    {
        // Text that is neither a number nor blank leaves the old MinValue in place; blank resets
        // it to 0. Rate behaves the same way, except that blank also keeps the old value.
        if (decimal.TryParse(MinValue, out var min))
            _interval.MinValue = min;
        else if (string.IsNullOrWhiteSpace(MinValue))
            _interval.MinValue = 0;

        var maxVal = MaxValue.Trim();

        if (maxVal == "∞" || string.IsNullOrWhiteSpace(maxVal))
            _interval.MaxValue = decimal.MaxValue;
        else if (decimal.TryParse(maxVal, out var max))
            _interval.MaxValue = max;

        if (decimal.TryParse(Rate, out var rate))
            _interval.Rate = rate;

        _interval.TaxObjectType = TaxObjectType;
    }
}
