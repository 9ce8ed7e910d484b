namespace Subsoilnomics.Models.Input;

/// <summary>
/// Статус лицензии пользователя
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// Без лицензии
    /// </summary>
    NotLicensed,
    /// <summary>
    /// Активна
    /// </summary>
    Active,
    /// <summary>
    /// Скоро заканчивается
    /// </summary>
    ExpiringSoon,
    /// <summary>
    /// Срок действия истек
    /// </summary>
    Expired,
    /// <summary>
    /// Неограниченная
    /// </summary>
    Perpetual
}
