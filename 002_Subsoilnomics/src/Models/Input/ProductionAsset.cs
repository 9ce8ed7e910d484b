using CommunityToolkit.Mvvm.ComponentModel;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Производственный актив (ПМП, ПМПН, нематериальный), непосредственно участвующий в добыче.
    /// </summary>
    public abstract partial class ProductionAsset : Asset
    {
        /// <summary>
        /// Shared by linear and rate assets, so both Clone overrides must copy it.
        /// </summary>
        [ObservableProperty]
        private decimal _initialCost;
    }
}
