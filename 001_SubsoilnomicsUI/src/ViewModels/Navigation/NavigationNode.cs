using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using FluentIcons.Common;

namespace Subsoilnomics.UI.ViewModels.Navigation;

/// <summary>
/// A node of the main window's navigation tree; the selected node is shown through its section view.
/// NodeId stays the same across tree rebuilds, so the selection can be restored.
/// </summary>
public abstract partial class NavigationNode : ViewModelBase, IDisposable
{
    [ObservableProperty] private string _displayName;

    protected NavigationNode(string nodeId, string displayName, Symbol icon, IconVariant iconVariant = IconVariant.Regular)
    {
        NodeId = nodeId;
        _displayName = displayName;
        Icon = icon;
        IconVariant = iconVariant;
    }

    public string NodeId { get; }
    public Symbol Icon { get; }
    public IconVariant IconVariant { get; }
    public ObservableCollection<NavigationNode> Children { get; } = new();

    public virtual void Dispose()
    {
        foreach (var child in Children)
            child.Dispose();
    }
}
