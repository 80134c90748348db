/*
 * Holds the rules both report builders share: which summary-table groups appear and in what order,
 * and how a row's note is appended to its value. Both builders loop over RelevantSummaryGroups and
 * pass every note through NoteSuffix, so changing either here changes the text and RTF output
 * alike.
 */
namespace BaikaPro.Application.Operations;

/// <summary>
/// 鑑定書テキスト・RTF 書き出しで共有する、セクション構造と補足の整形ルール（純ロジック）。
/// <see cref="PlainTextReportBuilder"/> と <see cref="RtfReportBuilder"/> の双方が参照し、
/// 「どの表データを含めるか」「補足をどう連結するか」の判断を一箇所に集約する。
/// </summary>
public static class TextReportSections
{
    /// <summary>補足として連結してよい上限文字数（超過時は補足を付与しない）</summary>
    public const int MaxNoteLength = 30;

    /// <summary>鑑定士からのメッセージ枠のプレースホルダー見出し</summary>
    public const string MessagePlaceholderHeading = "■鑑定士からのメッセージ";

    /// <summary>鑑定士からのメッセージ枠のプレースホルダー本文</summary>
    public const string MessagePlaceholderBody = "（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）";

    /// <summary>
    /// 補足文を読み手向け表示用の文字列（<c>（…）</c>）に整える。
    /// 空白のみ・上限超過の場合は空文字を返し、補足を付けずに値本体を表示する（フォールバック）。
    /// </summary>
    public static string NoteSuffix(string note)
    {
        // Length counts UTF-16 units: a 30-character note is wrapped in full-width parentheses,
        // and a 31-character one returns empty, so only the value is shown.
        if (!string.IsNullOrWhiteSpace(note) && note.Length <= MaxNoteLength)
        {
            return "（" + note + "）";
        }

        return "";
    }

    /// <summary>
    /// 本文・表データ抜粋の両方に含める表グループ（三卦と体用）。
    /// 行が無いグループは見出しごと省略する。
    /// </summary>
    public static readonly IReadOnlyList<string> RelevantSummaryGroups = ["三卦", "体用"];
}
