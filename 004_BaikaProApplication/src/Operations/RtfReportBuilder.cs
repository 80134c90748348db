/*
 * Builds the same report as the plain-text builder, but as an RTF document string: a header
 * declaring the Japanese code page and two fonts, then the title block, reading text, summary rows
 * and message section as paragraphs. All text goes through EscapeRtfText, so the output is pure
 * ASCII. Headings and group labels sit in their own braces, so their font, size and bold revert
 * when the group closes.
 */
using System.Globalization;
using System.Text;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 成功ロードで取得済みの「鑑定文本文」＋「三卦・体用の主要表データ」＋「鑑定士からのメッセージ枠」を
/// MS 明朝基準の RTF 文字列に組み立てる純ロジック。I/O を持たないため単体テスト可能。
///
/// 本文サイズは \fs20（10pt）、見出しは MS ゴシック \fs28（14pt）。
/// 非 ASCII は文字単位の \uN? 型で出力する（改行は CRLF）。
/// </summary>
public static class RtfReportBuilder
{
    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();

        void ParPlain(string raw)
        {
            sb.Append(EscapeRtfText(raw)).Append("\\par").Append("\r\n");
        }

        void ParHeading(string raw)
        {
            sb.Append("{\\f1\\fs28\\b ").Append(EscapeRtfText(raw)).Append("\\b0\\par}").Append("\r\n");
        }

        // 鑑定文本文内の【…】見出し行を太字ゴシックで強調し、
        // テキスト納品（【…】のまま）と見た目の階層を一致させる。
        void ParBody(string raw)
        {
            if (raw.StartsWith('【'))
            {
                sb.Append("{\\f1\\b ").Append(EscapeRtfText(raw)).Append("\\b0\\par}").Append("\r\n");
                return;
            }

            sb.Append(EscapeRtfText(raw)).Append("\\par").Append("\r\n");
        }

        sb.Append(@"{\rtf1\ansi\ansicpg932\deff0\deflang1041\uc1").Append("\r\n");
        sb.Append(@"{\fonttbl{\f0\fnil\fcharset128\fprq2 MS Mincho;}{\f1\fnil\fcharset128\fprq2 MS Gothic;}}").Append("\r\n");
        sb.Append(@"{\info{\title ").Append(EscapeRtfText(request.CustomerName + "様 鑑定書")).Append("}}").Append("\r\n");
        // Sets the body default to font 0 (Mincho) at \fs20; headings override it only inside
        // their braces.
        sb.Append(@"\pard\plain\f0\fs20").Append("\r\n");

        // 表紙：タイトル
        ParHeading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        ParPlain("流派: " + request.RuleSetName);
        ParPlain($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");
        sb.Append(@"\par").Append("\r\n");

        // 本文: 鑑定文
        ParHeading("■鑑定文");
        // CRLF is normalized to LF before the split, so each source line becomes one paragraph,
        // and a lone CR is later dropped by the escaper. The text is not trimmed, so every empty
        // line, including one after a trailing newline, becomes an empty paragraph.
        foreach (var bodyRaw in request.ReadingText.Replace("\r\n", "\n").Split('\n'))
        {
            ParBody(bodyRaw);
        }

        sb.Append(@"\par").Append("\r\n");

        // 本文: 主要表データ（三卦・体用）。行が無いグループは見出しも省略する。
        ParHeading("■主要表データ（三卦・体用）");
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            var lines = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (lines.Count == 0)
            {
                continue;
            }

            sb.Append(@"{\f1\b ").Append(EscapeRtfText("【" + group + "】")).Append(@"\b0\par}").Append("\r\n");
            foreach (var line in lines)
            {
                ParPlain($"・{line.Label}：{line.Value}{TextReportSections.NoteSuffix(line.Note)}");
            }

            sb.Append(@"\par").Append("\r\n");
        }

        // 鑑定士編集前提のメッセージ枠（プレースホルダー）
        ParHeading("■鑑定士からのメッセージ");
        ParPlain("（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）");
        sb.Append(@"\par").Append("\r\n");

        // Closes the outermost {\rtf1 group; every brace opened before this point must already be
        // balanced.
        sb.Append('}');
        return sb.ToString();
    }

    /// <summary>
    /// 文字列を RTF 文字単位の型にエスケープ/符号化する。<c>\ { } → \\ \{ \}</c>、
    /// <c>\t → \tab</c>、改行は除去。<c>\uN</c> は符号付き 16 ビットを要求するため
    /// U+FFFF 超の文字もサロゲートペアの各コードユニットを符号付きのまま出力する。
    /// 印字可能 ASCII はそのまま、非 ASCII は <c>\uN?</c>（'?' が ANSI フォールバック、\uc1 で 1 文字）。
    /// </summary>
    public static string EscapeRtfText(string text)
    {
        var sb = new StringBuilder(text.Length + 8);
        foreach (char ch in text)
        {
            switch (ch)
            {
                case '\\':
                    sb.Append(@"\\");
                    continue;
                case '{':
                    sb.Append(@"\{");
                    continue;
                case '}':
                    sb.Append(@"\}");
                    continue;
                case '\n':
                case '\r':
                    continue;
                case '\t':
                    sb.Append(@"\tab ");
                    continue;
            }

            if (ch >= ' ' && ch < 127)
            {
                sb.Append(ch);
                continue;
            }

            int code = ch;
            int signed = code > 0x7FFF ? code - 0x10000 : code;
            sb.Append("\\u").Append(signed.ToString(CultureInfo.InvariantCulture)).Append('?');
        }

        return sb.ToString();
    }
}
