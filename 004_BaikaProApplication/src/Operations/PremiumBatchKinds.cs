/*
 * Turns a comma-separated scope text into the list of premium batch kinds to produce, and falls
 * back to all three kinds when nothing usable is given.
 */
namespace BaikaPro.Application.Operations;

/// <summary>
/// <see cref="PremiumBatchKind"/> のスコープ文字列（カンマ区切り入力）のパース規約を一箇所に集約する。
/// </summary>
public static class PremiumBatchKinds
{
    /// <summary>指定なし（空文字・空白のみ）の既定。全種類を生成する。</summary>
    public static readonly IReadOnlyList<PremiumBatchKind> All = [PremiumBatchKind.Techo, PremiumBatchKind.Diff, PremiumBatchKind.Monthly];

    /// <summary>
    /// カンマ区切りのスコープ文字列から <see cref="PremiumBatchKind"/> 一覧を解決する。
    /// <para>入力がない（空文字・空白のみ）場合や認識できる語が 0 件の場合は <see cref="All"/>（全種類）。</para>
    /// <para>各トークンは末尾・先頭の空白除去と大文字小文字の無視を行い、別名（例: techo/手帳/年間手帳）も受け付ける。</para>
    /// </summary>
    public static IReadOnlyList<PremiumBatchKind> Parse(string kindsText)
    {
        if (string.IsNullOrWhiteSpace(kindsText))
        {
            return All;
        }

        var kinds = new List<PremiumBatchKind>();
        // Empty pieces are dropped and each piece is trimmed, so ' diff ,, 月運 ' yields the tokens
        // diff and 月運.
        foreach (var raw in kindsText.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            // ToLowerInvariant only folds Latin letters, so 'DIFF' matches diff while the Japanese
            // aliases must match exactly. Unknown tokens map to null and are skipped.
            var parsed = raw.ToLowerInvariant() switch
            {
                "techo" or "手帳" or "年間手帳" => PremiumBatchKind.Techo,
                "差分" or "diff" or "リピーター差分レポート" => PremiumBatchKind.Diff,
                "月運" or "monthly" or "月運深掘りレポート" => PremiumBatchKind.Monthly,
                _ => (PremiumBatchKind?)null,
            };
            if (parsed is not null)
            {
                var kind = parsed.Value;
                // Each kind is kept once, in first-seen order: 'monthly,techo,手帳' gives Monthly
                // then Techo.
                if (!kinds.Contains(kind))
                {
                    kinds.Add(kind);
                }
            }
        }

        return kinds.Count > 0 ? kinds : All;
    }
}
