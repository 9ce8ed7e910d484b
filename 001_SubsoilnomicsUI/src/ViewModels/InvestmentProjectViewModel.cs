/*
 * Edits an investment project in a dialog. It works on the result of CloneHelper.DeepClone, or on
 * a new project when that returns null, and writes to the caller's object only on Save. The
 * constructor builds per-year grids from the general data's horizon and first year, filling
 * missing stored values with zero or empty text. It also sorts the shared asset list into three
 * available lists by concrete type. The add and remove commands move assets between the available
 * and selected lists; the linear-asset commands also keep one investment-program row per asset
 * name. Save validates the inputs, rebuilds the clone from the grids and copies it onto the
 * original, then closes with true, while Cancel closes with false and writes nothing.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Helpers;
using Subsoilnomics.UI.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Subsoilnomics.UI.ViewModels;

public partial class InvestmentProjectViewModel : ViewModelBase
{
    private readonly Window _ownerWindow;
    private readonly Action<bool> _closeDialog;
    /// <summary>
    /// Caller's project, written only in Save and only after every validation check has passed.
    /// </summary>
    private readonly InvestmentProject _originalProject;
    /// <summary>
    /// Working copy. The constructor reads from it, and Save rebuilds it before copying its values
    /// to the original.
    /// </summary>
    private readonly InvestmentProject _project;
    private readonly GeneralData _generalData;
    private readonly IDialogService _dialogService;

    /// <summary>
    /// The constructor sets these backing fields directly, so no property-changed notifications
    /// fire during setup.
    /// </summary>
    [ObservableProperty] private string _projectName = "";
    [ObservableProperty] private string _description;
    /// <summary>
    /// The cost inputs are held as text so Save can validate them before parsing.
    /// </summary>
    [ObservableProperty] private string _otherCapitalCosts;
    [ObservableProperty] private string _directCosts;
    [ObservableProperty] private string _fixedPayroll;

    public GeneralData GeneralData => _generalData;

    public ObservableCollection<InvestmentProgramRow> InvestmentProgramRows { get; } = new();

    public ObservableCollection<Asset> AvailableLinearAssets { get; } = new();
    public ObservableCollection<Asset> AvailableRateAssets { get; } = new();
    public ObservableCollection<Asset> AvailableNonProductionAssets { get; } = new();

    public ObservableCollection<Asset> SelectedLinearAssets { get; } = new();
    public ObservableCollection<Asset> SelectedRateAssets { get; } = new();
    public ObservableCollection<Asset> SelectedNonProductionAssets { get; } = new();

    public ObservableCollection<YearValue> ExtractionYears { get; } = new();

    public ObservableCollection<ProductCalendarRow> ProductCalendarRows { get; } = new();

    public ObservableCollection<YearValue> WorkingCapitalGrowth { get; } = new();
    public ObservableCollection<YearValue> WorkingCapitalReturn { get; } = new();

    public InvestmentProjectViewModel(InvestmentProject project, GeneralData generalData, Window ownerWindow, Action<bool> closeDialog, IDialogService dialogService)
    {
        _ownerWindow = ownerWindow;
        _closeDialog = closeDialog;
        _originalProject = project;   // сохраняем ссылку на оригинал
        _generalData = generalData;
        _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

        // Клонируем проект
        _project = CloneHelper.DeepClone(project) ?? new InvestmentProject(); // fallback

        // Инициализация полей из клона
        _projectName = _project.Name ?? "";
        _description = _project.Description;
        // Zero or negative stored values show as empty text. For example, DirectCosts 0 becomes ""
        // here, and Save parses the blank back to 0.
        _otherCapitalCosts = _project.OtherCapitalCosts > 0 ? _project.OtherCapitalCosts.ToString() : "";
        _directCosts = _project.DirectCosts > 0 ? _project.DirectCosts.ToString() : "";
        _fixedPayroll = _project.FixedPayroll > 0 ? _project.FixedPayroll.ToString() : "";

        // Every grid gets exactly `horizon` entries, whatever the stored array lengths. With
        // horizon 5 and a stored ExtractionCalendar of length 3, years 4 and 5 show 0. Stored
        // values beyond the horizon are dropped when Save rewrites the arrays.
        int horizon = generalData.CalculationHorizon;
        int firstYear = generalData.FirstYear;

        // Календарь добычи
        for (int i = 0; i < horizon; i++)
        {
            int year = firstYear + i;
            ExtractionYears.Add(new YearValue
            {
                Year = year,
                Value = i < _project.ExtractionCalendar.Length ? _project.ExtractionCalendar[i] : 0
            });
        }

        // Оборотный капитал
        int wcRows = _project.WorkingCapital?.GetLength(0) ?? 0;
        // WorkingCapital is read as two rows: row 0 is growth and row 1 is return. A null array
        // gives 0 rows, so every value is 0. With only one row, the return values default to 0.
        int wcCols = _project.WorkingCapital?.GetLength(1) ?? 0;
        for (int i = 0; i < horizon; i++)
        {
            int year = firstYear + i;
            WorkingCapitalGrowth.Add(new YearValue { Year = year, Value = wcRows > 0 && i < wcCols ? _project.WorkingCapital[0, i] : 0 });
            WorkingCapitalReturn.Add(new YearValue { Year = year, Value = wcRows > 1 && i < wcCols ? _project.WorkingCapital[1, i] : 0 });
        }

        // Календарь производимой продукции
        int pcRows = _project.ProductCalendar?.GetLength(0) ?? 0;
        int pcCols = _project.ProductCalendar?.GetLength(1) ?? 0;
        // Product rows pair with ProductTypes by position: stored row p belongs to product type p.
        // Extra product types get zero rows, and stored rows beyond the type count are lost on
        // Save.
        for (int p = 0; p < generalData.ProductTypes.Count; p++)
        {
            var productType = generalData.ProductTypes[p];
            var row = new ProductCalendarRow { ProductName = productType.Name ?? "" };
            for (int i = 0; i < horizon; i++)
                row.Years.Add(new YearValue
                {
                    Year = firstYear + i,
                    Value = p < pcRows && i < pcCols ? _project.ProductCalendar[p, i] : 0
                });
            ProductCalendarRows.Add(row);
        }

        // ---------- Загрузка активов (доступные) ----------
        foreach (var asset in generalData.AllAssets)
        {
            // Assets are sorted by runtime type, and an asset matching none of the three types
            // appears in no available list.
            if (asset is LinearDepreciationAsset)
                AvailableLinearAssets.Add(asset);
            else if (asset is RateDepreciationAsset)
                AvailableRateAssets.Add(asset);
            else if (asset is NonProductionAsset)
                AvailableNonProductionAssets.Add(asset);
        }

        // ---------- Выбранные активы из клона ----------
        foreach (var name in _project.LinearAssets)
        {
            // Stored names are resolved with FirstOrDefault, so the first asset with that name
            // wins. A name with no asset is dropped, and because Save rebuilds the name lists from
            // the selections, it disappears from the project.
            var asset = generalData.AllAssets.FirstOrDefault(a => a.Name == name);
            if (asset != null) SelectedLinearAssets.Add(asset);
        }

        // The project's ProductionAssets names populate SelectedRateAssets, and Save writes that
        // selection back to ProductionAssets.
        foreach (var name in _project.ProductionAssets)
        {
            var asset = generalData.AllAssets.FirstOrDefault(a => a.Name == name);
            if (asset != null) SelectedRateAssets.Add(asset);
        }

        foreach (var name in _project.NonProductionAssets)
        {
            var asset = generalData.AllAssets.FirstOrDefault(a => a.Name == name);
            if (asset != null) SelectedNonProductionAssets.Add(asset);
        }

        // ---------- Программа инвестиций (для LinearDepreciationAsset) ----------
        int invRows = _project.InvestmentProgram?.GetLength(0) ?? 0;
        int invCols = _project.InvestmentProgram?.GetLength(1) ?? 0;
        for (int idx = 0; idx < _project.LinearAssets.Count; idx++)
        {
            // Investment program rows follow LinearAssets by index, not by name, so a row's values
            // come from the same position in the stored array. A name with no matching asset is
            // left out of SelectedLinearAssets, so it gets no row either and the rows stay in step.
            if (!SelectedLinearAssets.Any(a => a.Name == _project.LinearAssets[idx])) continue;
            var row = new InvestmentProgramRow { AssetName = _project.LinearAssets[idx] ?? "" };
            for (int i = 0; i < horizon; i++)
            {
                string val = "";
                // A missing array, an out-of-range cell or a null entry all become empty text.
                if (_project.InvestmentProgram != null && idx < invRows && i < invCols)
                    val = _project.InvestmentProgram[idx, i] ?? "";
                row.Years.Add(new StringYearValue { Year = firstYear + i, Value = val });
            }
            InvestmentProgramRows.Add(row);
        }
    }

    // ---------- Команды добавления/удаления активов ----------
    [RelayCommand]
    private void AddLinearAsset(Asset a)
    {
        // A new linear asset gets an empty row, appended at the same time as the selection. This
        // keeps rows and LinearAssets in the same order, which Save and the constructor rely on
        // because they pair them by index.
        if (a != null && !SelectedLinearAssets.Contains(a))
        {
            SelectedLinearAssets.Add(a);
            var row = new InvestmentProgramRow { AssetName = a.Name ?? "" };
            for (int i = 0; i < GeneralData.CalculationHorizon; i++)
                row.Years.Add(new StringYearValue { Year = GeneralData.FirstYear + i, Value = "" });
            InvestmentProgramRows.Add(row);
        }
    }

    [RelayCommand]
    private void RemoveLinearAsset(Asset a)
    {
        if (a != null)
        {
            SelectedLinearAssets.Remove(a);
            // The row is matched by asset name. If two rows share a name, only the first one is
            // removed.
            var row = InvestmentProgramRows.FirstOrDefault(r => r.AssetName == a.Name);
            if (row != null) InvestmentProgramRows.Remove(row);
        }
    }

    [RelayCommand]
    private void AddRateAsset(Asset a)
    {
        // The rate and non-production selections have no investment-program rows, so adding or
        // removing one touches only its selected list.
        if (a != null && !SelectedRateAssets.Contains(a))
            SelectedRateAssets.Add(a);
    }

    [RelayCommand]
    private void RemoveRateAsset(Asset a)
    {
        if (a != null)
            SelectedRateAssets.Remove(a);
    }

    [RelayCommand]
    private void AddNonProdAsset(Asset a)
    {
        if (a != null && !SelectedNonProductionAssets.Contains(a))
            SelectedNonProductionAssets.Add(a);
    }

    [RelayCommand]
    private void RemoveNonProdAsset(Asset a)
    {
        if (a != null)
            SelectedNonProductionAssets.Remove(a);
    }

    [RelayCommand]
    private async Task Save()
    {
        // Валидация
        if (string.IsNullOrWhiteSpace(ProjectName))
        {
            // Validation stops at the first failing check, shows its message and returns, so
            // neither project is changed.
            await ShowErrorDialog("Наименование ИП не может быть пустым.");
            return;
        }

        // Проверка чисел
        var (isValid, message) = ValidationHelper.ValidateDecimal(OtherCapitalCosts, "Прочие капитальные затраты", false);
        if (!isValid) { await ShowErrorDialog(message); return; }
        (isValid, message) = ValidationHelper.ValidateDecimal(DirectCosts, "Прямые затраты", true);
        if (!isValid) { await ShowErrorDialog(message); return; }
        (isValid, message) = ValidationHelper.ValidateDecimal(FixedPayroll, "ФОТ", true);
        if (!isValid) { await ShowErrorDialog(message); return; }

        // Парсим значения
        decimal otherCapital = string.IsNullOrWhiteSpace(OtherCapitalCosts) ? 0 : decimal.Parse(OtherCapitalCosts);
        // Blank text counts as 0; any other text is parsed with decimal.Parse, which uses the
        // current culture.
        decimal directCosts = string.IsNullOrWhiteSpace(DirectCosts) ? 0 : decimal.Parse(DirectCosts);
        decimal fixedPayroll = string.IsNullOrWhiteSpace(FixedPayroll) ? 0 : decimal.Parse(FixedPayroll);

        // 1. Обновляем клон
        _project.Name = ProjectName;
        _project.Description = Description;
        _project.OtherCapitalCosts = otherCapital;
        _project.DirectCosts = directCosts;
        _project.FixedPayroll = fixedPayroll;

        // The extraction calendar is rebuilt with exactly horizon values, one per grid year.
        _project.ExtractionCalendar = ExtractionYears.Select(x => x.Value).ToArray();

        int horizon = GeneralData.CalculationHorizon;
        // The row count comes from ProductCalendarRows, which the constructor sized to
        // ProductTypes.
        _project.ProductCalendar = new decimal[ProductCalendarRows.Count, horizon];
        for (int p = 0; p < ProductCalendarRows.Count; p++)
            for (int i = 0; i < horizon; i++)
                _project.ProductCalendar[p, i] = ProductCalendarRows[p].Years[i].Value;

        // WorkingCapital always gets two rows, growth then return, which is the layout the
        // constructor reads.
        _project.WorkingCapital = new decimal[2, horizon];
        for (int i = 0; i < horizon; i++)
        {
            _project.WorkingCapital[0, i] = WorkingCapitalGrowth[i].Value;
            _project.WorkingCapital[1, i] = WorkingCapitalReturn[i].Value;
        }

        // The name lists are rebuilt in selection order, replacing whatever the clone held.
        _project.LinearAssets.Clear();
        foreach (var a in SelectedLinearAssets)
            _project.LinearAssets.Add(a.Name);

        _project.ProductionAssets.Clear();
        foreach (var a in SelectedRateAssets)
            _project.ProductionAssets.Add(a.Name);

        _project.NonProductionAssets.Clear();
        foreach (var a in SelectedNonProductionAssets)
            _project.NonProductionAssets.Add(a.Name);

        // With no rows, the program is stored as null rather than a zero-row array. The
        // constructor treats null as 0 rows.
        if (InvestmentProgramRows.Count > 0)
        {
            // Row r is written at index r, matching position r of LinearAssets, because both come
            // from collections appended in step.
            _project.InvestmentProgram = new string[InvestmentProgramRows.Count, horizon];
            for (int r = 0; r < InvestmentProgramRows.Count; r++)
                for (int i = 0; i < horizon; i++)
                    _project.InvestmentProgram[r, i] = InvestmentProgramRows[r].Years[i].Value;
        }
        else
            _project.InvestmentProgram = null;

        // 2. Обновляем оригинал
        _originalProject.Name = _project.Name;
        _originalProject.Description = _project.Description;
        _originalProject.OtherCapitalCosts = _project.OtherCapitalCosts;
        _originalProject.DirectCosts = _project.DirectCosts;
        _originalProject.FixedPayroll = _project.FixedPayroll;
        // The original is given the same array instances just built for the clone, not copies of
        // them.
        _originalProject.ExtractionCalendar = _project.ExtractionCalendar;
        _originalProject.ProductCalendar = _project.ProductCalendar;
        _originalProject.WorkingCapital = _project.WorkingCapital;
        _originalProject.InvestmentProgram = _project.InvestmentProgram;

        // The original's lists are cleared and refilled rather than replaced, so it keeps its own
        // list objects.
        _originalProject.LinearAssets.Clear();
        foreach (var name in _project.LinearAssets) _originalProject.LinearAssets.Add(name);

        _originalProject.ProductionAssets.Clear();
        foreach (var name in _project.ProductionAssets) _originalProject.ProductionAssets.Add(name);

        _originalProject.NonProductionAssets.Clear();
        foreach (var name in _project.NonProductionAssets) _originalProject.NonProductionAssets.Add(name);

        // 3. Закрываем окно
        _closeDialog(true);
    }

    [RelayCommand]
    private void AddAllLinearAssets()
    {
        // Assets are appended in available-list order, skipping ones already selected, and each
        // new one gets an empty program row.
        foreach (var asset in AvailableLinearAssets)
        {
            if (!SelectedLinearAssets.Contains(asset))
            {
                SelectedLinearAssets.Add(asset);
                var row = new InvestmentProgramRow { AssetName = asset.Name ?? "" };
                for (int i = 0; i < GeneralData.CalculationHorizon; i++)
                    row.Years.Add(new StringYearValue { Year = GeneralData.FirstYear + i, Value = "" });
                InvestmentProgramRows.Add(row);
            }
        }
    }

    [RelayCommand]
    private void RemoveAllLinearAssets()
    {
        // Removal works on a snapshot, because removing items from an ObservableCollection while
        // enumerating it throws InvalidOperationException.
        var toRemove = SelectedLinearAssets.ToList();
        foreach (var asset in toRemove)
        {
            SelectedLinearAssets.Remove(asset);
            var row = InvestmentProgramRows.FirstOrDefault(r => r.AssetName == asset.Name);
            if (row != null) InvestmentProgramRows.Remove(row);
        }
    }

    [RelayCommand]
    private void AddAllRateAssets()
    {
        foreach (var asset in AvailableRateAssets)
        {
            if (!SelectedRateAssets.Contains(asset))
                SelectedRateAssets.Add(asset);
        }
    }

    [RelayCommand]
    private void RemoveAllRateAssets()
    {
        // Same snapshot approach as the linear removal, with no program rows to update.
        var toRemove = SelectedRateAssets.ToList();
        foreach (var asset in toRemove)
            SelectedRateAssets.Remove(asset);
    }

    [RelayCommand]
    private void AddAllNonProdAssets()
    {
        foreach (var asset in AvailableNonProductionAssets)
        {
            if (!SelectedNonProductionAssets.Contains(asset))
                SelectedNonProductionAssets.Add(asset);
        }
    }

    [RelayCommand]
    private void RemoveAllNonProdAssets()
    {
        // Same snapshot approach; only the non-production selection changes.
        var toRemove = SelectedNonProductionAssets.ToList();
        foreach (var asset in toRemove)
            SelectedNonProductionAssets.Remove(asset);
    }

    private async Task ShowErrorDialog(string message)
    {
        // Save awaits this call before returning, with a fixed title for every input error.
        await _dialogService.ShowErrorAsync(_ownerWindow, message, "Ошибка ввода");
    }

    [RelayCommand]
    private void Cancel()
    {
        // Signals false to the caller; nothing has been written to the original project.
        _closeDialog(false);
    }
}
