namespace Subsoilnomics.Enums;

/// <summary>
/// Тип актива для расчета амортизации
/// </summary>
public enum AssetType
{
    /// <summary>
    /// Непроизводственный, Семейства 1-7
    /// </summary>
    NonProduction,
    /// <summary>
    /// Производственный, Семейства 1-7
    /// </summary>
    Rate,
    /// <summary>
    /// Производственный, Семейства 8-9
    /// </summary>
    Linear
}
