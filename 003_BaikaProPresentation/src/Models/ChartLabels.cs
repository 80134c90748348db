/*
 * Small display helpers for charts and tables: kanji numerals and the order the five elements are
 * listed in.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Presentation.Models;

/// <summary>
/// 図表の表示用ラベル。
/// </summary>
public static class ChartLabels
{
    private static readonly string[] Kanji = ["〇", "一", "二", "三", "四", "五", "六", "七", "八", "九", "十"];

    /// <summary>0〜10 を漢数字に（範囲外は算用数字のまま）。</summary>
    public static string KanjiOrdinal(int n) => n >= 0 && n < Kanji.Length ? Kanji[n] : n.ToString();

    /// <summary>五行の表示順（木火土金水）。</summary>
    public static IReadOnlyList<FiveElement> ElementOrder { get; } =
        [FiveElement.Wood, FiveElement.Fire, FiveElement.Earth, FiveElement.Metal, FiveElement.Water];
}
