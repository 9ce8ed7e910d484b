namespace Subsoilnomics.Enums;

/// <summary>
/// Результат оценки рисков и эффективности проекта
/// </summary>
public enum EvaluationResult
{
    /// <summary>
    /// Не определено
    /// </summary>
    Undefined,
    /// <summary>
    /// Эффективен
    /// </summary>
    Effective,
    /// <summary>
    /// Менее эффективен
    /// </summary>
    LessEffective,
    /// <summary>
    /// Безубыточен
    /// </summary>
    BreakEven,
    /// <summary>
    /// Неэффективен
    /// </summary>
    Ineffective
}
