/*
 * Defines the fixed section nodes of the navigation tree and one node per investment project. The
 * root node and the project nodes subscribe to PropertyChanged on their model, so their labels
 * follow renames. They unsubscribe in Dispose before the base disposes their children. The folder
 * node and the project nodes expose commands that just call an Action set by the owner, and these
 * commands do nothing while it is null. The section nodes hold the document's collections by
 * reference, so edits made through them change the document's own lists.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FluentIcons.Common;
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.UI.ViewModels.Navigation;

/// <summary>
/// Root of the tree: shows the document's project name.
/// </summary>
public class ProjectRootNode : NavigationNode
{
    private readonly GeneralData _data;

    /// <summary>
    /// NameOf is static because the label must be computed for the base constructor before _data is
    /// assigned.
    /// </summary>
    public ProjectRootNode(GeneralData data) : base("root", NameOf(data), Symbol.Home, IconVariant.Filled)
    {
        _data = data;
        _data.PropertyChanged += OnDataChanged;
    }

    /// <summary>
    /// A blank or whitespace-only name shows as the placeholder «Проект».
    /// </summary>
    private static string NameOf(GeneralData data) =>
        string.IsNullOrWhiteSpace(data.ProjectName) ? "Проект" : data.ProjectName;

    private void OnDataChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every other property is ignored; clearing the name brings the placeholder back.
        if (e.PropertyName == nameof(GeneralData.ProjectName)) DisplayName = NameOf(_data);
    }

    public override void Dispose()
    {
        // Unsubscribing stops the longer-lived GeneralData from keeping a discarded node alive and
        // still updating it.
        _data.PropertyChanged -= OnDataChanged;
        base.Dispose();
    }
}

public class GeneralDataNode(GeneralData data) : NavigationNode("general", "Общие данные", Symbol.DocumentText)
{
    public GeneralData Data { get; } = data;
}

public class ProductsNode(ObservableCollection<ProductType> products) : NavigationNode("products", "Продукция", Symbol.Box)
{
    public ObservableCollection<ProductType> Products { get; } = products;
}

public class AssetsNode(ObservableCollection<Asset> assets) : NavigationNode("assets", "Основные виды активов", Symbol.Building)
{
    public ObservableCollection<Asset> Assets { get; } = assets;
}

/// <summary>
/// «Инвестиционные проекты»: its context menu adds a project through AddProjectAction.
/// </summary>
public partial class ProjectsFolderNode() : NavigationNode("projects", "Инвестиционные проекты", Symbol.Folder)
{
    /// <summary>
    /// Set by the owner of the tree; until then the menu command does nothing.
    /// </summary>
    public Action? AddProjectAction { get; set; }

    [RelayCommand]
    private void AddProject() => AddProjectAction?.Invoke();
}

/// <summary>
/// One investment project; its name follows the project's Name.
/// </summary>
public partial class InvestmentProjectNode : NavigationNode
{
    /// <summary>
    /// NodeId is built from project.Id, not from the name, so a renamed project keeps its identity
    /// across tree rebuilds.
    /// </summary>
    public InvestmentProjectNode(InvestmentProject project, GeneralData generalData)
        : base($"project:{project.Id}", project.Name, Symbol.Briefcase)
    {
        Project = project;
        Project.PropertyChanged += OnProjectChanged;
    }

    public InvestmentProject Project { get; }
    /// <summary>
    /// Receives this node's own project; while it is null the remove command does nothing.
    /// </summary>
    public Action<InvestmentProject>? RemoveProjectAction { get; set; }

    [RelayCommand]
    private void RemoveProject() => RemoveProjectAction?.Invoke(Project);

    private void OnProjectChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(InvestmentProject.Name)) DisplayName = Project.Name;
    }

    public override void Dispose()
    {
        // Same reason as in the root node: the project must not keep updating a node that is no
        // longer in the tree.
        Project.PropertyChanged -= OnProjectChanged;
        base.Dispose();
    }
}
