using Subsoilnomics.Models.Input;

namespace Subsoilnomics.Interfaces;

/// <summary>
/// Контракт для получения входных данных расчета и проектов.
/// </summary>
public interface IInputDataProvider
{
    /// <summary>
    /// Получает общие данные проекта и основные параметры.
    /// </summary>
    /// <returns>Данные проекта.</returns>
    GeneralData GetGeneralData();
}
