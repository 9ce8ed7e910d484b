/*
 * Editable row wrapping a Tax model. The constructor copies the model into observable properties
 * and turns numbers into text, and ApplyToModel parses the text back into the same model instance.
 * Zero or negative amounts show as empty text, and empty or unparseable text writes 0, so a value
 * of -5 comes back as 0 after one round trip.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI.ViewModels
{
    public partial class TaxRow : ObservableObject
    {
        /// <summary>
        /// This is the instance passed in and exposed through Model; edits reach it only when
        /// ApplyToModel is called.
        /// </summary>
        private readonly Tax _model;

        [ObservableProperty]
        private bool _isFixedValue;

        [ObservableProperty]
        private TaxTypeDescriptor _selectedTaxType;

        [ObservableProperty]
        private string _valueStr = "";

        [ObservableProperty]
        private string _federalBudgetPercentStr = "";

        [ObservableProperty]
        private string _regionalBudgetPercentStr = "";

        [ObservableProperty]
        private string _localBudgetPercentStr = "";

        [ObservableProperty]
        private string _name = "";

        public TaxRow(Tax model)
        {
            _model = model;
            Name = model.Name ?? "";
            IsFixedValue = model.IsFixedValue;
            SelectedTaxType = model.SelectedTaxType;
            ValueStr = model.Value > 0 ? model.Value.ToString() : "";
            FederalBudgetPercentStr = model.FederalBudgetPercent > 0 ? model.FederalBudgetPercent.ToString() : "";
            RegionalBudgetPercentStr = model.RegionalBudgetPercent > 0 ? model.RegionalBudgetPercent.ToString() : "";
            LocalBudgetPercentStr = model.LocalBudgetPercent > 0 ? model.LocalBudgetPercent.ToString() : "";
        }

        public Tax Model => _model;

        public void ApplyToModel()
        {
            _model.SelectedTaxType = SelectedTaxType;
            _model.Name = Name;
            _model.IsFixedValue = IsFixedValue;
            // TryParse, like the ToString in the constructor, uses the current culture, so "1,5"
            // parses as 1.5 only where the comma is the decimal separator.
            _model.Value = decimal.TryParse(ValueStr, out decimal val) ? val : 0m;
            _model.FederalBudgetPercent = decimal.TryParse(FederalBudgetPercentStr, out decimal fed) ? fed : 0m;
            _model.RegionalBudgetPercent = decimal.TryParse(RegionalBudgetPercentStr, out decimal reg) ? reg : 0m;
            _model.LocalBudgetPercent = decimal.TryParse(LocalBudgetPercentStr, out decimal loc) ? loc : 0m;
        }
    }
}
