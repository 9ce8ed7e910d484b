/*
 * Renders a project's results as PNG charts with ScottPlot: an accumulated NPV line over the
 * years, and one sensitivity curve per indicator. Each chart method returns an empty array when it
 * has no data. GenerateAll keeps only the non-empty images, keyed by a file name built from the
 * sanitised project name. In demo mode, both charts get a large rotated "DEMO" label placed at the
 * centre of the plotted data range.
 */
using Subsoilnomics.Models.Output;

using ScottPlot;

namespace Subsoilnomics.Export;

public class ChartExporter
{
    /// <summary>
    /// The sensitivity chart assigns the revenue, capex and direct colours by group order, not by
    /// matching indicator names. The NPV line reuses the same blue as revenue.
    /// </summary>
    private static readonly Color s_colorRevenue = new(31, 119, 180);
    private static readonly Color s_colorCapex = new(214, 39, 40);
    private static readonly Color s_colorDirect = new(44, 160, 44);
    private static readonly Color s_colorNpv = new(31, 119, 180);
    private static readonly Color s_colorZeroLine = new(128, 128, 128);

    /// <summary>
    /// График накопленного ЧДД. Возвращает PNG байты.
    /// </summary>
    public byte[] CreateAccumulatedNpvPng(ProjectResult project, bool isDemoMode, int width = 900, int height = 500)
    {
        // The row is found by its exact display name. If it is missing or has no values, no chart
        // is made, and GenerateAll leaves it out.
        var npvRow = project.CashFlow.Rows.FirstOrDefault(r => r.Name == "Накопленный ЧДД");
        if (npvRow == null || npvRow.YearValues.Length == 0)
            return [];

        int firstYear = project.GeneralData.FirstYear;
        // Year index 0 is the year before FirstYear, as in the tables: FirstYear 2025 with 11
        // values gives 2024..2034.
        var years = Enumerable.Range(0, npvRow.YearValues.Length)
            .Select(y => (double)(firstYear - 1 + y)).ToArray();
        var values = npvRow.YearValues.Select(v => (double)v).ToArray();

        var plot = new Plot();
        var scatter = plot.Add.Scatter(years, values);
        scatter.LineWidth = 2;
        scatter.MarkerSize = 5;
        scatter.Color = s_colorNpv;
        scatter.LegendText = "Накопленный ЧДД";

        // The dashed zero line shows where the curve crosses from negative to positive NPV.
        plot.Add.HorizontalLine(0, 1, s_colorZeroLine, ScottPlot.LinePattern.Dashed);

        plot.Title($"Накопленный ЧДД — {project.ProjectName}");
        plot.XLabel("Год");
        plot.YLabel($"ЧДД, {project.GeneralData.CostUnit}");

        // Подписи по годам
        var ticks = years.Select(y => new Tick(y, y.ToString("0"))).ToArray();
        // Manual ticks give exactly one label per plotted year, formatted without decimals, in
        // place of automatic tick spacing.
        plot.Axes.Bottom.TickGenerator = new ScottPlot.TickGenerators.NumericManual(ticks);

        // Легенда
        plot.Legend.IsVisible = true;
        plot.Legend.Alignment = ScottPlot.Alignment.UpperLeft;

        // Демо-водяной знак
        AddDemoWatermark(plot, years, values, isDemoMode);

        return plot.GetImageBytes(width, height, ScottPlot.ImageFormat.Png);
    }

    /// <summary>
    /// График анализа чувствительности. Возвращает PNG байты.
    /// </summary>
    public byte[] CreateSensitivityPng(ProjectResult project, bool isDemoMode, int width = 900, int height = 500)
    {
        var points = project.Sensitivity.Points;
        if (points.Count == 0)
            return [];

        var plot = new Plot();

        // Groups keep the order in which indicator names first appear, and that order picks the
        // colour. A fourth indicator gets index 3, and 3 % 3 = 0 wraps it back to the revenue
        // colour.
        var grouped = points.GroupBy(p => p.IndicatorName).ToList();
        ScottPlot.Color[] colors = [s_colorRevenue, s_colorCapex, s_colorDirect];

        var allX = new List<double>();
        var allY = new List<double>();

        for (int i = 0; i < grouped.Count; i++)
        {
            // Sorting by ChangePercent makes each line join its points from left to right,
            // whatever order they arrive in.
            var ordered = grouped[i].OrderBy(p => p.ChangePercent).ToList();
            var xs = ordered.Select(p => (double)p.ChangePercent).ToArray();
            var ys = ordered.Select(p => (double)p.Npv).ToArray();
            // All groups' points are pooled so the watermark centres on the combined range of
            // every curve.
            allX.AddRange(xs);
            allY.AddRange(ys);

            var scatter = plot.Add.Scatter(xs, ys);
            scatter.LineWidth = 2;
            scatter.MarkerSize = 6;
            scatter.Color = colors[i % colors.Length];
            // ordered[0] is always present, because GroupBy never yields an empty group.
            scatter.LegendText = ordered[0].IndicatorName;
        }

        plot.Add.HorizontalLine(0, 1, s_colorZeroLine, ScottPlot.LinePattern.Dashed);

        plot.Title($"Анализ чувствительности — {project.ProjectName}");
        plot.XLabel("Изменение показателя, %");
        plot.YLabel($"ЧДД, {project.GeneralData.CostUnit}");
        plot.Legend.IsVisible = true;
        plot.Legend.Alignment = ScottPlot.Alignment.UpperLeft;

        AddDemoWatermark(plot, allX.ToArray(), allY.ToArray(), isDemoMode);

        return plot.GetImageBytes(width, height, ScottPlot.ImageFormat.Png);
    }

    /// <summary>
    /// Генерирует все графики для проекта. Возвращает имена файлов и PNG данные.
    /// </summary>
    public Dictionary<string, byte[]> GenerateAll(ProjectResult project, bool isDemoMode)
    {
        var charts = new Dictionary<string, byte[]>();

        var accNpv = CreateAccumulatedNpvPng(project, isDemoMode);
        if (accNpv.Length > 0)
            charts[$"{SanitizeFileName(project.ProjectName)}_НакопленныйЧДД.png"] = accNpv;

        var sens = CreateSensitivityPng(project, isDemoMode);
        if (sens.Length > 0)
            charts[$"{SanitizeFileName(project.ProjectName)}_Чувствительность.png"] = sens;

        return charts;
    }

    private static string SanitizeFileName(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var chars = new char[name.Length];
        for (int i = 0; i < name.Length; i++)
            chars[i] = Array.IndexOf(invalid, name[i]) >= 0 ? '_' : name[i];
        return new string(chars);
    }

    private void AddDemoWatermark(Plot plot, double[] xs, double[] ys, bool isDemoMode)
    {
        if (!isDemoMode) return;
        if (xs.Length == 0 || ys.Length == 0) return;

        // The label sits at the midpoint of the data's minimum and maximum. For example, years
        // 2024..2034 with NPV from -50 to 150 place it at (2029, 50).
        double centerX = (xs.Min() + xs.Max()) / 2;
        double centerY = (ys.Min() + ys.Max()) / 2;

        var text = plot.Add.Text("DEMO", centerX, centerY);
        text.LabelFontSize = 72;
        text.LabelFontColor = Color.FromHex("#40808080");
        text.LabelBold = true;
        text.LabelRotation = -30;
    }
}
