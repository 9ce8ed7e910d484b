/*
 * Sets up a dialog window for editing an investment project. It attaches an
 * InvestmentProjectViewModel as the data context and builds the year columns of two data grids
 * from the view model's GeneralData. Each time the data context becomes that view model, both
 * grids are rebuilt. Each grid gets a fixed read-only name column, then one editable column per
 * year of the calculation horizon, headed by the calendar year. Year cells bind two-way to the
 * row's matching Years entry.
 */
using System;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

public partial class InvestmentProjectDialog : Window
{
    public InvestmentProjectDialog(
        Subsoilnomics.Models.Input.InvestmentProject project,
        Subsoilnomics.Models.Input.GeneralData generalData)
    {
        InitializeComponent();
        var dialogService = new DialogService();
        // Assigning DataContext fires OnDataContextChanged, which builds the grid columns. The
        // callback lets the view model close the window with its result.
        DataContext = new InvestmentProjectViewModel(
            project,
            generalData,
            this,
            result => Close(result),
            dialogService);
    }

    /// <summary>
    /// This constructor leaves DataContext unset, so no year columns exist until a view model is
    /// assigned.
    /// </summary>
    public InvestmentProjectDialog()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        if (DataContext is InvestmentProjectViewModel vm)
        {
            InitializeProductGrid(vm);
            InitializeInvestmentProgramGrid(vm);
        }
    }

    private void InitializeProductGrid(InvestmentProjectViewModel vm)
    {
        var grid = this.FindControl<DataGrid>("ProductGrid");
        // If no control named ProductGrid is found, the grid keeps whatever columns it already
        // has.
        if (grid == null)
        {
            return;
        }

        // Clearing first stops repeated context changes from stacking duplicate year columns.
        grid.Columns.Clear();

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Наименование продукции",
            Binding = new Avalonia.Data.Binding("ProductName"),
            IsReadOnly = true,
            Width = new DataGridLength(200),
            MinWidth = 200,
            MaxWidth = 300
        });

        var extractionHorizon = vm.GeneralData.CalculationHorizon;
        var firstYear = vm.GeneralData.FirstYear;
        // Example: FirstYear 2025 and horizon 3 give headers 2025, 2026 and 2027, bound to
        // Years[0], Years[1] and Years[2]. A horizon of zero or less leaves only the name column.
        for (var index = 0; index < extractionHorizon; index++)
        {
            var column = new DataGridTemplateColumn
            {
                Header = (firstYear + index).ToString(),
                Width = new DataGridLength(1.0, DataGridLengthUnitType.Star),
                MinWidth = 80,
                MaxWidth = 120,
                CellTemplate = CreateDecimalTemplate($"Years[{index}].Value")
            };

            grid.Columns.Add(column);
        }
    }

    private void InitializeInvestmentProgramGrid(InvestmentProjectViewModel vm)
    {
        var grid = this.FindControl<DataGrid>("InvestmentProgramGrid");
        if (grid == null)
        {
            return;
        }

        grid.Columns.Clear();

        grid.Columns.Add(new DataGridTextColumn
        {
            Header = "Актив",
            Binding = new Avalonia.Data.Binding("AssetName"),
            IsReadOnly = true,
            Width = new DataGridLength(250),
            MinWidth = 250,
            MaxWidth = 350
        });

        var extractionHorizon = vm.GeneralData.CalculationHorizon;
        var firstYear = vm.GeneralData.FirstYear;
        // Uses the same year layout as the product grid, so both tables show matching year
        // columns.
        for (var index = 0; index < extractionHorizon; index++)
        {
            var column = new DataGridTemplateColumn
            {
                Header = (firstYear + index).ToString(),
                Width = new DataGridLength(1.0, DataGridLengthUnitType.Star),
                MinWidth = 80,
                MaxWidth = 120,
                CellTemplate = CreateStringTemplate($"Years[{index}].Value")
            };

            grid.Columns.Add(column);
        }
    }

    private Avalonia.Controls.Templates.IDataTemplate CreateDecimalTemplate(string bindingPath)
    {
        return new Avalonia.Controls.Templates.FuncDataTemplate<ProductCalendarRow>((row, scope) =>
        {
            var textBox = new TextBox();
            // When the path cannot be resolved or the value is null, the cell shows "0" instead of
            // an empty box.
            var binding = new Avalonia.Data.Binding(bindingPath)
            {
                Mode = Avalonia.Data.BindingMode.TwoWay,
                FallbackValue = "0",
                TargetNullValue = "0"
            };
            textBox.Bind(TextBox.TextProperty, binding);
            return textBox;
        });
    }

    private Avalonia.Controls.Templates.IDataTemplate CreateStringTemplate(string bindingPath)
    {
        return new Avalonia.Controls.Templates.FuncDataTemplate<InvestmentProgramRow>((row, scope) =>
        {
            var textBox = new TextBox();
            // No fallback or null value is set here, unlike the decimal template.
            textBox.Bind(TextBox.TextProperty, new Avalonia.Data.Binding(bindingPath) { Mode = Avalonia.Data.BindingMode.TwoWay });
            return textBox;
        });
    }
}
