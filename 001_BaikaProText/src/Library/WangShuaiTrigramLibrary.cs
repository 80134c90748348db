/*
 * Holds the reading texts for each season state (旺相休囚死) of each trigram. Entries and Find keep the
 * machinery of the other libraries (a list in written order, an index by Key, and a key rebuilt
 * from the ids). The texts are premium content that this edition does not ship, so the list is
 * empty and Find answers null.
 */
namespace BaikaPro.Text.Library;

/// <summary>
/// 旺衰 × 八卦の深読み library。
/// </summary>
public static class WangShuaiTrigramLibrary
{
    /// <summary>すべてのエントリ（カテゴリ「旺衰×八卦」）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー "ws-{stateId}-{trigramId}" で引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? Find(string stateId, string trigramId)
        => ByKey.GetValueOrDefault("ws-" + stateId + "-" + trigramId);

    private static readonly IReadOnlyList<PremiumReadingEntry> All = new List<PremiumReadingEntry>();
    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey = All.ToDictionary(e => e.Key);
}
