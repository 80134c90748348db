/*
 * Holds the reading texts for each of the five body/use relations under each theme. Entries and
 * Find keep the machinery of the other libraries (a list in written order, an index by Key, and a
 * key rebuilt from the ids). The texts are premium content that this edition does not ship, so the
 * list is empty and Find answers null.
 */
namespace BaikaPro.Text.Library;

/// <summary>
/// 体用5型 × テーマの深読み library。
/// </summary>
public static class TiYongThemeLibrary
{
    /// <summary>すべてのエントリ（カテゴリ「体用5型×テーマ」）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー "ty-{relationId}-{themeId}" で引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? Find(string relationId, string themeId)
        => ByKey.GetValueOrDefault("ty-" + relationId + "-" + themeId);

    private static readonly IReadOnlyList<PremiumReadingEntry> All = new List<PremiumReadingEntry>();
    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey = All.ToDictionary(e => e.Key);
}
