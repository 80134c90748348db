/*
 * Defines the record that every premium reading text uses, and merges all the reading collections
 * into one list that is built on first request and reused afterward.
 */
namespace BaikaPro.Text.Library;

/// <summary>
/// 有料ライブラリ 1 件分のデータ。
/// </summary>
/// <param name="Category">読み筋のカテゴリ (例: 互卦・変卦の読み筋)</param>
/// <param name="Key">辞書検索用の一意ID</param>
/// <param name="Title">文章の小見出し</param>
/// <param name="Body">本文の文章</param>
public sealed record PremiumReadingEntry(
    string Category,
    string Key,
    string Title,
    string Body
);

/// <summary>
/// すべてのプレミアム機能のエントリを供給する読み取り専用ライブラリ。
/// </summary>
public static class PremiumReadingLibrary
{
    /// <summary>
    /// プレミアムライブラリが有効かどうかを示します。
    /// </summary>
    public static bool Enabled { get; set; }

    /// <summary>
    /// ライブラリで提供するすべてのデータを IEnumerable として取得します。
    /// 結合結果は初回アクセス時に一度だけ作成してキャッシュします。
    /// </summary>
    public static IEnumerable<PremiumReadingEntry> AllEntries() => AllEntriesLazy.Value;

    /// <summary>
    /// Lazy with its default thread-safety mode runs BuildAllEntries at most once, even when
    /// several threads call AllEntries at the same time.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<PremiumReadingEntry>> AllEntriesLazy =
        new(BuildAllEntries);

    /// <summary>
    /// Entries keep the order of the AddRange calls, so readers of AllEntries see each collection's
    /// block in this sequence.
    /// </summary>
    private static IReadOnlyList<PremiumReadingEntry> BuildAllEntries()
    {
        var list = new List<PremiumReadingEntry>();
        list.AddRange(HexagramRoleLibrary.Entries);
        list.AddRange(TrigramRoleLibrary.Entries);
        list.AddRange(TiYongThemeLibrary.Entries);
        list.AddRange(HuHenPathLibrary.Entries);
        list.AddRange(WangShuaiTrigramLibrary.Entries);
        list.AddRange(TrigramDomainLibrary.Entries);
        list.AddRange(CastMethodLibrary.Entries);
        list.AddRange(ExternalResponseLibrary.Entries);
        list.AddRange(CompatibilityPatternLibrary.Entries);
        return list;
    }
}
