using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Input;
using Subsoilnomics.Enums;
using Subsoilnomics.Models.Input;
using Subsoilnomics.UI.Views;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Subsoilnomics.UI.ViewModels
{
    /// <summary>
    /// ViewModel для управления списком основных и нематериальных активов в UI
    /// </summary>
    public partial class AssetsViewModel : ViewModelBase
    {
        private readonly Window _ownerWindow;
        private readonly Action<bool> _closeDialog;
        private readonly GeneralData _generalData;
        /// <summary>
        /// The collection the caller passed in. It is changed only in Save, where its contents are
        /// replaced by the working list.
        /// </summary>
        private readonly ObservableCollection<Asset> _originalAssets;

        /// <summary>
        /// Копия активов для редактирования в диалоге.
        /// При сохранении изменения переносятся в оригинальную коллекцию через _originalAssets.
        /// </summary>
        public ObservableCollection<Asset> Assets { get; }

        /// <summary>
        /// Создаёт сессионные копии активов для работы в диалоге.
        /// Редактирование, добавление и удаление влияют только на копию.
        /// </summary>
        /// <param name="generalData">Ссылка на общие данные проекта для получения списка доступных активов</param>
        /// <param name="assets">Оригинальная коллекция активов для копирования</param>
        /// <param name="ownerWindow">Родительское окно диалога для отображения дочерних диалогов</param>
        /// <param name="closeDialog">Делегат для закрытия текущего диалога</param>
        /// <remarks>runtime-time: O(n) копирование | memory: O(n) полная копия структур Asset</remarks>
        public AssetsViewModel(GeneralData generalData, ObservableCollection<Asset> assets, Window ownerWindow, Action<bool> closeDialog)
        {
            _generalData = generalData;
            _ownerWindow = ownerWindow;
            _closeDialog = closeDialog;
            _originalAssets = assets;
            // Cloning lets Cancel discard additions and removals. Each element is a copy, so edits
            // made through EditAsset apply to the copy.
            var clonedList = assets.Select(a => a.Clone()).ToList();
            Assets = new ObservableCollection<Asset>(clonedList);
        }

        [RelayCommand]
        private async Task EditAsset(Asset? asset)
        {
            if (asset is null)
            {
                return;
            }

            // The edit dialog gets the copy from Assets, and its result is ignored. Changes reach
            // the caller's collection only through Save.
            var editDialog = new AssetEditDialog(asset, _generalData, isNewAsset: false);
            await editDialog.ShowDialog(_ownerWindow);
        }

        [RelayCommand]
        private void RemoveAsset(Asset? asset)
        {
            if (asset != null)
            {
                Assets.Remove(asset);
            }
        }

        [RelayCommand]
        private void Save()
        {
            // Перезаписываем коллекцию _originalAssets полностью
            _originalAssets.Clear();
            foreach (var asset in Assets)
            {
                _originalAssets.Add(asset);
            }
            _closeDialog(true);
        }

        [RelayCommand]
        private void Cancel()
        {
            _closeDialog(false);
        }

        [RelayCommand]
        private async Task AddLinearAsset()
        {
            await OpenEditDialog(new LinearDepreciationAsset());
        }

        [RelayCommand]
        private async Task AddRateAsset()
        {
            await OpenEditDialog(new RateDepreciationAsset());
        }

        [RelayCommand]
        private async Task AddNonProductionAsset()
        {
            await OpenEditDialog(new NonProductionAsset());
        }

        private async Task OpenEditDialog(Asset newAsset)
        {
            var editDialog = new AssetEditDialog(newAsset, _generalData, isNewAsset: true);
            
            // ShowDialog<bool> возвращает true при сохранении, false при отмене
            if (await editDialog.ShowDialog<bool>(_ownerWindow))
            {
                // Добавляем актив в список, как только Save выполнен
                if (editDialog.ViewModel?.Asset != null)
                {
                    Assets.Add(editDialog.ViewModel.Asset);        
                }
            }
        }
    }
}
