namespace Subsoilnomics.Enums;

/// <summary>
/// Метод определения налога
/// </summary>
public enum TaxCalculationMethod
{
    /// <summary>
    /// По фиксированной сумме
    /// </summary>
    Fixed,
    /// <summary>
    /// По процентной ставке
    /// </summary>
    ByRate
}
