/*
 * Turns a lecturer-kit request into printable pages, but Export renders nothing and only returns a
 * result carrying the premium-only notice. The static page builders each take the same request
 * plus one flag (isAnswerHalf or reveal). One call with the flag false gives the student
 * worksheet, and one with it true gives the teacher's answer key. Both halves read the same
 * Fields, HintSteps and Quiz, so their content always lines up. The hint and quiz builders add no
 * page at all when their list is empty.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Core;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>受講生配布用ワークシート＋講師用解答編。計算済みの数値を空欄に見立てて印字するだけで、計算そのものはpure-coreに一任する。</summary>
public sealed class LecturerKitPdfExporter : ILecturerKitPdfExporter
{
    /// <summary>
    /// Shown in small grey type at the foot of the cover page in both halves.
    /// </summary>
    private const string UsageNote = "※ 本教材は受講生への配布可。教材そのものの転売はご遠慮ください。";

    public LecturerKitPdfResult Export(LecturerKitPdfRequest request)
    {
        // No document is built here: the path is an empty string, the three numeric slots are
        // zero, and the time is the local clock at the moment of the call.
        return new LecturerKitPdfResult("", 0, 0, 0, DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("講師キットPDF"));
    }

    /// <summary>
    /// maskedCount and levelLabel are printed as given and are not checked against request.Fields.
    /// isAnswerHalf changes the subtitle, drops the name and date lines, and swaps the boxed
    /// instruction text.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext c, LecturerKitPdfRequest request,
        string levelLabel, int maskedCount, bool isAnswerHalf)
    {
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, "梅花心易　講師キット", isAnswerHalf ? "解答編（講師用）" : "ワークシート（受講生用）");

            column.Item().PaddingTop(20).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    // A fixed 110-point label column, with the value column taking the remaining
                    // width.
                    cd.ConstantColumn(110);
                    cd.RelativeColumn();
                });
                PdfReportComponents.AddKeyValueRow(table, c, "教材ラベル", request.MaterialLabel);
                PdfReportComponents.AddKeyValueRow(table, c, "穴埋めレベル",
                    levelLabel + (request.Level == LecturerKitLevel.Beginner ? "（上卦・下卦の先天数と動爻のみ伏せる）" : "（起点の3項目に加え、年月日時の数・三卦・体用を伏せる）"));
                PdfReportComponents.AddKeyValueRow(table, c, "穴埋め箇所数", $"{maskedCount}箇所");
                PdfReportComponents.AddKeyValueRow(table, c, "流派", request.RulesetLabel);
                // The creation date comes from the local clock at render time, not from
                // request.CastAtJst.
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", $"{DateTime.Now:yyyy年M月d日}");
            });

            // The name and attendance-date blanks appear only on the student copy.
            if (!isAnswerHalf)
            {
                column.Item().PaddingTop(28).Text("氏名　＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿＿").FontSize(11);
                column.Item().PaddingTop(10).Text("受講日　　　　年　　月　　日").FontSize(11);
            }

            column.Item().PaddingTop(30).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                .Text(isAnswerHalf
                    ? "この解答編は講師の採点用です。受講生にお渡しの際は、答え合わせの段階でご利用ください。"
                    : "空欄（＿）を、ヒントと練習問題を参考に埋めてください。空欄以外の値は手がかりとしてそのまま使えます。")
                .FontSize(9.6f).LineHeight(1.6f);

            column.Item().PaddingTop(16).Text(UsageNote).FontSize(8.6f).FontColor(p.SubInk);
        });
    }

    private static void AddFieldsPage(IDocumentContainer container, PdfReportContext c, LecturerKitPdfRequest request, bool reveal)
    {
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, "時間起卦　穴埋めシート", $"起卦日時 {request.CastAtJst:yyyy年M月d日 H時mm分}" + (reveal ? "（解答）" : ""));

            column.Item().PaddingTop(14).Text("上卦・下卦の先天数と動爻　―　梅花心易のすべての判断の起点")
                .FontSize(11.5f).SemiBold().FontColor(p.Navy);

            column.Item().PaddingTop(6).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(170);
                    cd.RelativeColumn();
                });

                table.Header(h =>
                {
                    ToolsPdfCommon.HeaderCell(h, p, "項目", 9.5f);
                    ToolsPdfCommon.HeaderCell(h, p, "値", 9.5f);
                });

                for (var i = 0; i < request.Fields.Count; i++)
                {
                    var field = request.Fields[i];
                    // Zebra striping by index: i = 1, 3, 5 get the Washi tint and i = 0, 2, 4 stay
                    // white, so the first data row under the header is white.
                    var rowBackground = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(field.Label).FontSize(10).SemiBold();
                    // A value is blanked only when the field is masked and this is the worksheet.
                    // Unmasked answers print in both halves as clues. In the answer key, the
                    // formerly masked answers switch to Enji so the teacher can spot them.
                    var showBlank = field.IsMasked && !reveal;
                    table.Cell().Background(rowBackground).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(showBlank ? "　　＿＿＿＿＿＿　　" : field.Answer)
                        .FontSize(10.5f).SemiBold().FontColor(field.IsMasked && reveal ? p.Enji : p.Ink);
                }
            });
        });
    }

    private static void AddHintPage(IDocumentContainer container, PdfReportContext c, LecturerKitPdfRequest request, bool reveal)
    {
        // With no hint steps the method returns before PlainPage, so that half has one page fewer.
        if (request.HintSteps.Count == 0) return;
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, reveal ? "計算のなぜ　解説" : "計算のなぜ　ヒント",
                reveal ? "各ステップの式・値と、やさしい解説" : "式や値はワークシート側では伏せています。まず自分で導いてみましょう");

            foreach (var step in request.HintSteps)
            {
                // ShowEntire keeps each step's title, formula and explanation together on one page
                // instead of splitting the block across a page break.
                column.Item().ShowEntire().PaddingTop(12).Column(block =>
                {
                    block.Item().Text($"{step.No}．{step.Title}").FontSize(11).SemiBold().FontColor(p.Navy);
                    // Formulas are printed only in the answer key, which is why the worksheet
                    // subtitle says they are hidden.
                    if (reveal)
                    {
                        block.Item().PaddingTop(3).Background(p.Washi).Padding(6)
                            .Text(step.Formula).FontSize(9.4f).SemiBold().LineHeight(1.5f).FontColor(p.Enji);
                    }
                    block.Item().PaddingTop(4).Text(step.Explanation).FontSize(9.5f).LineHeight(1.6f).FontColor(p.Ink);
                });
            }
        });
    }

    private static void AddQuizPage(IDocumentContainer container, PdfReportContext c, LecturerKitPdfRequest request, bool reveal)
    {
        // An empty quiz list adds no page; otherwise the subtitle reports the question count, for
        // example "3問".
        if (request.Quiz.Count == 0) return;
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, reveal ? "練習問題　解答" : "練習問題", $"{request.Quiz.Count}問　選択式");

            foreach (var q in request.Quiz)
            {
                column.Item().ShowEntire().PaddingTop(12).Column(block =>
                {
                    block.Item().Text($"問{q.No}．{q.Question}").FontSize(10.6f).SemiBold().FontColor(p.Navy);
                    foreach (var choice in q.Choices)
                    {
                        // A choice is highlighted and suffixed with the correct-answer marker only
                        // when reveal is true, so the worksheet never shows which choice is right.
                        var isCorrectMark = reveal && choice.IsCorrect;
                        block.Item().PaddingTop(2).PaddingLeft(10)
                            .Text($"{choice.Label}　{choice.Text}{(isCorrectMark ? "　←正解" : "")}")
                            .FontSize(9.8f).FontColor(isCorrectMark ? p.Enji : p.Ink);
                    }

                    // The per-question explanation likewise appears only in the answer key.
                    if (reveal)
                    {
                        block.Item().PaddingTop(4).Text($"解説　{q.Explanation}").FontSize(9f).LineHeight(1.55f).FontColor(p.SubInk);
                    }
                });
            }
        });
    }
}
