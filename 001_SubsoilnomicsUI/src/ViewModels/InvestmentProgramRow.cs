using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Subsoilnomics.UI.ViewModels;

/// <summary>
/// Ячейка: номер года + произвольный текст.
/// </summary>
public partial class StringYearValue : ObservableObject
{
    [ObservableProperty] private int _year;
    /// <summary>
    /// Null marks a year with no text entered; bound cells must accept it.
    /// </summary>
    [ObservableProperty] private string? _value;
}

/// <summary>
/// Строка программы инвестиций: активы + соответствующие значения по годам.
/// </summary>
public class InvestmentProgramRow
{
    public string AssetName { get; set; } = "";
    /// <summary>
    /// The collection is get-only, so bindings see added or removed years. AssetName raises no
    /// change notification when reassigned.
    /// </summary>
    public ObservableCollection<StringYearValue> Years { get; } = new();
}
