/*
 * Builds the plain-text report as one string: a title block, the trimmed reading text, the rows of
 * each relevant summary group, and then an empty message section for the practitioner. Every
 * heading is followed by the fixed rule line, and the builder reads nothing but the request.
 */
using System.Text;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 成功ロードで取得済みの「鑑定文本文」＋「三卦・体用の主要表データ」＋「鑑定士からのメッセージ枠」を
/// 見出し付きテキスト（テキスト納品用）に組み立てる純ロジック。I/O を持たないため単体テスト可能。
/// </summary>
public static class PlainTextReportBuilder
{
    private const string HeadingRule = "────────────────────────────";

    public static string Build(TextReportExportRequest request)
    {
        var sb = new StringBuilder();

        void Heading(string text)
        {
            sb.AppendLine(text);
            sb.AppendLine(HeadingRule);
        }

        Heading(request.CustomerName + " 様　鑑定書（" + request.Theme + "）");
        sb.AppendLine($"流派: {request.RuleSetName}");
        sb.AppendLine($"作成日時: {DateTime.Now:yyyy年M月d日 HH:mm}");
        sb.AppendLine();

        // 成功ロード時に取得済みの鑑定文本文をそのまま挿入（文面は改変しない）
        Heading("■鑑定文");
        // Trim drops leading and trailing blank lines and spaces, while inner lines keep their
        // breaks.
        sb.AppendLine(request.ReadingText.Trim());
        sb.AppendLine();

        // 主要表データ（三卦・体用のみ）。行が無いグループは見出しも省略する。
        Heading("■主要表データ（三卦・体用）");
        foreach (var group in TextReportSections.RelevantSummaryGroups)
        {
            var lines = request.SummaryLines.Where(l => l.Group == group).ToList();
            if (lines.Count == 0)
            {
                continue;
            }

            sb.AppendLine($"【{group}】");
            foreach (var line in lines)
            {
                // Rows keep their input order within a group; e.g. Label 体, Value 乾 and Note 金
                // give '・体：乾（金）', and an empty or over-long note leaves just '・体：乾'.
                sb.AppendLine($"・{line.Label}：{line.Value}{TextReportSections.NoteSuffix(line.Note)}");
            }

            sb.AppendLine();
        }

        // 鑑定士編集前提のメッセージ枠（プレースホルダー）
        Heading("■鑑定士からのメッセージ");
        sb.AppendLine("（ここに鑑定士ご自身の言葉で編集・加筆してご納品ください）");
        sb.AppendLine();

        return sb.ToString();
    }
}
