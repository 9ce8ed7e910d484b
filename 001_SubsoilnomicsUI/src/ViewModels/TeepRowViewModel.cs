/*
 * Holds one text row: number, indicator name, unit and string values.
 */
namespace Subsoilnomics.UI.ViewModels;

public class TeepRowViewModel
{
    public string Number { get; set; } = "";
    public string IndicatorName { get; set; } = "";
    public string Unit { get; set; } = "";
    public List<string> Values { get; set; } = new();
}
