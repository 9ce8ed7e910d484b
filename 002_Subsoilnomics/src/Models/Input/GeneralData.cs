/*
 * Holds a project's general input values as observable state: each [ObservableProperty] field gets
 * a generated public property that raises change notifications when set. The constructor only
 * fills strings and collections, leaving numeric fields at zero.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace Subsoilnomics.Models.Input;

/// <summary>
/// Общие данные проекта.
/// </summary>
public partial class GeneralData : ObservableObject
{
    /// <summary>
    /// The toolkit generates a PascalCase property for each field (projectName becomes
    /// ProjectName); assigning the field directly bypasses the notification.
    /// </summary>
    [ObservableProperty] private string projectName;
    [ObservableProperty] private string depositName;
    [ObservableProperty] private int firstYear;
    [ObservableProperty] private int operationPeriod;
    [ObservableProperty] private int calculationHorizon;
    [ObservableProperty] private decimal discountRate;

    [ObservableProperty] private string extractionUnscaledUnit;
    [ObservableProperty] private string extractionUnit;
    [ObservableProperty] private decimal maxCapacityReduction;
    [ObservableProperty] private string productUnscaledUnit;
    [ObservableProperty] private string productUnit;
    [ObservableProperty] private int decimalPlaces;

    [ObservableProperty] private decimal extractionScale;
    [ObservableProperty] private decimal productScale;
    [ObservableProperty] private string costUnscaledUnit;
    [ObservableProperty] private string costUnit;
    [ObservableProperty] private decimal costScale;

    /// <summary>
    /// Replacing a whole collection notifies through the property, while adding or removing items
    /// notifies only through the collection's own CollectionChanged event.
    /// </summary>
    [ObservableProperty] private ObservableCollection<Tax> taxes;
    [ObservableProperty] private ObservableCollection<ProductType> productTypes;
    [ObservableProperty] private ObservableCollection<Asset> allAssets;
    [ObservableProperty] private ObservableCollection<InvestmentProject> projects;

    [ObservableProperty] private decimal balanceReserves;
    [ObservableProperty] private decimal commonLosses;
    /// <summary>
    /// Amounts and their percent counterparts, such as CommonLosses and CommonLossesPercent, are
    /// stored separately; nothing in this class keeps them consistent.
    /// </summary>
    [ObservableProperty] private decimal commonLossesPercent;
    [ObservableProperty] private decimal repayableReserves;
    [ObservableProperty] private decimal operationalLosses;
    [ObservableProperty] private decimal operationalLossesPercent;
    [ObservableProperty] private decimal industrialReserves;
    [ObservableProperty] private decimal dilution;
    [ObservableProperty] private decimal dilutionPercent;
    [ObservableProperty] private decimal operationalReserves;
    [ObservableProperty] private decimal strippingRatio;
    [ObservableProperty] private decimal productionCapacity;
    [ObservableProperty] private decimal miningMass;
    [ObservableProperty] private TableStyle tableStyle;
    [ObservableProperty] private int minCapacityMethod;
    [ObservableProperty] private decimal grade;

    /// <summary>
    /// Strings become string.Empty and collections become empty so they start non-null; tableStyle
    /// is not assigned and keeps its type's default.
    /// </summary>
    public GeneralData()
    {
        ProjectName = string.Empty;
        DepositName = string.Empty;
        ExtractionUnscaledUnit = string.Empty;
        ExtractionUnit = string.Empty;
        ProductUnscaledUnit = string.Empty;
        ProductUnit = string.Empty;
        CostUnscaledUnit = string.Empty;
        CostUnit = string.Empty;

        // Each [] creates a new ObservableCollection, so separate GeneralData instances never
        // share these lists.
        Taxes = [];
        ProductTypes = [];
        AllAssets = [];
        Projects = [];
    }
}
