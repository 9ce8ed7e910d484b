/*
 * Builds the columns and row styles of the result grids in a calculation dialog at run time. The
 * window's DataContext is a ResultsViewModel over a CalculationResult. When a grid tagged with a
 * DataGridType loads, DataGrid_Loaded reads the first year, horizon and decimal places from
 * GeneralData and generates year, investment or project columns once per grid, recording each grid
 * in _initializedGrids until the window closes. DataGrid_LoadingRow assigns row-section,
 * row-section-italic or row-total classes by row type and content, and
 * DataGrid_AutoGeneratingColumn formats and titles columns for grids that generate their own. Cell
 * templates build right-aligned TextBlocks and leave cells blank by per-row rules.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Subsoilnomics.Models.Output;
using Subsoilnomics.UI.Converters;
using Subsoilnomics.UI.ViewModels;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Subsoilnomics.Models.Input;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Threading;

namespace Subsoilnomics.UI.Views;

public partial class ResultsDialog : Window
{

    /// <summary>
    /// Clearing the set releases the references to this window's grids once the window is closed.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        _initializedGrids.Clear();
        base.OnClosed(e);
    }

    /// <summary>
    /// Grids whose columns have already been generated, compared by reference; DataGrid_Loaded
    /// checks this set so that a grid raising Loaded more than once keeps a single set of columns
    /// rather than having them cleared and rebuilt.
    /// </summary>
    private readonly HashSet<DataGrid> _initializedGrids = new();

    /// <summary>
    /// The view model receives a callback that closes this window, so it can end the dialog without
    /// holding a reference to the view.
    /// </summary>
    public ResultsDialog(CalculationResult result)
    {
        InitializeComponent();
        DataContext = new ResultsViewModel(
            result,
            closeDialog: () => Close()
        );
    }

    /// <summary>
    /// Leaves DataContext unset, so DataGrid_Loaded returns before generating any columns, and
    /// DataGrid_AutoGeneratingColumn falls back to two decimal places, "руб." and "тыс.м³".
    /// </summary>
    public ResultsDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The grid's Tag selects which kind of columns to build; the grid's own DataContext must be a
    /// ProjectViewModel and the window's must be a ResultsViewModel.
    /// </summary>
    private void DataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid grid)
            return;

        if (grid.Tag is not DataGridType gridType)
            return;

        if (_initializedGrids.Contains(grid))
            return;

        // The grid is recorded before the DataContext checks below, so a grid that fails them on
        // its first load also returns at the Contains check on every later load.
        _initializedGrids.Add(grid);

        if (grid.DataContext is not ProjectViewModel)
            return;

        if (DataContext is not ResultsViewModel vm)
            return;

        // These settings are read once per grid, at the moment its columns are generated.
        int firstYear = vm.GeneralData.FirstYear;
        int horizon = vm.GeneralData.CalculationHorizon;
        int decimalPlaces = vm.GeneralData.DecimalPlaces;

        switch (gridType)
        {
            // Year columns start at index 1, so YearValues[0] is not shown in this grid; with
            // FirstYear 2024 and horizon 3, the headers are 2024, 2025 and 2026, bound to
            // YearValues[1] through YearValues[3], followed by a total column.
            case DataGridType.FullCosts:
                GenerateYearColumns(
                    grid,
                    firstYear,
                    horizon,
                    ["Number", "Name", "Unit"],
                    ["№", "Наименование", "Ед. изм."],
                    decimalPlaces: decimalPlaces,
                    yearStartIndex: 1
                );
                break;

            case DataGridType.CashFlow:
                GenerateYearColumns(
                    grid,
                    firstYear,
                    horizon,
                    ["Number", "Name", "Unit"],
                    ["№ п/п", "Показатели", "Ед.изм."],
                    decimalPlaces: decimalPlaces,
                    yearStartIndex: 1
                );
                break;


            case DataGridType.InvestmentCosts:
                GenerateInvestmentCostsColumns(grid, vm.GeneralData);
                break;

            // TeepTable needs at least one row, because its first row's Values supply the column
            // headers; indexing an empty list throws.
            case DataGridType.Teep:
                // One value column is added per project, ranked by NPV as the rows' Values are,
                // because column i binds to Values[i].
                GenerateTeepColumns(grid, vm.TeepTable[0].Values);
                break;
        }
    }

    /// <summary>
    /// Создаёт колонку с выравниванием значений по правому краю.
    /// </summary>
    /// <param name="header">Заголовок колонки.</param>
    /// <param name="path">Путь к свойству для привязки.</param>
    /// <param name="format">Формат отображения числа (null — без форматирования).</param>
    /// <returns>Настроенная колонка.</returns>
    private static DataGridTemplateColumn CreateRightAlignedColumn(
        string header,
        string path,
        string? format = null,
        bool hideZero = false)
    {
        var column = new DataGridTemplateColumn
        {
            Header = header,
            Width = DataGridLength.Auto
        };

        // The template runs once per cell, and each TextBlock gets its own Binding to path
        // relative to the row item, so one column serves any row type that has that property.
        column.CellTemplate = new FuncDataTemplate<object>((item, ns) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };

            var binding = new Binding(path);
            // A null or empty format leaves StringFormat unset, as for the TEEP project columns,
            // whose values are displayed unformatted.
            if (!string.IsNullOrEmpty(format))
                binding.StringFormat = format;

            // hideZero is true only for the tax and budget columns in
            // DataGrid_AutoGeneratingColumn; every other caller passes false or omits it.
            if (hideZero)
                binding.Converter = new ZeroToEmptyConverter();
            textBlock.Bind(TextBlock.TextProperty, binding);

            return textBlock;
        });

        return column;
    }

    /// <summary>
    /// Обработка постройки строк грида. Добавление стилей в зависимости от типа данных в строке.
    /// </summary>
    /// <param name="sender">Объект.</param>
    /// <param name="e">Данные события.</param>
    private void DataGrid_LoadingRow(object sender, DataGridRowEventArgs e)
    {
        // The grid reuses rows for other items, so classes left from a row's previous item are
        // removed before new ones are chosen; otherwise a plain row could keep a section or total
        // style.
        var row = e.Row;

        // Очищаем предыдущие стили
        row.Classes.Remove("row-section");
        row.Classes.Remove("row-section-italic");
        row.Classes.Remove("row-total");

        // InvestmentCostsRow
        if (row.DataContext is InvestmentCostsRow investmentRow)
        {
            // A row named "ИТОГО" gets the total style even when it is also a section header,
            // because that check comes first.
            if (investmentRow.Name == "ИТОГО")
                row.Classes.Add("row-total");
            else if (investmentRow.IsSectionHeader)
                row.Classes.Add("row-section");

            return;
        }

        // FullCostsRow
        if (row.DataContext is FullCostsRow fullCostsRow)
        {
            // A section header without a number is styled italic, while a numbered one gets
            // row-section; ordinary rows get no class.
            if (fullCostsRow.IsSectionHeader)
            {
                row.Classes.Add(
                    string.IsNullOrEmpty(fullCostsRow.Number)
                        ? "row-section-italic"
                        : "row-section");
            }
            return;
        }

        // CashFlowRow
        if (row.DataContext is CashFlowRow cashFlowRow &&
            (cashFlowRow.IsSectionHeader ||
             cashFlowRow.Name == "Операционная деятельность" ||
             cashFlowRow.Name == "Инвестиционная деятельность"))
        {
            // Cash-flow section headers and the two activity rows, matched by exact name, share
            // the italic style; any other cash-flow row falls through the remaining type checks,
            // none of which match it, so it stays unstyled.
            row.Classes.Add("row-section-italic");
            return;
        }

        // TransportTaxRow
        if (row.DataContext is TransportTaxRow transportRow &&
            (transportRow.IsSectionHeader || transportRow.AssetName == "ИТОГО"))
        {
            // For transport-tax and land-tax rows, both section headers and the "ИТОГО" row get
            // the total style.
            row.Classes.Add("row-total");
            return;
        }

        // LandTaxRow
        if (row.DataContext is LandTaxRow landRow &&
            (landRow.IsSectionHeader || landRow.CadastralNumber == "ИТОГО"))
        {
            row.Classes.Add("row-total");
            return;
        }

        // BudgetEfficiencyRow
        if (row.DataContext is BudgetEfficiencyRow budgetRow &&
            budgetRow.TaxName == "ИТОГО")
        {
            row.Classes.Add("row-total");
            return;
        }

        // TeepRowViewModel — заголовки и разделители
        if (row.DataContext is TeepRowViewModel teepRow)
        {
            // Number must be exactly the empty string, not null, for the two heading rows of the
            // TEEP table to get the section style.
            if (teepRow.Number == "" &&
                (teepRow.IndicatorName == "Наименование ИП" ||
                 teepRow.IndicatorName == "Оценка эффективности инвестиций"))
            {
                row.Classes.Add("row-section");
            }
        }
    }

    /// <summary>
    /// Replaces all columns with the static columns, one column per year, and a total.
    /// staticColumns and headers are paired by index, so a headers array shorter than staticColumns
    /// throws. The second static column is fixed at 250 pixels. Year index i maps to the header
    /// firstYear + i - 1 and to the binding YearValues[i].
    /// </summary>
    private static void GenerateYearColumns(
        DataGrid grid,
        int firstYear,
        int horizon,
        string[] staticColumns,
        string[] headers,
        int decimalPlaces = 2,
        int yearStartIndex = 0)
    {
        grid.Columns.Clear();

        // Статические колонки (№, Показатель, Ед.изм.)
        for (int i = 0; i < staticColumns.Length; i++)
        {
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = headers[i],
                Binding = new Avalonia.Data.Binding(staticColumns[i]),
                Width = i == 1 ? new DataGridLength(250) : DataGridLength.Auto
            });
        }

        // Fixed-point with decimalPlaces digits after the point: 2 gives "F2", so 1234.5 is shown
        // as 1234.50.
        var format = $"F{decimalPlaces}";

        // horizon is inclusive: with yearStartIndex 1 and horizon 10 there are ten year columns,
        // and a horizon below yearStartIndex adds none.
        for (int i = yearStartIndex; i <= horizon; i++)
        {
            grid.Columns.Add(CreateRightAlignedColumn(
                (firstYear + i - 1).ToString(),
                $"YearValues[{i}]",
                format, false));
        }

        // Instead of always binding Total, the total column leaves some rows blank, as decided in
        // CreateTotalColumn.
        grid.Columns.Add(CreateTotalColumn(
            "Итого",
            "Total",
            format));
    }


    /// <summary>
    /// Builds the investment-cost grid: number, name, useful life or volume, and balance value,
    /// then year columns from 0 to horizon inclusive, and finally a total. The extraction and cost
    /// units in the headers come from GeneralData.
    /// </summary>
    private static void GenerateInvestmentCostsColumns(DataGrid grid, GeneralData generalData)
    {
        int firstYear = generalData.FirstYear;
        int horizon = generalData.CalculationHorizon;
        int decimalPlaces = generalData.DecimalPlaces;
        string extractionUnit = generalData.ExtractionUnit;
        string costUnit = generalData.CostUnit;

        grid.Columns.Clear();
        var format = $"F{decimalPlaces}";

        // Колонка №
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "№",
            Binding = new Avalonia.Data.Binding("Number"),
            Width = DataGridLength.Auto
        });

        // Колонка Наименование
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Наименование",
            Binding = new Avalonia.Data.Binding("Name"),
            Width = new DataGridLength(300, DataGridLengthUnitType.Pixel)
        });

        // Колонка срока/объёма
        grid.Columns.Add(new DataGridTextColumn
        {
            Header = $"Срок или объём полезного использования, лет | {extractionUnit}",
            Binding = new Avalonia.Data.Binding("UsefulLifeOrVolume"),
            Width = DataGridLength.Auto
        });

        // Колонка - балансовая стоимость
        grid.Columns.Add(CreateInvestmentColumn(
            $"Балансовая стоимость основных средств, {costUnit}",
            r => r.BalanceValue,
            format));

        // Колонки годов. Нулевая колонка отображает значения разделов 1, 2, 3, 5 (раздел 2 — и при нулевом значении)
        for (int i = 0; i <= horizon; i++)
        {
            // A per-iteration copy is needed because a for-loop variable is a single variable
            // shared by all iterations; lambdas capturing i would all read horizon + 1 when the
            // cells are built later.
            int idx = i;
            // Column 0 is headed "0" rather than with a year; column i ≥ 1 is headed firstYear - 1
            // + i, so with FirstYear 2024, column 1 is headed 2024.
            string header = i == 0
                ? "0"
                : (firstYear - 1 + i).ToString();

            if (i == 0)
            {
                grid.Columns.Add(new DataGridTemplateColumn
                {
                    Header = header,
                    Width = DataGridLength.Auto,
                    CellTemplate = new FuncDataTemplate<object>((item, ns) =>
                    {
                        var textBlock = new TextBlock
                        {
                            TextAlignment = TextAlignment.Right,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Center,
                            Margin = new Thickness(6, 0, 6, 0)
                        };

                        // Column 0 has its own rule instead of CreateInvestmentColumn. Only
                        // sections 1, 2, 3 and 5 show YearValues[0], a zero stays blank except in
                        // section 2, and an empty YearValues array leaves the cell blank. For
                        // example, section 4 with 500 shows nothing, while section 2 with 0 shows
                        // 0.00 at two decimals.
                        if (item is InvestmentCostsRow row && row.YearValues.Length > 0)
                        {
                            bool showSection = row.SectionNumber is "1" or "2" or "3" or "5";
                            bool showZero = row.SectionNumber == "2";
                            if (showSection)
                            {
                                var value = row.YearValues[0];
                                if (value != 0 || showZero)
                                    textBlock.Text = value.ToString(format);
                            }
                        }

                        return textBlock;
                    })
                });
            }
            else
            {
                grid.Columns.Add(CreateInvestmentColumn(
                    header,
                    r =>
                    {
                        // A row with fewer year values than the horizon returns null for the
                        // missing years, which CreateInvestmentColumn shows as a blank cell.
                        if (idx >= r.YearValues.Length)
                            return null;

                        return r.YearValues[idx];
                    },
                    format));
            }
        }

        // Итого
        grid.Columns.Add(CreateInvestmentColumn(
            "Итого",
            r => r.Total,
            format));
    }

    /// <summary>
    /// Like CreateRightAlignedColumn, but it inspects the row item when the cell is built. For the
    /// FullCostsRow and CashFlowRow cases below, it returns an empty, unbound TextBlock; otherwise
    /// it binds path with format. Rows of any other type always show the bound total.
    /// </summary>
    private static DataGridTemplateColumn CreateTotalColumn(string header, string path, string format)
    {
        var column = new DataGridTemplateColumn
        {
            Header = header,
            Width = DataGridLength.Auto
        };

        column.CellTemplate = new FuncDataTemplate<object>((item, ns) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };

            // FullCostsRow: секция, процент, цена, себестоимость, выход продукции — пусто
            if (item is FullCostsRow fullCostsRow)
            {
                if (fullCostsRow.IsSectionHeader)
                    return textBlock;

                // Rows whose unit is "%" or contains "/" have no total; a null Unit passes this
                // check.
                if (fullCostsRow.Unit == "%" || (fullCostsRow.Unit != null && fullCostsRow.Unit.Contains("/")))
                    return textBlock;

                string name = fullCostsRow.Name ?? string.Empty;
                // Names are matched as case-insensitive substrings, so any longer name containing
                // one of these phrases is also left blank.
                if (name.Contains("Цена реализации", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Себестоимость по прямым затратам", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Полная себестоимость", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Выход товарной продукции", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Выпуск товарной продукции", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Продажи товарной продукции", StringComparison.OrdinalIgnoreCase))
                    return textBlock;
            }

            // CashFlowRow: «Операционная», «Инвестиционная деятельность» — пусто
            if (item is CashFlowRow cashFlowRow)
            {
                // Unlike DataGrid_LoadingRow, which compares the activity names exactly, this
                // check matches them as case-insensitive substrings.
                if (cashFlowRow.IsSectionHeader)
                    return textBlock;

                string name = cashFlowRow.Name ?? string.Empty;
                if (name.Contains("Операционная деятельность", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Инвестиционная деятельность", StringComparison.OrdinalIgnoreCase))
                    return textBlock;
            }

            var binding = new Avalonia.Data.Binding(path)
            {
                StringFormat = format
            };

            textBlock.Bind(TextBlock.TextProperty, binding);

            return textBlock;
        });

        return column;
    }

    /// <summary>
    /// Cell rule for the investment grid's non-zero year columns, balance and total. A null value
    /// is always blank, a zero is blank unless the row's section is 2, 7, 8, 9 or 10, and other
    /// values are formatted with format. Items that are not InvestmentCostsRow get an empty cell.
    /// Column 0 differs: it shows nothing at all for sections 7 to 10.
    /// </summary>
    private static DataGridTemplateColumn CreateInvestmentColumn(
        string header,
        Func<InvestmentCostsRow, decimal?> getter,
        string format)
    {
        var column = new DataGridTemplateColumn
        {
            Header = header,
            Width = DataGridLength.Auto
        };

        column.CellTemplate = new FuncDataTemplate<object>((item, ns) =>
        {
            var textBlock = new TextBlock
            {
                TextAlignment = TextAlignment.Right,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(6, 0, 6, 0)
            };

            if (item is InvestmentCostsRow row)
            {
                // For example, with F2 a zero balance in section 7 shows 0.00, while a zero in
                // section 4 is left blank.
                bool showRegardless = row.SectionNumber is "2" or "7" or "8" or "9" or "10";
                var value = getter(row);
                if (value != null && (value != 0 || showRegardless))
                    textBlock.Text = value.Value.ToString(format);
            }

            return textBlock;
        });

        return column;
    }

    /// <summary>
    /// Adds the number, indicator and unit columns, then one column per project name bound to
    /// Values[i]; an empty projectNames list leaves only the three fixed columns.
    /// </summary>
    private static void GenerateTeepColumns(DataGrid grid, List<string> projectNames)
    {
        grid.Columns.Clear();

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "№",
            Binding = new Avalonia.Data.Binding("Number"),
            Width = DataGridLength.Auto
        });

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Показатели",
            Binding = new Avalonia.Data.Binding("IndicatorName"),
            Width = new DataGridLength(300, DataGridLengthUnitType.Pixel)
        });

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Ед.изм.",
            Binding = new Avalonia.Data.Binding("Unit"),
            Width = DataGridLength.Auto
        });

        // The first row holds the project names in the order of every row's Values.
        for (int i = 0; i < projectNames.Count; i++)
        {
            string header = projectNames[i];

            // No format or hideZero is passed, so project values appear without StringFormat, and
            // zeros are shown.
            grid.Columns.Add(CreateRightAlignedColumn(
                header,
                $"Values[{i}]"));
        }
    }

    /// <summary>
    /// Handles grids that generate their own columns. It drops the header-flag properties, swaps
    /// listed numeric properties for right-aligned formatted columns, then sets Russian headers.
    /// Cases match the property name only, because nameof yields just the member name, so a
    /// property with one of these names on any row type is handled the same way.
    /// </summary>
    private void DataGrid_AutoGeneratingColumn(
    object? sender,
    DataGridAutoGeneratingColumnEventArgs e)
    {
        // IsSectionHeader and IsSummaryRow are cancelled by name for every row type, so they never
        // appear as columns.
        if (e.PropertyName == nameof(TransportTaxRow.IsSectionHeader) ||
            e.PropertyName == "IsSummaryRow")
        {
            e.Cancel = true;
            return;
        }

        // These defaults apply when the window has no ResultsViewModel, as with the parameterless
        // constructor.
        int decimalPlaces = 2;
        string costUnit = "руб.";
        string extractionUnit = "тыс.м³";
        if (DataContext is ResultsViewModel resultsVm)
        {
            decimalPlaces = resultsVm.GeneralData.DecimalPlaces;
            costUnit = resultsVm.GeneralData.CostUnit;
            extractionUnit = resultsVm.GeneralData.ExtractionUnit;
        }
        string format = $"F{decimalPlaces}";

        switch (e.PropertyName)
        {
            case nameof(SensitivityPoint.Npv):
            case nameof(SensitivityPoint.ChangePercent):
            case nameof(MinCapacityPoint.CapacityReductionPercent):
            case nameof(MinCapacityPoint.ProductionCapacity):
            case nameof(TransportTaxRow.TaxAmount):
            case nameof(InvestmentCostsRow.BalanceValue):
            case nameof(InvestmentCostsRow.Total):
                // The replacement column starts with an empty header, so a property replaced here
                // keeps that empty header unless the second switch names it.
                e.Column = CreateRightAlignedColumn(
                    string.Empty,
                    e.PropertyName,
                    format,
                    false);
                break;

            case nameof(BudgetEfficiencyRow.FederalAmount):
            case nameof(BudgetEfficiencyRow.RegionalAmount):
            case nameof(BudgetEfficiencyRow.FederalPercent):
            case nameof(BudgetEfficiencyRow.LocalAmount):
            case nameof(BudgetEfficiencyRow.TotalAmount):
            case nameof(BudgetEfficiencyRow.RegionalPercent):
            case nameof(BudgetEfficiencyRow.LocalPercent):
            case nameof(LandTaxRow.CadastralValue):
            case nameof(TransportTaxRow.TaxRate):
            case nameof(TransportTaxRow.EnginePower):
            case nameof(TransportTaxRow.Quantity):
                // Same replacement as above but with hideZero set, which adds ZeroToEmptyConverter
                // to the binding of these amounts, percents, rates, powers and quantities.
                e.Column = CreateRightAlignedColumn(
                    string.Empty,
                    e.PropertyName,
                    format,
                    true);
                break;
        }

        switch (e.PropertyName)
        {
            case nameof(TransportTaxRow.Number):
                e.Column.Header = "№";
                break;
            case nameof(InvestmentCostsRow.Name):
                e.Column.Header = "Наименование";
                break;
            case nameof(BudgetEfficiencyRow.TaxName):
                e.Column.Header = "Наименование налога";
                break;
            case nameof(EfficiencyIndicatorRow.Indicator):
                e.Column.Header = "Показатель";
                break;
            case nameof(EfficiencyIndicatorRow.Value):
                e.Column.Header = "Значение";
                break;
            case nameof(TransportTaxRow.AssetName):
                e.Column.Header = "Техника";
                break;
            case nameof(TransportTaxRow.EnginePower):
                e.Column.Header = "Мощность двигателя, л.с.";
                break;
            case nameof(LandTaxRow.CadastralNumber):
                e.Column.Header = "Кадастровый номер";
                break;
            case nameof(LandTaxRow.CadastralValue):
                // Money headers carry the cost unit from GeneralData; with the default unit, this
                // reads "Кадастровая стоимость, руб.".
                e.Column.Header = $"Кадастровая стоимость, {costUnit}";
                break;
            case nameof(TransportTaxRow.TaxRate):
                e.Column.Header = "Ставка налога";
                break;
            case nameof(TransportTaxRow.Quantity):
                e.Column.Header = "Кол-во, шт.";
                break;
            case nameof(TransportTaxRow.TaxAmount):
                e.Column.Header = $"Сумма налога, {costUnit}";
                break;
            case nameof(BudgetEfficiencyRow.FederalPercent):
                e.Column.Header = "ФБ, %";
                break;
            case nameof(BudgetEfficiencyRow.FederalAmount):
                e.Column.Header = $"ФБ, {costUnit}";
                break;
            case nameof(BudgetEfficiencyRow.RegionalPercent):
                e.Column.Header = "РБ, %";
                break;
            case nameof(BudgetEfficiencyRow.RegionalAmount):
                e.Column.Header = $"РБ, {costUnit}";
                break;
            case nameof(BudgetEfficiencyRow.LocalPercent):
                e.Column.Header = "МБ, %";
                break;
            case nameof(BudgetEfficiencyRow.LocalAmount):
                e.Column.Header = $"МБ, {costUnit}";
                break;
            case nameof(BudgetEfficiencyRow.TotalAmount):
                e.Column.Header = $"Всего, {costUnit}";
                break;
            case nameof(SensitivityPoint.IndicatorName):
                e.Column.Header = "Наименование показателя";
                break;
            case nameof(SensitivityPoint.ChangePercent):
                e.Column.Header = "Изменение показателя";
                break;
            case nameof(MinCapacityPoint.CapacityReductionPercent):
                e.Column.Header = "Изменение мощности, %";
                break;
            case nameof(MinCapacityPoint.ProductionCapacity):
                e.Column.Header = $"Произв. мощность, {extractionUnit}";
                break;
            case nameof(SensitivityPoint.Npv):
                e.Column.Header = $"ЧДД, {costUnit}";
                break;
            case nameof(TaxInterval.TaxObjectType):
                e.Column.Header = "Тип объекта налогообложения";
                break;
            case nameof(TaxInterval.MinValue):
                e.Column.Header = "Начало интервала";
                break;
            case nameof(TaxInterval.MaxValue):
                e.Column.Header = "Конец интервала";
                break;
            case nameof(TaxInterval.Rate):
                e.Column.Header = "Ставка налога";
                break;
        }
    }
}
