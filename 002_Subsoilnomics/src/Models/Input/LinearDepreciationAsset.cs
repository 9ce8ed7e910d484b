/*
 * Production asset with linear depreciation that adds residual cost and useful life to the
 * inherited initial cost. The constructor fixes Type to Linear.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Subsoilnomics.Enums;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Актив линейного метода амортизации.
    /// </summary>
    public partial class LinearDepreciationAsset : ProductionAsset
    {
        [ObservableProperty]
        private decimal _residualCost;

        [ObservableProperty]
        private int _usefulLife;

        public LinearDepreciationAsset()
        {
            Type = AssetType.Linear;
        }

        /// <summary>
        /// Builds a new instance that copies the base Asset fields, InitialCost, ResidualCost and
        /// UsefulLife, keeping the same Id rather than generating a new one.
        /// </summary>
        public override Asset Clone()
        {
            return new LinearDepreciationAsset
            {
                Id = Id,
                Name = Name,
                Type = Type,
                Quantity = Quantity,
                TaxObjectType = TaxObjectType,
                TaxBaseValue = TaxBaseValue,
                InitialCost = InitialCost,
                ResidualCost = ResidualCost,
                UsefulLife = UsefulLife
            };
        }
    }
}
