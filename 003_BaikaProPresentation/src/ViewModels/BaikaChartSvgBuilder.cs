/*
 * Draws the charts of a reading as standalone SVG markup: the three hexagrams with their lines and
 * the moving line, the five-element cycle with 体 and 用, the twelve-month score line, the two
 * people's relation and the life curve. The screen shows the markup as an image and the PDF
 * report embeds it in the chart slots (三卦図, 五行生剋図, 12か月推移, 相性図).
 */
using System.Globalization;
using System.Net;
using System.Text;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// 鑑定の図版を SVG で描く。
/// </summary>
public static class BaikaChartSvgBuilder
{
    /// <summary>
    /// Shared palette: Ink draws the main marks, Accent picks out the moving line, the 用 element
    /// and the score bars, and Muted draws captions and guide lines.
    /// </summary>
    private const string Ink = "#1F2A30";
    private const string Accent = "#B5403A";
    private const string Muted = "#8A8F94";

    /// <summary>PDF の図版枠（三卦図・五行生剋図・12か月推移・相性図）の順に並べる。</summary>
    public static IReadOnlyList<string> Build(ChartPresenter presenter, BaikaMonthlySeries? monthly) =>
        [ThreeHexagramSvg(presenter), TiYongElementSvg(presenter), monthly is null ? "" : MonthlySeriesSvg(monthly), ""];

    /// <summary>本卦・互卦・変卦の爻（下から上へ）と動爻。</summary>
    public static string ThreeHexagramSvg(ChartPresenter presenter)
    {
        // Each card gets a 150-pixel column starting at x=40, so three cards sit at 40, 190 and
        // 340, and the last one ends at 440 inside the 480-wide canvas.
        var sb = Open(480, 230);
        for (var c = 0; c < presenter.HexagramCards.Count; c++)
        {
            var card = presenter.HexagramCards[c];
            var x = 40 + c * 150;
            for (var i = 0; i < card.Lines.Count; i++)
            {
                // Lines are listed bottom first, so index 0 is drawn lowest at y=170 and index 5
                // highest at y=50.
                var y = 170 - i * 24;
                // MarkedLine counts from 1, hence the i + 1 comparison; a value of 0, or one above
                // the line count, colours no line.
                var color = card.MarkedLine == i + 1 ? Accent : Ink;
                // A true line is drawn as one solid 100-pixel bar, and a false one as two 44-pixel
                // halves with a 12-pixel gap between them.
                if (card.Lines[i]) Rect(sb, x, y, 100, 12, color);
                else { Rect(sb, x, y, 44, 12, color); Rect(sb, x + 56, y, 44, 12, color); }
            }
            Text(sb, x + 50, 24, card.Role, 13, Muted);
            Text(sb, x + 50, 210, card.Name, 15, Ink);
        }
        return Close(sb);
    }

    /// <summary>五行の相生の輪に体と用を示し、体から見た関係を添える。</summary>
    public static string TiYongElementSvg(ChartPresenter presenter)
    {
        var sb = Open(360, 320);
        var order = ChartLabels.ElementOrder;
        // Five points lie on a circle of radius 110 around (180,160), starting at the top and
        // going clockwise: Wood sits at (180,50) and Fire near (285,126).
        var points = order.Select((_, i) => (X: 180 + 110 * Math.Sin(i * 2 * Math.PI / 5), Y: 160 - 110 * Math.Cos(i * 2 * Math.PI / 5))).ToArray();
        for (var i = 0; i < points.Length; i++)
        {
            // The modulo joins the last point back to the first, so Water links to Wood and the
            // pentagon closes.
            var (a, b) = (points[i], points[(i + 1) % points.Length]);
            sb.Append(F($"<line x1=\"{a.X}\" y1=\"{a.Y}\" x2=\"{b.X}\" y2=\"{b.Y}\" stroke=\"{Muted}\" stroke-width=\"2\"/>"));
        }
        for (var i = 0; i < order.Count; i++)
        {
            var e = order[i];
            // The 体 element is filled dark with white text and the 用 element gets an accent ring;
            // when both are the same element, that one circle shows both marks.
            var fill = e == presenter.TiElement ? Ink : "#FFFFFF";
            var stroke = e == presenter.YongElement ? Accent : Ink;
            sb.Append(F($"<circle cx=\"{points[i].X}\" cy=\"{points[i].Y}\" r=\"26\" fill=\"{fill}\" stroke=\"{stroke}\" stroke-width=\"4\"/>"));
            // y + 7 lowers the baseline so the 20-size glyph sits roughly centred in its circle.
            Text(sb, points[i].X, points[i].Y + 7, e.ToJa(), 20, e == presenter.TiElement ? "#FFFFFF" : Ink);
        }
        Text(sb, 180, 166, "体 " + presenter.TiElement.ToJa() + "・用 " + presenter.YongElement.ToJa(), 14, Ink);
        Text(sb, 180, 308, FiveElementRules.ToJa(presenter.Relation), 16, Accent);
        return Close(sb);
    }

    /// <summary>旧暦 12 か月の差引（生助−剋泄）の折れ線。</summary>
    public static string MonthlySeriesSvg(BaikaMonthlySeries series) =>
        LineChart(series.Months.Select(m => (m.Label, m.Net)).ToList(), $"{series.LunarYear}年 流月の差引");

    /// <summary>人生の各年の差引の折れ線。</summary>
    public static string LifetimeCurveSvg(IReadOnlyList<BaikaCurvePoint> points) =>
        LineChart(points.Select(p => (p.Age + "歳", p.Net)).ToList(), "人生体用カーブ");

