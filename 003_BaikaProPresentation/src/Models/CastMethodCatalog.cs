/*
 * Lists the cast methods the intake screen offers, one entry per CastMethod value with the time
 * method first, each with its label, a hint and sample values for the fill-sample command.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;

namespace BaikaPro.Presentation.Models;

/// <summary>起卦法 1 件分の表示情報と例示値。</summary>
public sealed record CastMethodEntry(CastMethod Method, string Hint, string SampleNumbers, string SampleText = "")
{
    public string Label => RationaleLabels.Method(Method);
}

/// <summary>
/// 画面で選べる起卦法の一覧。
/// </summary>
public static class CastMethodCatalog
{
    public static IReadOnlyList<CastMethodEntry> All { get; } =
    [
        new(CastMethod.Time, "起卦日時の年支・旧暦の月日・時支から卦を立てます。", ""),
        new(CastMethod.Number2, "2つの数で上卦・下卦を、その和で動爻を出します。", "5 9"),
        new(CastMethod.Number3, "3つの数で上卦・下卦を、3数の和で動爻を出します。", "3 5 8"),
        new(CastMethod.ObjectCount, "目にした物の数を上卦に、時支を下卦に取ります。", "7"),
        new(CastMethod.Sound, "聞こえた音の回数を上卦に、回数と時支の和を下卦に取ります。", "5"),
        new(CastMethod.Characters, "文の字数を前後に分けて上卦・下卦を出します。", "", "梅花心易"),
        new(CastMethod.Measure, "2つの寸法（丈と尺、尺と寸）で上卦・下卦を出します。", "3 5"),
        new(CastMethod.Direction, "方位の後天卦を上卦に、第2の方位か時支を下卦に取ります。", "", "東南"),
        new(CastMethod.Manual, "上卦・下卦の先天数（1〜8）と動爻（1〜6）を直接指定します。", "1 8 3"),
        new(CastMethod.Random, "乱数で卦を立てます。数を入れるとシードとして使います。", "20260101"),
    ];

    public static IReadOnlyList<string> Labels { get; } = All.Select(e => e.Label).ToArray();

    /// <summary>表示名から引く。知らない名前は先頭（時間起卦）。</summary>
    public static CastMethodEntry OfLabel(string? label) =>
        All.FirstOrDefault(e => e.Label == label) ?? All[0];

    public static bool UsesNumbers(CastMethod method) =>
        method is not (CastMethod.Time or CastMethod.Characters or CastMethod.Direction);

    public static bool UsesText(CastMethod method) => method == CastMethod.Characters;

    public static bool UsesDirection(CastMethod method) => method == CastMethod.Direction;
}
