using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Text.Json.Serialization;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Отдельный вид налога / платежа в блоке «Налоги и отчисления».
    /// </summary>
    public partial class Tax : ObservableObject
    {
        /// <summary>
        /// ID типа налога (например, "VAT").
        /// Сопоставляется с TaxTypeRegistry при выполнении расчётов.
        /// </summary>
        [ObservableProperty]
        private string typeId = string.Empty;

        /// <summary>
        /// Выбранный тип из списка (в форме — одно значение, без дублей с <see cref="TypeId"/> / <see cref="Name"/>).
        /// </summary>
        [ObservableProperty]
        [property: JsonIgnore]
        private TaxTypeDescriptor? selectedTaxType;

        /// <summary>
        /// True only when the collection exists and holds at least one band; a null Intervals
        /// counts as no bands, so it is safe to call before intervals are assigned.
        /// </summary>
        [JsonIgnore]
        public bool HasIntervals => Intervals is { Count: > 0 };

        partial void OnSelectedTaxTypeChanged(TaxTypeDescriptor? value)
        {
            // Clearing the selection leaves TypeId, Name and the budget shares as they were, so a
            // deselect never wipes entered data.
            if (value is null) return;

            // Overwrites the name and all three budget shares with the descriptor defaults, so any
            // shares the user entered earlier are lost on every change of type.
            TypeId = value.Id;
            Name = value.DisplayName;
            FederalBudgetPercent = value.FederalPercent;
            RegionalBudgetPercent = value.RegionalPercent;
            LocalBudgetPercent = value.LocalPercent;
        }

        /// <summary>
        /// Отображаемое название (наследуется от выбранного типа).
        /// </summary>
        [ObservableProperty]
        private string name = string.Empty;

        /// <summary>
        /// true — фиксированная величина (Value),
        /// false — зависит от объёма производства.
        /// </summary>
        [ObservableProperty]
        private bool isFixedValue;

        /// <summary>
        /// Фиксированная величина (₽/год). Только когда IsFixedValue = true.
        /// </summary>
        [ObservableProperty]
        private decimal value;

        /// <summary>
        /// Интервалы для расчёта по ставкам. Только когда IsFixedValue = false.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<TaxInterval> intervals;

        /// <summary>
        /// Федеральный бюджет, %
        /// </summary>
        [ObservableProperty]
        private decimal federalBudgetPercent;

        /// <summary>
        /// Региональный бюджет, %
        /// </summary>
        [ObservableProperty]
        private decimal regionalBudgetPercent;

        /// <summary>
        /// Местный бюджет, %
        /// </summary>
        [ObservableProperty]
        private decimal localBudgetPercent;
    }
}
