/*
 * Holds the reading texts for each of the 64 hexagrams in its role (primary or changed). Entries
 * and Find keep the machinery of the other libraries (a list in written order, an index by Key,
 * and a key rebuilt from the ids). The texts are premium content that this edition does not ship,
 * so the list is empty and Find answers null.
 */
namespace BaikaPro.Text.Library;

/// <summary>
/// 六十四卦 × 役割（本卦/之卦）の深読み library。
/// </summary>
public static class HexagramRoleLibrary
{
    /// <summary>すべてのエントリ（カテゴリ「六十四卦×役割」）。</summary>
    public static IReadOnlyList<PremiumReadingEntry> Entries => All;

    /// <summary>キー "hr-{no:00}-{roleId}" で引く。見つからなければ null。</summary>
    public static PremiumReadingEntry? Find(int hexagramNo, string roleId)
        => ByKey.GetValueOrDefault("hr-" + PremiumLibraryIds.HexagramNo(hexagramNo) + "-" + roleId);

    private static readonly IReadOnlyList<PremiumReadingEntry> All = new List<PremiumReadingEntry>();
    private static readonly IReadOnlyDictionary<string, PremiumReadingEntry> ByKey = All.ToDictionary(e => e.Key);
}
