/*
 * Checks single rules of the calculation on the sample document. These cover how projects are
 * rated against one another by NPV, where transport-tax bands start and end, and when the
 * break-even search finds a root. They also cover how a linear asset is renewed from the
 * investment program, and an IRR above the first bound. Each test edits the document in memory and
 * recalculates through UiInputDataProvider or through one calculator.
 */
using Subsoilnomics.Enums;
using Subsoilnomics.Models.Input;
using Subsoilnomics.Providers;
using Subsoilnomics.Services;

namespace Subsoilnomics.Tests;

public class RuleTests
{
    /// <summary>
    /// Builds a project that shares the template's assets, calendars and costs, with one product's
    /// output over five years scaled by productScale. For example, 0.8 gives 64, 80, 80, 80, 72,
    /// and 0 gives no output at all.
    /// </summary>
    private static InvestmentProject CopyOf(InvestmentProject p, string name, decimal productScale) => new()
    {
        Name = name,
        LinearAssets = [.. p.LinearAssets],
        ProductionAssets = [.. p.ProductionAssets],
        NonProductionAssets = [.. p.NonProductionAssets],
        ExtractionCalendar = [.. p.ExtractionCalendar],
        ProductCalendar = new decimal[,] { { 80 * productScale, 100 * productScale, 100 * productScale, 100 * productScale, 90 * productScale } },
        OtherCapitalCosts = p.OtherCapitalCosts,
        DirectCosts = p.DirectCosts,
        FixedPayroll = p.FixedPayroll,
        InvestmentProgram = p.InvestmentProgram,
        WorkingCapital = p.WorkingCapital
    };

    [Fact]
    public void ProjectsAreRankedByNpv()
    {
        var data = LoadWithLandOnlyAsset();
        var template = data.Projects[0];
        data.Projects.Clear();
        data.Projects.Add(CopyOf(template, "Слабый", 0.8m));
        data.Projects.Add(CopyOf(template, "Убыточный", 0m));
        // The projects are added in a different order from the expected ranking, so the best one
        // must be picked by NPV, not by position.
        data.Projects.Add(CopyOf(template, "Лучший", 1m));
        // No costs, no assets with a tax base and no output: NPV is exactly zero.
        data.Projects.Add(new InvestmentProject
        {
            Name = "Нулевой", NonProductionAssets = ["Склад"], ExtractionCalendar = new decimal[5],
            ProductCalendar = new decimal[1, 5]
        });

        // The UI provider is needed because the project list was rebuilt in memory.
        var result = new CalculationService(new UiInputDataProvider(data)).Calculate();

        var evaluation = result.ProjectResults.ToDictionary(r => r.ProjectName, r => r.Evaluation);
        // Scale 1 is Effective, scale 0.8 is LessEffective, the zero project is BreakEven, and
        // scale 0 is Ineffective.
        Assert.Equal(EvaluationResult.Effective, evaluation["Лучший"]);
        Assert.Equal(EvaluationResult.LessEffective, evaluation["Слабый"]);
        Assert.Equal(EvaluationResult.BreakEven, evaluation["Нулевой"]);
        Assert.Equal(EvaluationResult.Ineffective, evaluation["Убыточный"]);
        Assert.Equal("Лучший", result.MostEffectiveProjectName);
    }

    private static GeneralData LoadWithLandOnlyAsset()
    {
        var data = CalculationTests.LoadDocument();
        // The zero project lists Склад by name, so an asset with that exact name must exist in the
        // document.
        data.AllAssets.Add(new NonProductionAsset { Name = "Склад", Quantity = 1 });
        return data;
    }

