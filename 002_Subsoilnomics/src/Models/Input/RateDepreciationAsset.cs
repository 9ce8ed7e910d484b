/*
 * Production asset depreciated at a fixed rate, which carries only the inherited initial cost and
 * has no residual cost or useful life. The constructor sets Type to Rate.
 */
using Subsoilnomics.Enums;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Актив метода начисления амортизации с фиксированной ставкой.
    /// </summary>
    public class RateDepreciationAsset : ProductionAsset
    {
        public RateDepreciationAsset()
        {
            Type = AssetType.Rate;
        }

        /// <summary>
        /// Copies the base Asset fields and InitialCost into a new instance with the same Id.
        /// </summary>
        public override Asset Clone()
        {
            return new RateDepreciationAsset
            {
                Id = Id,
                Name = Name,
                Type = Type,
                Quantity = Quantity,
                TaxObjectType = TaxObjectType,
                TaxBaseValue = TaxBaseValue,
                InitialCost = InitialCost
            };
        }
    }
}
