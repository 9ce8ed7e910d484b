namespace Subsoilnomics.Models.Output;

/// <summary>
/// Результаты расчета Денежных потоков от операционной и инвестиционной деятельности
/// </summary>
public class CashFlowResult
{
    public List<CashFlowRow> Rows { get; set; } = new();
}

public class CashFlowRow
{
    public string Number { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Unit { get; set; } = string.Empty;
    /// <summary>
    /// Holds one value per project year. Defaults to an empty array rather than null.
    /// </summary>
    public decimal[] YearValues { get; set; } = Array.Empty<decimal>();
    public decimal Total { get; set; }
    /// <summary>
    /// Header rows group the rows that follow and may leave values unset.
    /// </summary>
    public bool IsSectionHeader { get; set; }
}
