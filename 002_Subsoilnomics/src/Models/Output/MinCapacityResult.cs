/*
 * Each point pairs a capacity reduction percent with the resulting capacity and NPV, alongside the
 * minimum acceptable capacity and the allowed reduction percent.
 */
namespace Subsoilnomics.Models.Output;

/// <summary>
/// Минимально приемлемая производственная мощность предприятия
/// </summary>
public class MinCapacityResult
{
    public List<MinCapacityPoint> Points { get; set; } = [];
    public decimal MinCapacityValue { get; set; }
    public decimal AllowedReductionPercent { get; set; }
}

public class MinCapacityPoint
{
    public decimal CapacityReductionPercent { get; set; }
    public decimal ProductionCapacity { get; set; }
    public decimal Npv { get; set; }
}
