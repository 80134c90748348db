/*
 * Turns the master provider, the text repository and the active profile into ready-formatted rows
 * for reference screens, so these screens work without any reading result. Each Build method reads
 * the provider once and converts elements, line patterns and settings into Japanese labels. The
 * filter and search methods work on built rows: FilterGlossary takes rows that the caller built
 * earlier, while SearchWanwu rebuilds its rows on every call. The records at the end only carry
 * display values.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text;

namespace BaikaPro.Presentation.Models;

/// <summary>
/// 結果なしでも常に引ける対象。自前マスタ・流派設定の表示用整形。
/// 出典の作品名・頁・版を UI に出さない。
/// </summary>
public static class MasterCatalog {
    public static IReadOnlyList<GlossaryRow> BuildGlossary(BaikaTextRepository text)
        => text.Glossary.Select(g => new GlossaryRow(g.Term, g.Meaning)).ToList();

    public static IReadOnlyList<GlossaryRow> FilterGlossary(
        IReadOnlyList<GlossaryRow> all, string filter) {
        // A null filter counts as empty. When the trimmed filter is empty, the same list instance
        // comes back. Otherwise matching is an ordinal, case-sensitive substring test on the term
        // or the meaning.
        var f = (filter ?? "").Trim();
        return f.Length == 0
            ? all
            : all.Where(g => g.Term.Contains(f, StringComparison.Ordinal)
                          || g.Meaning.Contains(f, StringComparison.Ordinal)).ToList();
    }

    /// <summary>
    /// Rows are sorted by XiantianNo. In Lines3 the first character is the bottom line; '1' reads
    /// as 陽 and any other character as 陰, so "110" gives 初爻から 陽陽陰.
    /// </summary>
    public static IReadOnlyList<TrigramInfoRow> BuildTrigramRows(IBaikaMasterProvider master)
        => master.Trigrams.OrderBy(t => t.XiantianNo).Select(t => new TrigramInfoRow(
            t.Name, t.Reading, ChartLabels.KanjiOrdinal(t.XiantianNo),
            FiveElementRules.ToJa(t.Element), t.Nature, t.Direction, t.Branches,
            "初爻から " + string.Concat(t.Lines3.Select(c => c == '1' ? "陽" : "陰")))).ToList();

    public static IReadOnlyList<WanwuRow> BuildWanwuRows(IBaikaMasterProvider master) {
        // ToDictionary throws if two trigrams share a name.
        var order = master.Trigrams.ToDictionary(t => t.Name, t => t.XiantianNo);
        // Entries whose trigram is not in the table get key 99 and sort after all known trigrams.
        // OrderBy is stable, so entries within one trigram keep the provider's order.
        return master.Wanwu
            .OrderBy(w => order.TryGetValue(w.TrigramName, out var n) ? n : 99)
            .Select(w => new WanwuRow(w.TrigramName, w.Category, string.Join("・", w.Items)))
            .ToList();
    }

    /// <summary>
    /// Rows keep the provider's order, and each month branch gets the 月 suffix.
    /// </summary>
    public static IReadOnlyList<WangShuaiTableRow> BuildWangShuaiTable(IBaikaMasterProvider master)
        => master.WangShuaiRows.Select(r => new WangShuaiTableRow(
            r.MonthBranch + "月", r.Season,
            FiveElementRules.ToJa(r.Wang), FiveElementRules.ToJa(r.Xiang),
            FiveElementRules.ToJa(r.Xiu), FiveElementRules.ToJa(r.Qiu), FiveElementRules.ToJa(r.Si))).ToList();

    /// <summary>万物類象の検索（卦名・分類・品目の部分一致）。</summary>
    public static IReadOnlyList<WanwuRow> SearchWanwu(IBaikaMasterProvider master, string query) {
        var q = (query ?? "").Trim();
        var all = BuildWanwuRows(master);
        if (q.Length == 0) return all;
        // A query that exactly equals a trigram's name, reading, nature, direction or element
        // label selects every row of that trigram. For example, 乾 returns all 乾 rows.
        var hitTrigrams = master.Trigrams
            .Where(t => t.Name == q || t.Reading == q || t.Nature == q || t.Direction == q
                     || FiveElementRules.ToJa(t.Element) == q)
            .Select(t => t.Name).ToHashSet();
        // Items has already been joined with ・, so a query that contains ・ can match across two
        // adjacent items.
        return all.Where(w => hitTrigrams.Contains(w.Trigram)
            || w.Category.Contains(q, StringComparison.Ordinal)
            || w.Items.Contains(q, StringComparison.Ordinal)).ToList();
    }

    /// <summary>
    /// The row order is fixed. The counts come straight from the provider's collections.
    /// </summary>
    public static IReadOnlyList<MasterRow> BuildMasterRows(BaikaProfile profile, IBaikaMasterProvider master)
        => new List<MasterRow> {
            new("流派", "採用中の流派", profile.DisplayName, "結果画面・PDFにも明記されます"),
            new("流派", "年の切替", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Year, profile.YearBoundary), "年支数の切替基準"),
            new("流派", "日の切替", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Day, profile.DayBoundary), "23時台の扱い"),
            new("流派", "閏月", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Leap, profile.LeapMonth), "月数の数え方"),
            new("流派", "旺衰の月基準", RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.WangShuai, profile.WangShuaiMonth), "旺相休囚死を引く月"),
            new("流派", "体用の序列", string.Join(" ＞ ", JudgementTable.OrderOf(profile).Select(FiveElementRules.ToJa)),
                profile.JudgementProfile == JudgementProfileKind.Standard ? "標準序列" : "ユーザー定義の序列"),
            new("マスタ", "卦・類象・旺衰表の版", master.Version, "起動時に整合を検証します"),
            new("マスタ", "八卦", $"{master.Trigrams.Count}卦", "先天八卦数（乾1〜坤8）"),
            new("マスタ", "六十四卦", $"{master.Hexagrams.Count}卦", "卦名・短い象意のみ（卦辞・爻辞の事典は収録しません）"),
            new("マスタ", "万物類象", $"{master.Wanwu.Count}項目", "8卦×分類"),
            new("マスタ", "十応の対応", $"{master.TenResponses.Count}項目", "観測→八卦の対応表")
        };

    /// <summary>
    /// Kind must match exactly. Distinct drops repeated observations and keeps the order in which
    /// each first appears.
    /// </summary>
    public static IReadOnlyList<string> ObservationsOf(IBaikaMasterProvider master, string kind)
        => master.TenResponses.Where(e => e.Kind == kind).Select(e => e.Observation).Distinct().ToList();
}

/// <summary>一覧・検索用の行（下流は整形済みの値だけを見る）。</summary>
public sealed record CustomerListItem(
    string CustomerId, string DisplayName, string Kana, DateOnly BirthDate, TimeOnly? BirthTime,
    string GenderLabel, string LastReading);
public sealed record RuleSetViewItem(string RuleSetId, string DisplayName, string Description, bool Editable);
/// <summary>
/// When is already display text, not a date value, so callers cannot sort by it chronologically.
/// </summary>
public sealed record CustomerAlert(string DisplayName, string When, string Detail);
public sealed record ReadingHistoryRow(string When, string Theme, string RuleSet);
