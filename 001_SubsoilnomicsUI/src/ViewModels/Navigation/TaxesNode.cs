using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI.ViewModels.Navigation;

public partial class TaxesNode(ObservableCollection<Tax> taxes) : NavigationNode("taxes", "Налоги", Symbol.Receipt)
{
    public ObservableCollection<Tax> Taxes { get; } = taxes;

    /// <summary>
    /// «Добавить по умолчанию»: every type included by default that the list does not hold yet, with
    /// its name, default value and budget shares; the transport tax with the default intervals.
    /// </summary>
    [RelayCommand]
    private void AddDefaultTaxes()
    {
        foreach (var type in TaxTypeRegistry.All.Where(t => t.IsIncludedByDefault))
        {
            if (Taxes.Any(t => string.Equals(t.TypeId, type.Id, StringComparison.OrdinalIgnoreCase))) continue;
            Taxes.Add(new Tax
            {
                SelectedTaxType = type,
                Value = type.DefaultValue,
                Intervals = type.Id == TaxTypeRegistry.TRANSPORT ? TaxTypeRegistry.GetDefaultTransportIntervals() : []
            });
        }
    }
}
