/*
 * Draws the life curve of the standard and lifetime reports as standalone SVG markup: one line of
 * the 差引 by age for the premium series, and a dashed line for the comparison centre rows. Both
 * lists carry 生涯年表 rows (label "N歳", value packed with '|', the 差引 in field 9). Rows whose
 * age or 差引 cannot be read are left out; with nothing to draw the frame says so.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Operations;

namespace BaikaPro.Pdf;

/// <summary>プレミアム章の図版（人生体用カーブ）を SVG で描く。</summary>
public static class BaikaPremiumCharts
{
    /// <summary>生涯年表の値のうち差引の位置（LifeYearColumnIndex と同じ）。</summary>
    private const int NetField = 9;

    /// <summary>
    /// 0〜100歳の差引の折れ線。series は実線、centerRows は比較用の破線。どちらも null・空でよい。
    /// </summary>
    public static string BuildLifeCurve(IReadOnlyList<ReadingLineDto>? centerRows, IReadOnlyList<ReadingLineDto>? series)
    {
        var main = Points(series);
        var center = Points(centerRows);
        var all = main.Concat(center).ToList();
        var sb = new StringBuilder(F($"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"520\" height=\"240\" viewBox=\"0 0 520 240\">"))
            .Append("<rect width=\"520\" height=\"240\" fill=\"#FFFFFF\"/>");
        Text(sb, 260, 22, "人生体用カーブ（差引）", 14, "#1F2A30");
        if (all.Count == 0)
        {
            Text(sb, 260, 130, "表示できる年のデータがありません", 12, "#8A8F94");
            return sb.Append("</svg>").ToString();
        }
        var max = Math.Max(1, all.Max(p => Math.Abs(p.Net)));
        double X(int age) => 40 + Math.Clamp(age, 0, 100) * 4.4;
        double Y(int net) => 130 - net * 80.0 / max;
        sb.Append("<line x1=\"40\" y1=\"130\" x2=\"480\" y2=\"130\" stroke=\"#8A8F94\" stroke-width=\"1\"/>");
        Line(sb, center, "#8A8F94", " stroke-dasharray=\"4 3\"");
        Line(sb, main, "#B5403A", "");
        for (var age = 0; age <= 100; age += 10)
            Text(sb, X(age), 230, age + "歳", 10, "#8A8F94");
        return sb.Append("</svg>").ToString();

        void Line(StringBuilder s, List<(int Age, int Net)> pts, string stroke, string extra)
        {
            if (pts.Count == 0) return;
            s.Append("<polyline fill=\"none\" stroke=\"").Append(stroke).Append("\" stroke-width=\"2\"").Append(extra).Append(" points=\"")
                .AppendJoin(' ', pts.Select(p => F($"{X(p.Age)},{Y(p.Net)}"))).Append("\"/>");
        }
    }

    private static List<(int Age, int Net)> Points(IReadOnlyList<ReadingLineDto>? rows)
    {
        var list = new List<(int Age, int Net)>();
        foreach (var row in rows ?? [])
        {
            var fields = row.Value.Split(BaikaPdfContract.PackSeparator);
            if (fields.Length > NetField
                && int.TryParse(row.Label.TrimEnd('歳'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var age)
                && int.TryParse(fields[NetField], NumberStyles.Integer, CultureInfo.InvariantCulture, out var net))
                list.Add((age, net));
        }
        return list.OrderBy(p => p.Age).ToList();
    }

    private static void Text(StringBuilder sb, double x, double y, string text, int size, string fill) =>
        sb.Append(F($"<text x=\"{x}\" y=\"{y}\" font-size=\"{size}\" fill=\"{fill}\" text-anchor=\"middle\">"))
            .Append(System.Net.WebUtility.HtmlEncode(text)).Append("</text>");

    private static string F(FormattableString s) => s.ToString(CultureInfo.InvariantCulture);
}
