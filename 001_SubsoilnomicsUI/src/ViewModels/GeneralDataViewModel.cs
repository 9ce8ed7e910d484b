/*
 * Backs a modal dialog that edits project-wide general settings: reserve and loss figures, scales,
 * unit labels and table style. The constructor takes the object returned by CloneHelper.DeepClone
 * and turns its numbers into text fields. The user edits those text fields through the generated
 * observable properties. Save runs every field validator and reports the first failure. It then
 * parses the strings back onto EditableData and range-checks four percentage values before closing
 * with true. Cancel closes with false, and the caller reads the edited values from EditableData.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Helpers;
using Subsoilnomics.UI.Services;
using Avalonia.Controls;
using System.Threading.Tasks;

namespace Subsoilnomics.UI.ViewModels
{
    public partial class GeneralDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Callback that ends the dialog: true after a successful Save, false from Cancel. It is
        /// invoked with ?., so a null callback turns both commands into no-ops.
        /// </summary>
        private readonly Action<bool>? _closeDialog;
        /// <summary>
        /// Parent window for error popups; when it is null, ShowErrorDialog shows nothing.
        /// </summary>
        private readonly Window? _ownerWindow;
        /// <summary>
        /// Required: the constructor throws when it is null, so ShowErrorDialog never calls through
        /// a null service.
        /// </summary>
        private readonly IDialogService _dialogService;
        
        /// <summary>
        /// Save writes into this object and the caller reads it afterwards. The constructor makes
        /// its TableStyle non-null, and Save relies on that when writing the font and line
        /// settings.
        /// </summary>
        public GeneralData EditableData { get; }

        /// <summary>
        /// Each numeric setting is held as a string, so partial or invalid input can stay in the
        /// field until Save. The toolkit generates a public property with change notification from
        /// each field, such as FirstYear.
        /// </summary>
        [ObservableProperty] private string _firstYear = "";
        [ObservableProperty] private string _calculationHorizon = "";
        [ObservableProperty] private string _operationPeriod = "";
        [ObservableProperty] private string _discountRate = "";
        [ObservableProperty] private string _balanceReserves = "";
        [ObservableProperty] private string _commonLosses = "";
        [ObservableProperty] private string _commonLossesPercent = "";
        [ObservableProperty] private string _repayableReserves = "";
        [ObservableProperty] private string _operationalLosses = "";
        [ObservableProperty] private string _operationalLossesPercent = "";
        [ObservableProperty] private string _industrialReserves = "";
        [ObservableProperty] private string _dilution = "";
        [ObservableProperty] private string _dilutionPercent = "";
        [ObservableProperty] private string _operationalReserves = "";
        [ObservableProperty] private string _grade = "";
        [ObservableProperty] private string _strippingRatio = "";
        [ObservableProperty] private string _productionCapacity = "";
        [ObservableProperty] private string _miningMass = "";
        [ObservableProperty] private string _maxCapacityReduction = "";
        [ObservableProperty] private string _extractionScale = "";
        [ObservableProperty] private string _productScale = "";
        [ObservableProperty] private string _costScale = "";
        [ObservableProperty] private string _decimalPlaces = "";
        /// <summary>
        /// Unit labels are free text. Save copies them unchanged and runs no validation on them, so
        /// any typed string is stored.
        /// </summary>
        [ObservableProperty] private string _extractionUnscaledUnit = "";
        [ObservableProperty] private string _extractionUnit = "";
        [ObservableProperty] private string _productUnscaledUnit = "";
        [ObservableProperty] private string _productUnit = "";
        [ObservableProperty] private string _costUnscaledUnit = "";
        [ObservableProperty] private string _costUnit = "";
        /// <summary>
        /// Font family is never validated. Font size and line thickness go through the decimal
        /// checks like the other numbers.
        /// </summary>
        [ObservableProperty] private string _fontFamily = "";
        [ObservableProperty] private string _fontSize = "";
        [ObservableProperty] private string _lineThickness = "";

        /// <summary>
        /// Fixed lists exposed for binding as choices for the matching text fields. Save does not
        /// check the font or unit fields against them, so values outside these lists are stored
        /// too.
        /// </summary>
        public IReadOnlyList<string> FontFamilySuggestions { get; } =
            new List<string>
            {
                "Times New Roman", "Arial", "Calibri"
            };

        public IReadOnlyList<string> ExtractionUnscaledUnitSuggestions { get; } =
            new List<string> { "м³", "т", "кг", "г" };

        public IReadOnlyList<string> ExtractionUnitSuggestions { get; } =
            new List<string> { "тыс. м³", "млн м³", "тыс. т", "млн т" };

        public IReadOnlyList<string> ProductUnscaledUnitSuggestions { get; } =
            new List<string> { "м³", "т", "кг", "г" };

        public IReadOnlyList<string> ProductUnitSuggestions { get; } =
            new List<string> { "тыс. м³", "млн м³", "тыс. т", "млн т" };

        public IReadOnlyList<string> CostUnscaledUnitSuggestions { get; } =
            new List<string> { "руб.", "CNY", "USD", "EUR" };

        /// <summary>
        /// The USD and EUR entries have two scaled forms each, while rubles and CNY have three.
        /// </summary>
        public IReadOnlyList<string> CostUnitSuggestions { get; } =
            new List<string>
            {
                "тыс. руб.", "млн руб.", "млрд руб.",
                "тыс. CNY", "млн CNY", "млрд CNY",
                "тыс. USD", "млн USD",
                "тыс. EUR", "млн EUR"
            };

        public GeneralDataViewModel(GeneralData originalData, Action<bool> closeDialog, Window ownerWindow, IDialogService dialogService)
        {
            _closeDialog = closeDialog;
            _ownerWindow = ownerWindow;
            // Fails fast here, before any field is filled.
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            // originalData is only passed to the helper. Edits go to the returned object, or to a
            // fresh GeneralData when the helper gives null.
            EditableData = CloneHelper.DeepClone(originalData) ?? new GeneralData();
            // Guarantees that TableStyle exists, so the font and line assignments below and in
            // Save can dereference it.
            if (EditableData.TableStyle == null) EditableData.TableStyle = new TableStyle();

            // Backing fields are set directly, which bypasses the generated setters, so no change
            // notifications fire during construction. Zero or negative numbers become an empty
            // string: a stored FirstYear of 0 shows as a blank box rather than "0".
            _firstYear = EditableData.FirstYear > 0 ? EditableData.FirstYear.ToString() : "";
            _calculationHorizon = EditableData.CalculationHorizon > 0 ? EditableData.CalculationHorizon.ToString() : "";
            _operationPeriod = EditableData.OperationPeriod > 0 ? EditableData.OperationPeriod.ToString() : "";
            // ToString uses the current culture, the same culture decimal.TryParse reads in Save,
            // so a value such as 12.5 round-trips with that culture's decimal separator.
            _discountRate = EditableData.DiscountRate > 0 ? EditableData.DiscountRate.ToString() : "";
            _balanceReserves = EditableData.BalanceReserves > 0 ? EditableData.BalanceReserves.ToString() : "";
            _commonLosses = EditableData.CommonLosses > 0 ? EditableData.CommonLosses.ToString() : "";
            _commonLossesPercent = EditableData.CommonLossesPercent > 0 ? EditableData.CommonLossesPercent.ToString() : "";
            _repayableReserves = EditableData.RepayableReserves > 0 ? EditableData.RepayableReserves.ToString() : "";
            _operationalLosses = EditableData.OperationalLosses > 0 ? EditableData.OperationalLosses.ToString() : "";
            _operationalLossesPercent = EditableData.OperationalLossesPercent > 0 ? EditableData.OperationalLossesPercent.ToString() : "";
            _industrialReserves = EditableData.IndustrialReserves > 0 ? EditableData.IndustrialReserves.ToString() : "";
            _dilution = EditableData.Dilution > 0 ? EditableData.Dilution.ToString() : "";
            _dilutionPercent = EditableData.DilutionPercent > 0 ? EditableData.DilutionPercent.ToString() : "";
            _operationalReserves = EditableData.OperationalReserves > 0 ? EditableData.OperationalReserves.ToString() : "";
            _grade = EditableData.Grade > 0 ? EditableData.Grade.ToString() : "";
            _strippingRatio = EditableData.StrippingRatio > 0 ? EditableData.StrippingRatio.ToString() : "";
            _productionCapacity = EditableData.ProductionCapacity > 0 ? EditableData.ProductionCapacity.ToString() : "";
            _miningMass = EditableData.MiningMass > 0 ? EditableData.MiningMass.ToString() : "";
            _maxCapacityReduction = EditableData.MaxCapacityReduction > 0 ? EditableData.MaxCapacityReduction.ToString() : "";
            _extractionScale = EditableData.ExtractionScale > 0 ? EditableData.ExtractionScale.ToString() : "";
            _productScale = EditableData.ProductScale > 0 ? EditableData.ProductScale.ToString() : "";
            _costScale = EditableData.CostScale > 0 ? EditableData.CostScale.ToString() : "";
            // A DecimalPlaces of 0 also shows blank, although its validator is the only one called
            // with isPositive: false.
            _decimalPlaces = EditableData.DecimalPlaces > 0 ? EditableData.DecimalPlaces.ToString() : "";
            _fontSize = EditableData.TableStyle.FontSize > 0 ? EditableData.TableStyle.FontSize.ToString() : "";
            _lineThickness = EditableData.TableStyle.LineThickness > 0 ? EditableData.TableStyle.LineThickness.ToString() : "";
            _extractionUnscaledUnit = EditableData.ExtractionUnscaledUnit ?? "";
            _extractionUnit = EditableData.ExtractionUnit ?? "";
            _productUnscaledUnit = EditableData.ProductUnscaledUnit ?? "";
            _productUnit = EditableData.ProductUnit ?? "";
            _costUnscaledUnit = EditableData.CostUnscaledUnit ?? "";
            _costUnit = EditableData.CostUnit ?? "";
            // A missing font family falls back to Times New Roman, the first suggestion, while
            // missing unit labels fall back to empty.
            _fontFamily = EditableData.TableStyle.FontFamily ?? "Times New Roman";
        }

        /// <summary>
        /// The toolkit generates SaveCommand from this method. It is async because each error popup
        /// is awaited before returning.
        /// </summary>
        [RelayCommand]
        private async Task Save()
        {
            // The array is built eagerly, so every validator runs before any error is shown, and
            // only the first failure in this order is reported. Each text is passed to the helper
            // together with its user-facing field label.
            var validations = new[]
            {
                ValidationHelper.ValidateInt(FirstYear, "Первый год отработки", isPositive: true),
                ValidationHelper.ValidateInt(CalculationHorizon, "Горизонт расчёта", isPositive: true),
                ValidationHelper.ValidateInt(OperationPeriod, "Срок отработки", isPositive: true),
                ValidationHelper.ValidateDecimal(DiscountRate, "Ставка дисконта", isPositive: true),
                ValidationHelper.ValidateDecimal(BalanceReserves, "Балансовые запасы, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(CommonLosses, "Общекарьерные потери, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(CommonLossesPercent, "Общекарьерные потери, %", isPositive: true),
                ValidationHelper.ValidateDecimal(RepayableReserves, "Погашаемые запасы, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(OperationalLosses, "Эксплуатационные потери, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(OperationalLossesPercent, "Эксплуатационные потери, %", isPositive: true),
                ValidationHelper.ValidateDecimal(IndustrialReserves, "Промышленные запасы, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(Dilution, "Разубоживание, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(DilutionPercent, "Разубоживание, %", isPositive: true),
                ValidationHelper.ValidateDecimal(OperationalReserves, "Эксплуатационные запасы, ед.", isPositive: true),
                ValidationHelper.ValidateDecimal(Grade, "Cреднее содержание полезного компонента в добыче, %", isPositive: true),
                ValidationHelper.ValidateDecimal(StrippingRatio, "Коэффициент вскрыши", isPositive: true),
                ValidationHelper.ValidateDecimal(ProductionCapacity, "Производственная мощность", isPositive: true),
                ValidationHelper.ValidateDecimal(MiningMass, "Горная масса", isPositive: true),
                ValidationHelper.ValidateDecimal(MaxCapacityReduction, "Допустимое снижение мощности", isPositive: true),
                ValidationHelper.ValidateDecimal(ExtractionScale, "Масштаб добычи", isPositive: true),
                ValidationHelper.ValidateDecimal(ProductScale, "Масштаб продукции", isPositive: true),
                ValidationHelper.ValidateDecimal(CostScale, "Масштаб стоимостей", isPositive: true),
                ValidationHelper.ValidateInt(DecimalPlaces, "Количество знаков после запятой", isPositive: false),
                ValidationHelper.ValidateDecimal(FontSize, "Размер шрифта", isPositive: true),
                ValidationHelper.ValidateDecimal(LineThickness, "Толщина линии", isPositive: true)
            };

            // Deconstructs each (isValid, errorMessage) result. At most one popup appears per
            // Save, and nothing is written to EditableData when any check here fails.
            foreach (var (isValid, errorMessage) in validations)
            {
                if (!isValid)
                {
                    await ShowErrorDialog(errorMessage);
                    return;
                }
            }

            // Parsing repeats the validated conversions. A failed TryParse leaves the existing
            // value in EditableData unchanged instead of zeroing it.
            if (int.TryParse(FirstYear, out int f)) EditableData.FirstYear = f;
            if (int.TryParse(CalculationHorizon, out int c)) EditableData.CalculationHorizon = c;
            if (int.TryParse(OperationPeriod, out int o)) EditableData.OperationPeriod = o;
            if (decimal.TryParse(DiscountRate, out decimal d)) EditableData.DiscountRate = d;
            if (decimal.TryParse(BalanceReserves, out decimal br)) EditableData.BalanceReserves = br;
            if (decimal.TryParse(CommonLosses, out decimal cl)) EditableData.CommonLosses = cl;
            if (decimal.TryParse(CommonLossesPercent, out decimal clp)) EditableData.CommonLossesPercent = clp;
            if (decimal.TryParse(RepayableReserves, out decimal rr)) EditableData.RepayableReserves = rr;
            if (decimal.TryParse(OperationalLosses, out decimal ol)) EditableData.OperationalLosses = ol;
            if (decimal.TryParse(OperationalLossesPercent, out decimal olp)) EditableData.OperationalLossesPercent = olp;
            if (decimal.TryParse(IndustrialReserves, out decimal ir)) EditableData.IndustrialReserves = ir;
            if (decimal.TryParse(Dilution, out decimal dil)) EditableData.Dilution = dil;
            if (decimal.TryParse(DilutionPercent, out decimal dilp)) EditableData.DilutionPercent = dilp;
            if (decimal.TryParse(OperationalReserves, out decimal oper)) EditableData.OperationalReserves = oper;
            if (decimal.TryParse(Grade, out decimal g)) EditableData.Grade = g;
            if (decimal.TryParse(StrippingRatio, out decimal sr)) EditableData.StrippingRatio = sr;
            if (decimal.TryParse(ProductionCapacity, out decimal pc)) EditableData.ProductionCapacity = pc;
            if (decimal.TryParse(MiningMass, out decimal mm)) EditableData.MiningMass = mm;
            if (decimal.TryParse(MaxCapacityReduction, out decimal mcr)) EditableData.MaxCapacityReduction = mcr;
            if (decimal.TryParse(ExtractionScale, out decimal es)) EditableData.ExtractionScale = es;
            if (decimal.TryParse(ProductScale, out decimal ps)) EditableData.ProductScale = ps;
            if (decimal.TryParse(CostScale, out decimal cs)) EditableData.CostScale = cs;
            if (int.TryParse(DecimalPlaces, out int dp)) EditableData.DecimalPlaces = dp;

            // Unit strings are assigned even when empty, which overwrites any earlier labels.
            EditableData.ExtractionUnscaledUnit = ExtractionUnscaledUnit;
            EditableData.ExtractionUnit = ExtractionUnit;
            EditableData.ProductUnscaledUnit = ProductUnscaledUnit;
            EditableData.ProductUnit = ProductUnit;
            EditableData.CostUnscaledUnit = CostUnscaledUnit;
            EditableData.CostUnit = CostUnit;

            // The constructor already makes TableStyle non-null, so this guard only matters if
            // TableStyle is set to null after construction.
            if (EditableData.TableStyle != null)
            {
                EditableData.TableStyle.FontFamily = FontFamily;
                if (decimal.TryParse(FontSize, out decimal fs)) EditableData.TableStyle.FontSize = fs;
                if (decimal.TryParse(LineThickness, out decimal lt)) EditableData.TableStyle.LineThickness = lt;
            }

            // These range checks run after the fields are written, so on failure EditableData
            // already holds the new values while the dialog stays open; a later Save overwrites
            // them. Example: if "150" gets through the earlier validation, it parses to 150 and is
            // rejected here. A value of 100 passes, while 100.5 does not.
            if (!IsPercentValid(EditableData.CommonLossesPercent))
            {
                await ShowErrorDialog("Общекарьерные потери (%) должны быть в диапазоне от 0 до 100.");
                return;
            }
            if (!IsPercentValid(EditableData.OperationalLossesPercent))
            {
                await ShowErrorDialog("Эксплуатационные потери (%) должны быть в диапазоне от 0 до 100.");
                return;
            }
            if (!IsPercentValid(EditableData.DilutionPercent))
            {
                await ShowErrorDialog("Разубоживание (%) должно быть в диапазоне от 0 до 100.");
                return;
            }
            // MaxCapacityReduction is treated as a percentage here and capped at 100.
            if (!IsPercentValid(EditableData.MaxCapacityReduction))
            {
                await ShowErrorDialog("Допустимое снижение мощности (%) должно быть в диапазоне от 0 до 100.");
                return;
            }

            // Reached only when every validation and range check has passed; true signals a
            // successful save to the owner of the callback.
            _closeDialog?.Invoke(true);
        }

        /// <summary>
        /// Inclusive at both ends: 0 and 100 are accepted, and values such as -0.1 or 100.01 are
        /// rejected.
        /// </summary>
        private static bool IsPercentValid(decimal value) => value >= 0 && value <= 100;

        /// <summary>
        /// Closes with false and writes nothing to EditableData. A previous Save that failed a
        /// percentage check will already have written its values, though.
        /// </summary>
        [RelayCommand]
        private void Cancel() => _closeDialog?.Invoke(false);

        /// <summary>
        /// Shows the message under an input-error caption. With no owner window it returns
        /// silently, and Save still stops without any feedback.
        /// </summary>
        private async Task ShowErrorDialog(string message)
        {
            if (_ownerWindow != null)
                await _dialogService.ShowErrorAsync(_ownerWindow, message, "Ошибка ввода");
        }
    }
}
