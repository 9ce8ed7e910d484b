/*
 * Bindable table row of three text cells, each starting empty.
 */
namespace Subsoilnomics.UI.ViewModels
{
    public class EfficiencyIndicatorRow
    {
        public string Indicator { get; set; } = "";
        public string Unit { get; set; } = "";
        public string Value { get; set; } = "";
    }
}
