/*
 * Asset is the observable, JSON-polymorphic base model for a project asset. The "$type"
 * discriminator selects the linear-depreciation, rate-depreciation or non-production subclass on
 * deserialization. The CommunityToolkit source generator turns each [ObservableProperty] field
 * into a public property that raises change notifications.
 */
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.ComponentModel;
using Subsoilnomics.Enums;

namespace Subsoilnomics.Models.Input;

/// <summary>
/// Актив
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(LinearDepreciationAsset), "Linear")]
[JsonDerivedType(typeof(RateDepreciationAsset), "Rate")]
[JsonDerivedType(typeof(NonProductionAsset), "NonProduction")]
public partial class Asset : ObservableObject
{
    /// <summary>
    /// A new Guid is generated per instance, and Clone copies it, so a clone keeps the original's
    /// identity.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    [ObservableProperty]
    private string _name = string.Empty;
    [ObservableProperty]
    private AssetType _type;
    [ObservableProperty]
    private int _quantity;
    [ObservableProperty]
    private string _taxObjectType = string.Empty;
    [ObservableProperty]
    private decimal _taxBaseValue;

    public bool IsProductionAsset => Type == AssetType.Linear || Type == AssetType.Rate;
    public bool IsNonProductionAsset => Type == AssetType.NonProduction;

    /// <summary>
    /// The result is a plain Asset, so subclasses must override this to keep their own fields and
    /// runtime type.
    /// </summary>
    public virtual Asset Clone()
    {
        return new Asset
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
