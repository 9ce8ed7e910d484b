/*
 * Builds a main view model over the sample document and checks the navigation tree built from it.
 * The tree has a single root with five section nodes and one node per project. Display names
 * follow the model, and the selection survives when the document is replaced. It also covers the
 * demo limit on projects, removing and re-adding a project, and the default-tax command.
 */
using Avalonia.Headless.XUnit;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.ViewModels;
using Subsoilnomics.UI.ViewModels.Navigation;

namespace Subsoilnomics.Tests.UI;

public class NavigationTreeTests
{
    /// <summary>
    /// No window is needed, because setting GeneralData alone builds TreeNodes.
    /// </summary>
    private static MainWindowViewModel OpenDocument()
    {
        var vm = new MainWindowViewModel();
        vm.GeneralData = CalculationTests.LoadDocument();
        return vm;
    }

    [AvaloniaFact]
    public void TheTreeShowsTheSectionsAndOneNodePerProjectAndKeepsTheSelection()
    {
        var vm = OpenDocument();

        var root = Assert.Single(vm.TreeNodes);
        Assert.Equal("Тестовый проект", root.DisplayName);
        Assert.Equal(["Общие данные", "Продукция", "Налоги", "Основные виды активов", "Инвестиционные проекты"],
            root.Children.Select(n => n.DisplayName));
        // Children[4] is the projects folder, and the sample document holds exactly one project.
        var project = Assert.IsType<InvestmentProjectNode>(Assert.Single(root.Children[4].Children));
        Assert.Equal("ИП 1", project.DisplayName);
        // The taxes node holds the document's own list rather than a copy, so edits made through
        // the node reach the document.
        Assert.Same(vm.GeneralData.Taxes, Assert.IsType<TaxesNode>(root.Children[2]).Taxes);

        project.Project.Name = "ИП переименован";
        // Renaming the model changes DisplayName without rebuilding the tree.
        Assert.Equal("ИП переименован", project.DisplayName);

        vm.SelectedNode = project;
        // As after the general-data dialog: the document is replaced by its edited copy.
        vm.GeneralData = CloneHelper.DeepClone(vm.GeneralData);
        // After the replacement the selection must point at the new document's project instance,
        // not at the old one.
        var selected = Assert.IsType<InvestmentProjectNode>(vm.SelectedNode);
        Assert.Same(vm.GeneralData.Projects[0], selected.Project);
    }

    [AvaloniaFact]
    public void InDemoModeASecondProjectIsRefused()
    {
        var vm = OpenDocument();
        var folder = Assert.IsType<ProjectsFolderNode>(vm.TreeNodes[0].Children[4]);

        folder.AddProjectCommand.Execute(null);
        // Both the folder's command and the view model's command are tried. With one project
        // already present, neither may add another in demo mode.
        vm.AddProjectCommand.Execute(null);

        Assert.Single(vm.GeneralData.Projects);
        Assert.Single(vm.TreeNodes[0].Children[4].Children);
    }

    [AvaloniaFact]
    public void RemovingAProjectRebuildsTheTreeAndSelectsTheRootThenOneMayBeAdded()
    {
        var vm = OpenDocument();
        var projectNode = (InvestmentProjectNode)vm.TreeNodes[0].Children[4].Children[0];
        vm.SelectedNode = projectNode;

        projectNode.RemoveProjectCommand.Execute(null);

        Assert.Empty(vm.GeneralData.Projects);
        Assert.Empty(vm.TreeNodes[0].Children[4].Children);
        // Removing the selected project rebuilds the folder and moves the selection to the root.
        Assert.IsType<ProjectRootNode>(vm.SelectedNode);

        ((ProjectsFolderNode)vm.TreeNodes[0].Children[4]).AddProjectCommand.Execute(null);
        var added = Assert.Single(vm.GeneralData.Projects);
        // The re-added project is named by its number. Its extraction calendar has five entries,
        // and its product calendar is one row by five columns.
        Assert.Equal("Новый ИП 1", added.Name);
        Assert.Equal(5, added.ExtractionCalendar.Length);
        Assert.Equal(1, added.ProductCalendar.GetLength(0));
        Assert.Equal(5, added.ProductCalendar.GetLength(1));
    }

    [AvaloniaFact]
    public void DefaultTaxesAreAddedOnce()
    {
        // The list starts with VAT already present at 20 and the command runs twice. The result
        // must hold each default tax once in registry order, and the existing VAT value must be
        // kept.
        var taxes = new TaxesNode([new Tax { TypeId = TaxTypeRegistry.VAT, Name = "НДС", Value = 20 }]);

        taxes.AddDefaultTaxesCommand.Execute(null);
        taxes.AddDefaultTaxesCommand.Execute(null);

        var expected = TaxTypeRegistry.All.Where(t => t.IsIncludedByDefault).Select(t => t.Id);
        Assert.Equal(expected, taxes.Taxes.Select(t => t.TypeId));
        Assert.Equal(20m, taxes.Taxes[0].Value);
        var profit = taxes.Taxes.Single(t => t.TypeId == TaxTypeRegistry.PROFIT);
        Assert.Equal(("Налог на прибыль", 25m, 10m, 90m, 0m),
            (profit.Name, profit.Value, profit.FederalBudgetPercent, profit.RegionalBudgetPercent, profit.LocalBudgetPercent));
        Assert.Equal(TaxTypeRegistry.DefaultTransportIntervals.Count,
            taxes.Taxes.Single(t => t.TypeId == TaxTypeRegistry.TRANSPORT).Intervals.Count);
    }
}
