/*
 * Recomputes one subject's lifetime reading and a year/day snapshot under each given profile, then
 * turns each result into a report row whose last text column describes how it differs from the
 * first row. Conditions supplies the default five profiles with Standard first, so Standard
 * normally becomes the baseline. Build is the entry point and calls Difference, which uses
 * AxisDifferences, for every row except the baseline. A profile whose computation throws is
 * dropped, so the baseline is the first profile that succeeded, not necessarily the first one
 * passed in.
 */
using System.Linq;
using BaikaPro.Application.Readings;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 易径プロファイル比較の行を組み立てる。同じ相談者を各易径プロファイルで
/// 再計算し、基準（先頭の行）との軸と結果の違いを並べる。
/// </summary>
public static class BaikaRuleSetComparisonBuilder
{
    /// <summary>比較する 5 条件（標準・立春晩子・利用者定義・閏月／旺衰の個別軸）。</summary>
    public static IReadOnlyList<BaikaProfile> Conditions(BaikaProfile userDefined)
    {
        // The last two entries copy Standard and change exactly one axis each, so their difference
        // text against a Standard baseline names only that axis.
        return
        [
            BaikaProfilePresets.Standard,
            BaikaProfilePresets.RisshunLateZi,
            userDefined,
            BaikaProfilePresets.Standard with
            {
                Id = "STANDARD_LEAP_NEXT",
                DisplayName = "標準＋閏月を次月扱い",
                LeapMonth = LeapMonthMode.NextMonth,
            },
            BaikaProfilePresets.Standard with
            {
                Id = "STANDARD_WANGSHUAI_LUNAR",
                DisplayName = "標準＋旺衰を旧暦月で判定",
                WangShuaiMonth = WangShuaiMonthMode.LunarMonth,
            },
        ];
    }

    /// <summary>基準の易径プロファイルから違う軸を、列の順どおりに返す。</summary>
    public static IReadOnlyList<string> AxisDifferences(BaikaProfile baseline, BaikaProfile p)
    {
        // The order of these checks fixes the order of the phrases that Difference joins with "・".
        var diffs = new List<string>();
        if (p.YearBoundary != baseline.YearBoundary) diffs.Add("年の切替が異なる");
        if (p.DayBoundary != baseline.DayBoundary) diffs.Add("日の切替が異なる");
        if (p.LeapMonth != baseline.LeapMonth) diffs.Add("閏月の数え方が異なる");
        if (p.WangShuaiMonth != baseline.WangShuaiMonth) diffs.Add("旺衰の月令基準が異なる");
        // Judgement orders are compared element by element, so the same members in another order
        // still count as a difference.
        if (!JudgementTable.OrderOf(p).SequenceEqual(JudgementTable.OrderOf(baseline)))
            diffs.Add("体用の序列が異なる");
        return diffs;
    }

    /// <summary>易径プロファイルごとに表の段を組み立てる。</summary>
    public static IReadOnlyList<BaikaRuleSetPdfEntry> Build(
        BaikaReadingComposer composer,
        IReadOnlyList<BaikaProfile> profiles,
        BaikaToolsSubject subject,
        DateOnly baseDate)
    {
        var rows = new List<Row>();
        foreach (var p in profiles)
        {
            // Any exception from either the lifetime or the snapshot computation drops the whole
            // profile; the surviving rows keep their input order.
            try
            {
                var life = composer.ComposeLife(
                    subject.Subject, subject.BirthJst, subject.BirthTimeKnown, p);
                rows.Add(new Row(p, life, BaikaCockpitSnapshotBuilder.Build(
                    composer, subject.Subject, life.Reading, baseDate, p)));
            }
            catch
            {
                // 算出できない易径は段から外す。
            }
        }

        // The result is empty when no profiles are given or every profile failed.
        if (rows.Count == 0) return Array.Empty<BaikaRuleSetPdfEntry>();
        var baseline = rows[0];
        // Rows are matched to the baseline with ReferenceEquals rather than record equality, so
        // another row with equal contents is never marked as the baseline.
        return rows.Select(r => new BaikaRuleSetPdfEntry(
            r.Profile.Id,
            r.Profile.DisplayName,
            r.Profile.DescribeAxes(),
            $"{r.Life.Hexagrams.Primary.Name}　互 {r.Life.Hexagrams.Mutual.Name}　変 {r.Life.Hexagrams.Changed.Name}（{r.Life.Cast.LunarLabel}）",
            $"体 {r.Life.TiYong.TiLabel}・用 {r.Life.TiYong.YongLabel}　{r.Life.TiYong.RelationLabel}",
            $"{r.Life.WangShuai.MonthBranchLabel}（{r.Life.WangShuai.BasisLabel}）　体は{r.Life.WangShuai.TiStateLabel}",
            BaikaSignedText.Period(r.Snap.Year, "暦データの範囲外"),
            BaikaSignedText.Period(r.Snap.Day, "暦データの範囲外"),
            ReferenceEquals(r, baseline) ? "基準" : Difference(baseline, r),
            ReferenceEquals(r, baseline))).ToList();
    }

    private static string Difference(Row b, Row r)
    {
        var axes = AxisDifferences(b.Profile, r.Profile);
        var results = new List<string>();
        // Hexagrams are compared by number; the names only appear in the text.
        if (b.Life.Hexagrams.Primary.No != r.Life.Hexagrams.Primary.No)
            results.Add($"終身卦が{b.Life.Hexagrams.Primary.Name}→{r.Life.Hexagrams.Primary.Name}");
        if (b.Life.TiYong.TiLabel != r.Life.TiYong.TiLabel)
            results.Add($"体が{b.Life.TiYong.TiLabel}→{r.Life.TiYong.TiLabel}");
        if (b.Life.TiYong.RelationLabel != r.Life.TiYong.RelationLabel)
            results.Add($"体用の関係が{b.Life.TiYong.RelationLabel}→{r.Life.TiYong.RelationLabel}");
        if (b.Life.WangShuai.TiStateLabel != r.Life.WangShuai.TiStateLabel)
            results.Add($"体の旺衰が{b.Life.WangShuai.TiStateLabel}→{r.Life.WangShuai.TiStateLabel}");
        // Year and Day may be null; two nulls compare equal, and a single null shows as "なし" on
        // its side.
        if (b.Snap.Year?.Hexagrams.Primary.No != r.Snap.Year?.Hexagrams.Primary.No)
            results.Add($"流年卦が{b.Snap.Year?.Hexagrams.Primary.Name ?? "なし"}→{r.Snap.Year?.Hexagrams.Primary.Name ?? "なし"}");
        if (b.Snap.Day?.Hexagrams.Primary.No != r.Snap.Day?.Hexagrams.Primary.No)
            results.Add($"基準日の日運卦が{b.Snap.Day?.Hexagrams.Primary.Name ?? "なし"}→{r.Snap.Day?.Hexagrams.Primary.Name ?? "なし"}");

        var axisLine = axes.Count == 0 ? "軸の違いなし" : string.Join("・", axes);
        // For example, a profile that differs only in year boundary and gives the same results
        // yields "年の切替が異なる。この生年月日時・基準日では結果は基準と同じ".
        return results.Count == 0
            ? axisLine + "。この生年月日時・基準日では結果は基準と同じ"
            : axisLine + "。" + string.Join("、", results);
    }

    /// <summary>
    /// Holds one profile together with its lifetime reading and snapshot while Build compares rows.
    /// </summary>
    private sealed record Row(BaikaProfile Profile, BaikaReadingDocument Life, BaikaCockpitSnapshot Snap);
}
