/*
 * Bundles the input data, one result per evaluated project, and the name of the project judged
 * most effective.
 */
using Subsoilnomics.Models.Input;

namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результат расчета проекта
/// </summary>
public class CalculationResult
{
    public GeneralData GeneralData { get; set; } = new();
    public List<ProjectResult> ProjectResults { get; set; } = [];
    public string MostEffectiveProjectName { get; set; } = string.Empty;
}
