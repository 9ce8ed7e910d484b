/*
 * An exception that carries a failed ValidationResult; its message joins all error strings with
 * spaces after a fixed prefix.
 */
namespace Subsoilnomics.Validation;

public class ValidationException : Exception
{
    public ValidationResult ValidationResult { get; }

    public ValidationException(ValidationResult validationResult) : base("Ошибка валидации: " + string.Join(" ", validationResult.Errors))
    {
        ValidationResult = validationResult;
    }
}
