/*
 * Backs the dialog that creates or edits one asset. Input fields are bound as strings and parsed
 * only when Save passes validation. For a new asset, the values are written into the working
 * object, which the type selector may replace with an instance of another class. For an existing
 * asset, the values are written straight into the passed-in object, and a changed name is pushed
 * into every project's name lists and investment-program grid. The dialog closes with true after a
 * save and false on cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Enums;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Helpers;
using Subsoilnomics.UI.Services;
using Subsoilnomics.UI.ViewModels;

namespace Subsoilnomics.UI.ViewModels
{
    public partial class AssetEditViewModel : ViewModelBase
    {
        /// <summary>
        /// Serves as the parent for error dialogs, and is closed with a bool result that the caller
        /// reads from ShowDialog&lt;bool&gt;.
        /// </summary>
        private readonly Window _ownerWindow;
        /// <summary>
        /// Supplies the Projects and AllAssets that Save scans when an existing asset is renamed.
        /// </summary>
        private readonly GeneralData _generalData;
        private readonly bool _isNewAsset;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Holds the passed instance for a new asset, or a clone for an existing one. For a new
        /// asset, OnAssetTypeIndexChanged may swap it for an object of another class.
        /// </summary>
        private Asset _asset;
        /// <summary>
        /// Stays null for a new asset. Otherwise it is the caller's own object, which Save edits in
        /// place.
        /// </summary>
        private readonly Asset? _originalAsset;

        [ObservableProperty]
        private string _name = "";

        [ObservableProperty]
        private int _assetTypeIndex;

        /// <summary>
        /// Numeric inputs are kept as text so partial or invalid input can be typed; they are
        /// converted only in Save.
        /// </summary>
        [ObservableProperty]
        private string _quantity = "";

        [ObservableProperty]
        private string _initialCost = "";

        [ObservableProperty]
        private string _residualCost = "";

        [ObservableProperty]
        private string _usefulLife = "";

        [ObservableProperty]
        private string _taxBaseValue = "";

        [ObservableProperty]
        private string _taxObjectType = "";

        public IReadOnlyList<string> AvailableTaxObjectTypes =>
            TaxTypeRegistry.StandardTaxObjectTypes;

        
        public bool IsNewAsset => _isNewAsset;

        /// <summary>
        /// The caller reads this after a successful close to get the new asset, which may be a
        /// different object from the one passed in if the type was changed.
        /// </summary>
        public Asset Asset => _asset;

        public bool IsLinear => AssetTypeIndex == (int)AssetType.Linear;

        public bool IsRate => AssetTypeIndex == (int)AssetType.Rate;

        public bool IsNonProduction => AssetTypeIndex == (int)AssetType.NonProduction;

        /// <summary>
        /// Initial cost is shown and validated for both depreciation kinds (linear and rate) but
        /// not for non-production assets.
        /// </summary>
        public bool IsProduction => IsLinear || IsRate;

        public AssetEditViewModel(Asset asset, GeneralData generalData, Window ownerWindow,
            IDialogService dialogService, bool isNewAsset = false)
        {
            _ownerWindow = ownerWindow;
            _generalData = generalData;
            _isNewAsset = isNewAsset;
            _dialogService = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            if (isNewAsset)
            {
                _originalAsset = null;
                _asset = asset;
            }
            else
            {
                _originalAsset = asset;
                // The clone only feeds the initial field values; Save writes to _originalAsset,
                // not to this copy.
                _asset = _originalAsset.Clone();
            }

            Name = _asset.Name;
            TaxObjectType = _asset.TaxObjectType;

            // Set after Name and TaxObjectType so that a type-triggered rebuild of a new asset
            // already carries them. The lines below read _asset, which may by then be the rebuilt
            // object.
            AssetTypeIndex = (int)_asset.Type;
            // Zero is shown as an empty field, so a fresh asset with Quantity 0 opens with a blank
            // box instead of "0".
            Quantity = _asset.Quantity > 0 ? _asset.Quantity.ToString() : "";
            TaxBaseValue = _asset.TaxBaseValue > 0 ? _asset.TaxBaseValue.ToString() : "";

            if (_asset is ProductionAsset pa)
            {
                InitialCost = pa.InitialCost > 0 ? pa.InitialCost.ToString() : "";
            }

            if (_asset is LinearDepreciationAsset la)
            {
                ResidualCost = la.ResidualCost > 0 ? la.ResidualCost.ToString() : "";
                UsefulLife = la.UsefulLife > 0 ? la.UsefulLife.ToString() : "";
            }
        }

        [RelayCommand]
        private async Task Save()
        {
            // Валидация Имени (обязательно)
            var trimmedName = Name.Trim();
            // Checks run in a fixed order, and the first failure shows an error and returns,
            // leaving the dialog open with the input untouched.
            if (string.IsNullOrEmpty(trimmedName))
            {
                await ShowErrorDialog("Наименование актива не может быть пустым.");
                return;
            }

            // Валидация Количества (обязательно)
            var (qtyValid, qtyError) = ValidationHelper.ValidateInt(Quantity, "Количество", required: true);
            if (!qtyValid)
            {
                await ShowErrorDialog(qtyError!);
                return;
            }

            // Валидация InitialCost (только для производственных активов)
            if (IsProduction)
            {
                var (costValid, costError) = ValidationHelper.ValidateDecimal(
                    InitialCost, "Первоначальная стоимость", required: true);
                if (!costValid)
                {
                    await ShowErrorDialog(costError!);
                    return;
                }
            }

            // Валидация UsefulLife (только для линейного метода)
            if (IsLinear)
            {
                var (usefulValid, usefulError) = ValidationHelper.ValidateInt(UsefulLife, "Срок полезного использования", required: true);
                if (!usefulValid)
                {
                    await ShowErrorDialog(usefulError!);
                    return;
                }

                // Валидация ResidualCost
                var (residualValid, residualError) = ValidationHelper.ValidateDecimal(
                    ResidualCost, "Остаточная стоимость", required: true);
                if (!residualValid)
                {
                    await ShowErrorDialog(residualError!);
                    return;
                }
            }

            // Валидация TaxBaseValue (для всех типов активов)
            var (taxBaseValid, taxBaseError) = ValidationHelper.ValidateDecimal(
                TaxBaseValue, "База для расчёта налога", required: true);
            if (!taxBaseValid)
            {
                await ShowErrorDialog(taxBaseError!);
                return;
            }

            // Вычисляем значения после всех проверок
            int qty = string.IsNullOrWhiteSpace(Quantity) ? 0 : int.Parse(Quantity);
            decimal icost = string.IsNullOrWhiteSpace(InitialCost) ? 0 : decimal.Parse(InitialCost);
            int ulife = string.IsNullOrWhiteSpace(UsefulLife) ? 0 : int.Parse(UsefulLife);
            decimal rcost = string.IsNullOrWhiteSpace(ResidualCost) ? 0 : decimal.Parse(ResidualCost);
            decimal taxBase = string.IsNullOrWhiteSpace(TaxBaseValue) ? 0 : decimal.Parse(TaxBaseValue);

            // A new asset is filled in place; the caller then adds this same object to its list.
            if (_isNewAsset)
            {
                _asset.Name = trimmedName;
                _asset.Quantity = qty;
                _asset.TaxObjectType = TaxObjectType.Trim();
                _asset.TaxBaseValue = taxBase;

                // Type is stored from the selector, while the class of _asset was already chosen
                // by OnAssetTypeIndexChanged.
                _asset.Type = (AssetType)AssetTypeIndex;

                // Set values based on current asset type
                if (_asset is ProductionAsset productionAsset)
                {
                    productionAsset.InitialCost = icost;
                }

                if (_asset is LinearDepreciationAsset linearAsset)
                {
                    linearAsset.ResidualCost = rcost;
                    linearAsset.UsefulLife = ulife;
                }
            }
            else if (_originalAsset != null)
            {
                var oldName = _originalAsset.Name;
                var assetId = _originalAsset.Id;

                // Renaming propagates only when the name really changes and an old name existed,
                // because the project lists refer to assets by name.
                if (oldName != trimmedName && !string.IsNullOrEmpty(oldName))
                {
                    foreach (var project in _generalData.Projects)
                    {
                        UpdateAssetNameInList(project.LinearAssets, assetId, oldName, trimmedName, _generalData.AllAssets);
                        UpdateAssetNameInList(project.ProductionAssets, assetId, oldName, trimmedName, _generalData.AllAssets);
                        UpdateAssetNameInList(project.NonProductionAssets, assetId, oldName, trimmedName, _generalData.AllAssets);

                        // The investment program is a two-dimensional grid of asset names, and
                        // every cell equal to the old name is rewritten.
                        if (project.InvestmentProgram != null)
                        {
                            int rows = project.InvestmentProgram.GetLength(0);
                            int cols = project.InvestmentProgram.GetLength(1);
                            for (int r = 0; r < rows; r++)
                            {
                                for (int c = 0; c < cols; c++)
                                {
                                    if (project.InvestmentProgram[r, c] == oldName)
                                    {
                                        // This identity check does not depend on the cell, so
                                        // within one save it gives the same answer for every
                                        // matching cell.
                                        if (_generalData.AllAssets.Any(a => a.Id == assetId))
                                        {
                                            project.InvestmentProgram[r, c] = trimmedName;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Update original asset fields
                _originalAsset.Name = trimmedName;
                // Fields go directly into the caller's object, so the edit is visible in its
                // collection without replacing the item.
                _originalAsset.Quantity = qty;
                _originalAsset.TaxObjectType = TaxObjectType.Trim();
                _originalAsset.TaxBaseValue = taxBase;
                _originalAsset.Type = (AssetType)AssetTypeIndex;

                // Set values based on current asset type
                if (_originalAsset is ProductionAsset productionAsset)
                {
                    productionAsset.InitialCost = icost;
                }

                if (_originalAsset is LinearDepreciationAsset linearAsset)
                {
                    linearAsset.ResidualCost = rcost;
                    linearAsset.UsefulLife = ulife;
                }
            }

            // Passes true as the dialog result, which the opener treats as "saved".
            _ownerWindow.Close(true);
        }

        [RelayCommand]
        private void Cancel()
        {
            // Closes with false, so nothing has been written to either asset object.
            _ownerWindow.Close(false);
        }

        /// <summary>
        /// Replaces only the first entry equal to oldName and then stops. It does nothing if no
        /// asset in allAssets has targetId.
        /// </summary>
        private void UpdateAssetNameInList(List<string> list, Guid targetId, string oldName,
            string newName, IList<Asset> allAssets)
        {
            if (!allAssets.Any(a => a.Id == targetId))
                return;

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == oldName)
                {
                    list[i] = newName;
                    return;
                }
            }
        }

        
        /// <summary>
        /// Runs from the generated setter only when the index actually changes, then re-raises the
        /// derived flags so type-specific fields show or hide.
        /// </summary>
        partial void OnAssetTypeIndexChanged(int value)
        {
            OnPropertyChanged(nameof(IsLinear));
            OnPropertyChanged(nameof(IsRate));
            OnPropertyChanged(nameof(IsNonProduction));
            OnPropertyChanged(nameof(IsProduction));

            // Only new assets change class. An existing asset keeps its class here, and Save only
            // updates its Type.
            if (_isNewAsset)
            {
                var existingId = _asset.Id;
                // A failed parse, including an empty field, leaves the out value at 0, so the
                // rebuilt object gets zeros for such fields.
                int.TryParse(Quantity, out var quantity);
                decimal.TryParse(TaxBaseValue, out var taxBase);
                decimal.TryParse(InitialCost, out var initCost);
                int.TryParse(UsefulLife, out var usefulLife);
                decimal.TryParse(ResidualCost, out var residualCost);

                // Index 0 gives NonProductionAsset, 1 gives RateDepreciationAsset, and 2 gives
                // LinearDepreciationAsset. Each keeps the same Id and copies the current field
                // values; any other index keeps the current object.
                _asset = value switch
                {
                    0 => new NonProductionAsset
                    {
                        Id = existingId,
                        Name = Name,
                        Quantity = quantity,
                        TaxObjectType = TaxObjectType,
                        TaxBaseValue = taxBase
                    },
                    1 => new RateDepreciationAsset
                    {
                        Id = existingId,
                        Name = Name,
                        InitialCost = initCost,
                        Quantity = quantity,
                        TaxObjectType = TaxObjectType,
                        TaxBaseValue = taxBase
                    },
                    2 => new LinearDepreciationAsset
                    {
                        Id = existingId,
                        Name = Name,
                        InitialCost = initCost,
                        Quantity = quantity,
                        UsefulLife = usefulLife,
                        ResidualCost = residualCost,
                        TaxObjectType = TaxObjectType,
                        TaxBaseValue = taxBase
                    },
                    _ => _asset
                };
                // Type is set even when the fallback branch kept the old object.
                _asset.Type = (AssetType)value;
            }
        }

        /// <summary>
        /// Every validation failure in Save goes through here, shown over the edit window under one
        /// fixed title.
        /// </summary>
        private async Task ShowErrorDialog(string message)
        {
            await _dialogService.ShowErrorAsync(_ownerWindow, message, "Ошибка ввода");
        }
    }
}
