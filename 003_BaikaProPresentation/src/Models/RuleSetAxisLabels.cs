/*
 * Pairs each calendar rule axis value with its display label in small arrays whose first entry is
 * the standard choice. Generic helpers list an axis's labels, map a value to its label, and map a
 * label back to its value.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Presentation.Models;

/// <summary>
/// 暦基準ルール（<see cref="RuleSet"/>）の各軸（年切替・日切替・閏月・旺相の月判定・判定序列有無）の
/// 表示文言と値の対応。ルール設定画面と単行占サマリで共有する静的データ。
/// </summary>
public static class RuleSetAxisLabels
{
    public static readonly (string Label, YearBoundary Value)[] Year =
    [
        ("旧正月で切替（標準）", YearBoundary.LunarNewYear),
        ("立春で切替", YearBoundary.Risshun)
    ];

    public static readonly (string Label, DayBoundary Value)[] Day =
    [
        ("暦日0時で切替（標準）", DayBoundary.Midnight),
        ("23時から翌日扱い（晩子時）", DayBoundary.LateZiNextDay)
    ];

    public static readonly (string Label, LeapMonthMode Value)[] Leap =
    [
        ("本月と同数（標準）", LeapMonthMode.SameAsMonth),
        ("次月として数える", LeapMonthMode.NextMonth)
    ];

    public static readonly (string Label, WangShuaiMonthMode Value)[] WangShuai =
    [
        ("節月（二十四節気・標準）", WangShuaiMonthMode.SolarTerm),
        ("旧暦の月", WangShuaiMonthMode.LunarMonth)
    ];

    public static readonly (string Label, JudgementProfileKind Value)[] Judgement =
    [
        ("標準序列（用生体＞比和＞体剋用＞体生用＞用剋体）", JudgementProfileKind.Standard),
        ("ユーザー定義の序列", JudgementProfileKind.UserDefined)
    ];

    /// <summary>既定の判定序列ページで扱う体用関係の表示文言（固定順・読取専用）。</summary>
    public static IReadOnlyList<string> RelationLabels { get; } = JudgementTable.StandardOrder
        .Select(FiveElementRules.ToJa).ToArray();

    /// <summary>体用関係の表示文言を値に解決する（未知の文言は既定値を返す）。</summary>
    public static TiYongRelation ParseRelation(string label) =>
        JudgementTable.StandardOrder.FirstOrDefault(r => FiveElementRules.ToJa(r) == label);

    public static IReadOnlyList<string> Labels<T>((string Label, T Value)[] axis) =>
        axis.Select(a => a.Label).ToArray();

    /// <summary>
    /// An unlisted value makes FirstOrDefault return a default tuple whose Label is null, so the ??
    /// falls back to the first entry's label; an empty axis array makes axis[0] throw.
    /// </summary>
    public static string LabelOf<T>((string Label, T Value)[] axis, T value) =>
        axis.FirstOrDefault(a => a.Value!.Equals(value)).Label ?? axis[0].Label;

    /// <summary>
    /// An unmatched label also yields a null Label, so the first entry's value is returned. A match
    /// is found again by a second scan with First, which cannot throw here.
    /// </summary>
    public static T Parse<T>((string Label, T Value)[] axis, string label) =>
        axis.FirstOrDefault(a => a.Label == label).Label is null ? axis[0].Value : axis.First(a => a.Label == label).Value;
}
