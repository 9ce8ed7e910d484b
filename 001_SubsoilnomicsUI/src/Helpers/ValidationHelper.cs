/*
 * Checks raw field text before the view models parse it, and returns a pass flag together with a
 * Russian message naming the field. Blank text passes unless the field is required. Otherwise the
 * text must parse, and then meet the sign rules in order, so the first rule that fails decides the
 * message.
 */
namespace Subsoilnomics.UI.Helpers;

/// <summary>
/// Checks the text of an input field before the view models parse it (current culture, as they do).
/// </summary>
public static class ValidationHelper
{
    public static (bool isValid, string error) ValidateDecimal(string? text, string fieldName,
        bool isPositive = false, bool required = false, bool notNegative = false)
    {
        if (string.IsNullOrWhiteSpace(text))
            return required ? (false, $"Поле «{fieldName}» обязательно для заполнения.") : (true, "");
        // TryParse without a culture uses the current culture, so the decimal separator follows
        // it.
        if (!decimal.TryParse(text, out var value))
            return (false, $"Поле «{fieldName}» должно быть числом.");
        // With both isPositive and notNegative set, zero and negatives already stop here; the
        // notNegative check matters only when it is used alone.
        if (isPositive && value <= 0)
            return (false, $"Поле «{fieldName}» должно быть больше нуля.");
        if (notNegative && value < 0)
            return (false, $"Поле «{fieldName}» не может быть отрицательным.");
        return (true, "");
    }

    /// <summary>
    /// Same order as ValidateDecimal but with no not-negative rule; text such as 2.5 fails as not
    /// an integer.
    /// </summary>
    public static (bool isValid, string error) ValidateInt(string? text, string fieldName,
        bool isPositive = false, bool required = false)
    {
        if (string.IsNullOrWhiteSpace(text))
            return required ? (false, $"Поле «{fieldName}» обязательно для заполнения.") : (true, "");
        if (!int.TryParse(text, out var value))
            return (false, $"Поле «{fieldName}» должно быть целым числом.");
        if (isPositive && value <= 0)
            return (false, $"Поле «{fieldName}» должно быть больше нуля.");
        return (true, "");
    }
}
