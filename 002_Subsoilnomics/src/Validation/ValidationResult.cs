/*
 * Collects error messages; the result is valid exactly when none have been added.
 */
namespace Subsoilnomics.Validation;

public class ValidationResult
{
    public List<string> Errors { get; set; } = new();
    public bool IsValid => Errors.Count == 0;
}