    /// <summary>二人の体の関係（A から見た関係と B から見た関係）とテーマ別の点。</summary>
    public static string CompatibilitySvg(BaikaCompatibilityDocument document)
    {
        // The height grows by 26 for each score row, matching the row spacing below, where rows
        // start at y=170.
        var sb = Open(480, 200 + 26 * document.Scores.Count);
        sb.Append(F($"<circle cx=\"90\" cy=\"80\" r=\"50\" fill=\"none\" stroke=\"{Ink}\" stroke-width=\"3\"/>"));
        sb.Append(F($"<circle cx=\"390\" cy=\"80\" r=\"50\" fill=\"none\" stroke=\"{Ink}\" stroke-width=\"3\"/>"));
        Text(sb, 90, 78, document.Subject.PersonA.DisplayName, 14, Ink);
        Text(sb, 90, 98, document.PersonATiLabel, 12, Muted);
        Text(sb, 390, 78, document.Subject.PersonB.DisplayName, 14, Ink);
        Text(sb, 390, 98, document.PersonBTiLabel, 12, Muted);
        sb.Append(F($"<line x1=\"145\" y1=\"65\" x2=\"335\" y2=\"65\" stroke=\"{Accent}\" stroke-width=\"2\"/>"));
        sb.Append(F($"<line x1=\"145\" y1=\"95\" x2=\"335\" y2=\"95\" stroke=\"{Ink}\" stroke-width=\"2\"/>"));
        Text(sb, 240, 58, "A→B " + document.AToBLabel, 13, Accent);
        Text(sb, 240, 118, "B→A " + document.BToALabel, 13, Ink);
        for (var i = 0; i < document.Scores.Count; i++)
        {
            var s = document.Scores[i];
            var y = 170 + i * 26;
            Text(sb, 70, y + 14, s.Label, 13, Ink);
            // Scores are clamped to 0–100 and scaled by 3, so 72 gives a 216-pixel bar and 130 is
            // capped at 300, ending at x=430 before the number at 450.
            Rect(sb, 130, y, Math.Clamp(s.Score, 0, 100) * 3, 18, Accent);
            Text(sb, 450, y + 14, s.Score.ToString(CultureInfo.InvariantCulture), 13, Ink);
        }
        return Close(sb);
    }

    private static string LineChart(IReadOnlyList<(string Label, int Value)> points, string title)
    {
        var sb = Open(520, 240);
        Text(sb, 260, 22, title, 14, Ink);
        // An empty series still yields a valid SVG that holds only its title.
        if (points.Count == 0) return Close(sb);
        // The scale uses the largest absolute value with a floor of 1, so an all-zero series
        // avoids division by zero and draws flat on the baseline.
        var max = Math.Max(1, points.Max(p => Math.Abs(p.Value)));
        // Points spread evenly across x=40..480, and a single point is centred at 260.
        double X(int i) => 40 + (points.Count == 1 ? 220 : i * 440.0 / (points.Count - 1));
        // The baseline is y=130 and the largest magnitude reaches 80 pixels from it: with max 5, a
        // value of 5 plots at 50 and -5 at 210.
        double Y(int v) => 130 - v * 80.0 / max;
        sb.Append(F($"<line x1=\"40\" y1=\"130\" x2=\"480\" y2=\"130\" stroke=\"{Muted}\" stroke-width=\"1\"/>"));
        sb.Append("<polyline fill=\"none\" stroke=\"").Append(Accent).Append("\" stroke-width=\"2\" points=\"")
            .AppendJoin(' ', points.Select((p, i) => F($"{X(i)},{Y(p.Value)}"))).Append("\"/>");
        // Labels thin out on long series: 12 points label every point, while 60 points label every
        // fifth, since integer division gives a step of 5.
        var step = Math.Max(1, points.Count / 12);
        for (var i = 0; i < points.Count; i++)
        {
            sb.Append(F($"<circle cx=\"{X(i)}\" cy=\"{Y(points[i].Value)}\" r=\"3\" fill=\"{Accent}\"/>"));
            if (i % step == 0) Text(sb, X(i), 230, points[i].Label, 10, Muted);
        }
        return Close(sb);
    }

    /// <summary>
    /// Each chart starts with a white rectangle over the whole canvas, so its background is white
    /// wherever it is embedded.
    /// </summary>
    private static StringBuilder Open(int width, int height) => new StringBuilder()
        .Append(F($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{width}\" height=\"{height}\" viewBox=\"0 0 {width} {height}\">"))
        .Append(F($"<rect width=\"{width}\" height=\"{height}\" fill=\"#FFFFFF\"/>"));

    private static string Close(StringBuilder sb) => sb.Append("</svg>").ToString();

    private static void Rect(StringBuilder sb, double x, double y, double w, double h, string fill) =>
        sb.Append(F($"<rect x=\"{x}\" y=\"{y}\" width=\"{w}\" height=\"{h}\" fill=\"{fill}\"/>"));

    /// <summary>
    /// Text is centred on x through text-anchor, and the content is HTML-encoded so names
    /// containing characters such as &lt; or &amp; do not break the markup.
    /// </summary>
    private static void Text(StringBuilder sb, double x, double y, string text, int size, string fill) =>
        sb.Append(F($"<text x=\"{x}\" y=\"{y}\" font-size=\"{size}\" fill=\"{fill}\" text-anchor=\"middle\">"))
            .Append(WebUtility.HtmlEncode(text)).Append("</text>");

    /// <summary>
    /// Formatting with the invariant culture keeps '.' as the decimal point in coordinates,
    /// whatever the machine's locale.
    /// </summary>
    private static string F(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
}
