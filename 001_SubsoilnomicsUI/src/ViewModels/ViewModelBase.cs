using CommunityToolkit.Mvvm.ComponentModel;

namespace Subsoilnomics.UI.ViewModels;

/// <summary>
/// Base of the program's view models.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
}
