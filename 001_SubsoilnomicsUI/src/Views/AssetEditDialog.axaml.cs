/*
 * Avalonia window whose second constructor builds an AssetEditViewModel from the asset, general
 * data, this window and a new DialogService, then binds it as DataContext.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.Views;

public partial class AssetEditDialog : Window
{
    public AssetEditDialog()
    {
        InitializeComponent();
    }

    public AssetEditDialog(Asset asset, GeneralData generalData, bool isNewAsset)
    {
        InitializeComponent();
        var dialogService = new DialogService();
        ViewModel = new AssetEditViewModel(asset, generalData, this, dialogService, isNewAsset);
        DataContext = ViewModel;
    }

    /// <summary>
    /// Only the three-argument constructor assigns this; after the parameterless one it stays null.
    /// </summary>
    public AssetEditViewModel ViewModel { get; private set; } = null!;
}
