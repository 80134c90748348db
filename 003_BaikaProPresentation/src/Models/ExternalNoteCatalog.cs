namespace BaikaPro.Presentation.Models;

/// <summary>観測記録の結果表記の定型（Comparison / MailReadingPack で共通利用）。</summary>
public static class ExternalNoteCatalog
{
    /// <summary>結果表記の選択肢。先頭「未確認」は記録時の暫定状態を表す。</summary>
    public static readonly IReadOnlyList<string> OutcomeOptions = ["未確認", "符合した", "符合しなかった", "判断できない"];
}
