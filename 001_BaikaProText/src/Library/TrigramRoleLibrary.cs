/*
 * Holds the reading texts for each trigram in each body/use role. Entries and Find keep the
 * machinery of the other libraries (a list in written order, an index by Key, and a key rebuilt
 * from the ids). The texts are premium content that this edition does not ship, so the list is
 * empty and Find answers null.
 */
namespace BaikaPro.Text.Library;

/// <summary>
/// 八卦 × 役割（体・用・体互・用互）の深読み library。
/// </summary>
public static class TrigramRoleLibrary
{
    /// <summary>すべてのエントリ（カテゴリ「八卦×役割」）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー "tr-{trigramId}-{roleId}" で引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? Find(string trigramId, string roleId)
        => ByKey.GetValueOrDefault("tr-" + trigramId + "-" + roleId);

    private static readonly IReadOnlyList<PremiumReadingEntry> All = new List<PremiumReadingEntry>();
    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey = All.ToDictionary(e => e.Key);
}