    [Fact]
    public void TransportTaxBandsAreHalfOpenAndAPowerOutsideEveryBandIsAnError()
    {
        var data = CalculationTests.LoadDocument();
        var truck = data.AllAssets.First(a => a.Name == "Самосвал");
        var calculator = new TransportTaxCalculator();

        // 200 is the start of the band from 200 and falls inside it: 200 × 85 × 2 / 1000 = 34.
        truck.TaxBaseValue = 200;
        var row = calculator.Calculate(data.Projects[0], data)!.Rows[0];
        Assert.Equal(85m, row.TaxRate);
        Assert.Equal(200m * 85 * 2 / 1000, row.TaxAmount);

        // 199 falls in the band below, rated 50, so a band includes its start and excludes its
        // end.
        truck.TaxBaseValue = 199;
        Assert.Equal(50m, calculator.Calculate(data.Projects[0], data)!.Rows[0].TaxRate);

        // 1000 lies outside every band here, so Calculate throws instead of returning a row.
        truck.TaxBaseValue = 1000;
        Assert.Throws<InvalidOperationException>(() => calculator.Calculate(data.Projects[0], data));
    }

    [Fact]
    public void BreakEvenSearchFindsTheRootOnlyWhenTheSignChanges()
    {
        var solver = new BinarySearchSolver();

        // f(m) = 100(m − 2.5) goes from −240 at 0.1 to 750 at 10; the sign changes, so the root
        // 2.5 is found within the tolerance tested.
        var root = solver.Solve(m => 100m * (m - 2.5m), 0.1m, 10m);
        Assert.InRange(root!.Value, 2.499m, 2.501m);

        // m + 1 stays positive over the whole range, from 1.1 to 11, so there is no sign change
        // and the result is null.
        Assert.Null(solver.Solve(m => m + 1m, 0.1m, 10m));
    }

    [Fact]
    public void ALinearAssetIsRenewedFromTheInvestmentProgramUpToTheLastYear()
    {
        var data = CalculationTests.LoadDocument();
        // 13 000 000 residual less 2 500 000 a year reaches renewal in the fifth (last) year.
        ((LinearDepreciationAsset)data.AllAssets[0]).ResidualCost = 6500000;
        // The renewal asset costs 7 000 000 × 2 = 14 000 000 for both trucks and has a four-year
        // life.
        data.AllAssets.Add(new LinearDepreciationAsset { Name = "Новый самосвал", Quantity = 2, InitialCost = 7000000, UsefulLife = 4 });
        var calculator = new InvestmentCostsCalculator();

        // The baseline uses the document's own program; the second run puts the new truck in the
        // fifth column.
        var byOwnCost = calculator.Calculate(data.Projects[0], data);
        data.Projects[0].InvestmentProgram = new[,] { { "", "", "", "", "Новый самосвал" } };
        var byProgram = calculator.Calculate(data.Projects[0], data);

        // Only year 5 is compared, since that is the column where the program names the truck.
        Assert.Equal(byOwnCost.LinearResidualByYear[5] + 4000000m, byProgram.LinearResidualByYear[5]);

        // Renewed in year 3 at 14 000 000, the trucks lose a quarter of that in every later year.
        ((LinearDepreciationAsset)data.AllAssets[0]).ResidualCost = 4000000;
        data.Projects[0].InvestmentProgram = new[,] { { "", "", "Новый самосвал", "", "" } };
        var renewedEarly = calculator.Calculate(data.Projects[0], data).LinearResidualByYear;
        // From index 3 on, each value is 3 500 000 below the one before, which is a quarter of 14
        // 000 000 per year.
        Assert.Equal([14500000m, 11000000m, 7500000m], renewedEarly[3..]);
    }

    /// <summary>
    /// NPV at rate r is 100 − 300 / (1 + r), which is zero when 1 + r = 3, so r = 2 (200 %).
    /// </summary>
    [Fact]
    public void IrrIsFoundAboveTheFirstBoundWhenOnlyARateOfTenBringsNpvAboveZero()
    {
        // 100 now and 300 paid a year later break even at 200 %.
        Assert.InRange(new IrrCalculator().Calculate([100m, -300m])!.Value, 199.99m, 200.01m);
    }
}
