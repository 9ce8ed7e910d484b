/*
 * Asset held outside extraction that has no initial cost or depreciation data. The constructor
 * sets Type to NonProduction, and Clone creates a new instance that copies the base Asset fields
 * and keeps the same Id.
 */
using Subsoilnomics.Enums;

namespace Subsoilnomics.Models.Input
{
    /// <summary>
    /// Непроизводственный актив (основные средства, не используемые в добычном производстве).
    /// </summary>
    public class NonProductionAsset : Asset
    {
        public NonProductionAsset()
        {
            Type = AssetType.NonProduction;
        }

        public override Asset Clone()
        {
            return new NonProductionAsset
            {
                Id = Id,
                Name = Name,
                Type = Type,
                Quantity = Quantity,
                TaxObjectType = TaxObjectType,
                TaxBaseValue = TaxBaseValue
            };
        }
    }
}
