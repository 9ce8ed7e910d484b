using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Subsoilnomics.UI.ViewModels;

/// <summary>
/// Одна ячейка-год: номер года + суммы.
/// </summary>
public partial class YearValue : ObservableObject
{
    [ObservableProperty] private int _year;
    /// <summary>
    /// The generator turns these fields into Year and Value properties that raise PropertyChanged,
    /// so an edited amount reaches every bound table.
    /// </summary>
    [ObservableProperty] private decimal _value;
}

/// <summary>
/// Строка календаря продукции: продукция + годовые объёмы/цены.
/// </summary>
public class ProductCalendarRow
{
    public string ProductName { get; set; } = "";
    /// <summary>
    /// The collection is never replaced, only filled; bindings see added or removed years.
    /// ProductName itself raises no change notification.
    /// </summary>
    public ObservableCollection<YearValue> Years { get; } = new();
}
