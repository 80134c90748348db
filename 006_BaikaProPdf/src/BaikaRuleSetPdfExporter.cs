/*
 * Declares an exporter whose public Export builds no PDF: it returns a result holding an empty
 * string, two zeros, the current time and the premium-only message for the school-comparison
 * report. The private methods describe, through the QuestPDF fluent API, a cover page, a
 * comparison page and an explanation page. Each one adds its page through ToolsPdfCommon.AddPage
 * and takes its colours from the palette of the shared PdfReportContext. The comparison and
 * explanation pages measure every entry against one baseline entry. The Cell helper turns a
 * per-value comparison into highlighted or zebra-striped table cells.
 */
using BaikaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

public sealed class BaikaRuleSetPdfExporter : IBaikaRuleSetPdfExporter
{
    /// <summary>
    /// Cell uses this background instead of the zebra colour whenever a value differs from the
    /// baseline.
    /// </summary>
    private const string DiffHighlight = "#F6DE9E";

    public BaikaRuleSetPdfResult Export(BaikaRuleSetPdfRequest request)
    {
        // The request is not read, so every call gives the same notice with only the timestamp
        // changing. DateTimeOffset.Now carries the machine's local offset.
        return new BaikaRuleSetPdfResult(
            string.Empty,
            0,
            0,
            DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("流派比較レポートPDF"));
    }

    /// <summary>
    /// The baseline supplies only its display name here. Entries are numbered and listed in the
    /// order request.Entries holds them, and that list's count appears in both the heading and the
    /// summary table.
    /// </summary>
    private static void AddCoverPage(IDocumentContainer container, PdfReportContext c,
        BaikaRuleSetPdfRequest request, BaikaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, request.CustomerName, column =>
        {
            PdfReportComponents.AddHeading(column, c, "流派比較レポート",
                request.CustomerName + " 様　" +
                "同一の生年月日時を" + request.Entries.Count + "つの計算条件で比べた資料");
            // This is a two-column key/value table: a fixed 120-point label column, with the value
            // column taking the remaining width.
            column.Item().PaddingTop(16).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(120);
                    cd.RelativeColumn();
                });
                PdfReportComponents.AddKeyValueRow(table, c, "お名前", request.CustomerName + " 様");
                PdfReportComponents.AddKeyValueRow(table, c, "生年月日時・性別", request.BirthLine);
                PdfReportComponents.AddKeyValueRow(table, c, "基準日", ToolsPdfCommon.Fmt(request.BaseDate));
                PdfReportComponents.AddKeyValueRow(table, c, "比較する条件の数", request.Entries.Count + " 条件");
                PdfReportComponents.AddKeyValueRow(table, c, "比較の基準", baseline.DisplayName);
                // The creation date uses the local clock and an unpadded month and day, so
                // single-digit months and days print as one digit.
                PdfReportComponents.AddKeyValueRow(table, c, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
            });
            column.Item().PaddingTop(10).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(26);
                    cd.RelativeColumn(1.4f);
                    cd.RelativeColumn(2.6f);
                });
                table.Header(h =>
                {
                    foreach (var title in new[] { "No", "条件", "計算の前提（5軸）" })
                    {
                        h.Cell().Background(p.Navy).Padding(5)
                            .Text(title).FontSize(8.8f).SemiBold().FontColor(Colors.White);
                    }
                });
                // Rows alternate by index: i = 0 is white, i = 1 gets Washi, i = 2 is white again.
                // The number column shows i + 1, so numbering starts at 1.
                for (var i = 0; i < request.Entries.Count; i++)
                {
                    var entry = request.Entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text((i + 1).ToString()).FontSize(8.6f);
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text(entry.DisplayName).FontSize(9f).SemiBold().FontColor(p.Navy);
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(4)
                        .Text(entry.AxisDescription).FontSize(8f).FontColor(p.SubInk);
                }
            });
            column.Item().PaddingTop(14).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(12)
                .Text("梅花心易の流派差は、年の切替（旧正月／立春）、日の切替（暦日0時／23時）、" +
                    "閏月の数え方（本月と同数／次月扱い）、旺衰の月令基準（節月／旧暦月）、体用の吉凶序列の" +
                    "5つの軸です。本レポートは同じ生年月日時と基準日を代表的な組み合わせで鑑定し、" +
                    "結果の違いを並べます。優劣を示すものではありません。")
                .LineHeight(1.6f).FontSize(9.6f);
        });
    }

    /// <summary>
    /// The entries list is passed separately from request.Entries, and only request.BaseDate is
    /// read from the request. Every value is compared to the baseline with C# string inequality,
    /// which is ordinal. Any difference in characters, including spacing, therefore counts as a
    /// difference.
    /// </summary>
    private static void AddComparisonPage(IDocumentContainer container, PdfReportContext c, string name,
        BaikaRuleSetPdfRequest request, IReadOnlyList<BaikaRuleSetPdfEntry> entries,
        BaikaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "比較表　終身卦・体用・旺衰",
                "基準＝" + baseline.DisplayName + "。基準と異なるセルを淡色でハイライトしています");
            // The 1.3 line height is set as the default text style, so it applies to every cell of
            // this table without being repeated per cell.
            column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.3f)).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(1.2f);
                    cd.RelativeColumn(2.0f);
                    cd.RelativeColumn(1.8f);
                    cd.RelativeColumn(1.8f);
                });
                table.Header(h =>
                {
                    foreach (var title in new[] { "条件", "終身卦（本・互・変）", "体用", "旺衰" })
                    {
                        ToolsPdfCommon.HeaderCell(h, p, title, 8.6f);
                    }
                });
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                        .Text(entry.DisplayName).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                    // Each of the three value columns is compared on its own, so a row can be
                    // highlighted in one column and plain in another. If the baseline is itself in
                    // entries, its row never highlights, because each value equals itself.
                    Cell(table, p, bg, entry.LifeLine, entry.LifeLine != baseline.LifeLine);
                    Cell(table, p, bg, entry.TiYongLine, entry.TiYongLine != baseline.TiYongLine);
                    Cell(table, p, bg, entry.WangShuaiLine, entry.WangShuaiLine != baseline.WangShuaiLine);
                }
            });
            // Month and day are concatenated unpadded from request.BaseDate. The year is omitted.
            column.Item().PaddingTop(14).Text(
                    "基準日（" + request.BaseDate.Month + "月" + request.BaseDate.Day + "日）の流年卦・日運卦")
                .FontSize(11).SemiBold().FontColor(p.Navy);
            column.Item().PaddingTop(4).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.RelativeColumn(1.2f);
                    cd.RelativeColumn(2.4f);
                    cd.RelativeColumn(2.4f);
                });
                table.Header(h =>
                {
                    ToolsPdfCommon.HeaderCell(h, p, "条件", 8.6f);
                    ToolsPdfCommon.HeaderCell(h, p, "流年卦", 8.6f);
                    ToolsPdfCommon.HeaderCell(h, p, "日運卦", 8.6f);
                });
                // The zebra rule and row order match the first table, so row i in both tables
                // describes the same entry.
                for (var i = 0; i < entries.Count; i++)
                {
                    var entry = entries[i];
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
                        .Text(entry.DisplayName).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                    Cell(table, p, bg, entry.YearLine, entry.YearLine != baseline.YearLine);
                    Cell(table, p, bg, entry.DayLine, entry.DayLine != baseline.DayLine);
                }
            });
            column.Item().PaddingTop(10)
                .Text("※ 年の切替は旧正月と立春のあいだ、日の切替は23時台、閏月は閏月を含む月、" +
                    "旺衰の月令基準は節月と旧暦月が食い違う時期にだけ結果へ影響します。" +
                    "該当しない生年月日時・基準日では条件間の結果は同じになります。")
                .LineHeight(1.5f).FontSize(8.4f).FontColor(p.SubInk);
        });
    }

    /// <summary>
    /// The baseline's axis description is printed once as the reference. The loop then takes every
    /// entry except the first in the list, whichever entry the baseline is. With zero or one
    /// entries, only the heading, the reference line and the closing box appear.
    /// </summary>
    private static void AddExplanationPage(IDocumentContainer container, PdfReportContext c, string name,
        IReadOnlyList<BaikaRuleSetPdfEntry> entries, BaikaRuleSetPdfEntry baseline)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            PdfReportComponents.AddHeading(column, c, "流派差の解説",
                "どの前提の違いが、各条件の結果の違いを生んでいるか");
            column.Item().PaddingTop(4)
                .Text("基準（" + baseline.DisplayName + "）：" + baseline.AxisDescription)
                .LineHeight(1.6f).FontSize(9.4f).FontColor(p.SubInk);
            foreach (var entry in entries.Skip(1))
            {
                // ShowEntire keeps each entry's name, description and difference memo together on
                // one page rather than splitting them across a page break.
                column.Item().ShowEntire().PaddingTop(12).Column(block =>
                {
                    block.Item().Row(row =>
                    {
                        // A 5-point Enji bar followed by an 8-point empty gap forms the accent
                        // before the entry name.
                        row.ConstantItem(5).Background(p.Enji);
                        row.ConstantItem(8);
                        row.RelativeItem().Text(entry.DisplayName).FontSize(10.5f).Bold()
                            .FontColor(p.Navy);
                    });
                    block.Item().PaddingTop(4).Text(entry.AxisDescription).LineHeight(1.6f)
                        .FontSize(9.2f).FontColor(p.Ink);
                    // The memo is printed exactly as the entry provides it. This page performs no
                    // comparison of its own.
                    block.Item().PaddingTop(3).Text("基準との差分　" + entry.DifferenceMemo)
                        .LineHeight(1.5f).FontSize(8.8f).FontColor(p.SubInk);
                });
            }
            column.Item().PaddingTop(16).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                .Text("5つの軸（年の切替・日の切替・閏月・旺衰の月令基準・体用の序列）は、" +
                    "選ぶ値が異なるために結果が変わります。")
                .LineHeight(1.6f).FontSize(8.8f);
        });
    }

    /// <summary>
    /// isDiff chooses both colours together: a differing value gets the highlight background with
    /// Enji text, while a matching value keeps the row's zebra background with Ink text.
    /// </summary>
    private static void Cell(TableDescriptor table, PdfPalette p, string zebraBg, string value, bool isDiff)
    {
        var cellBg = isDiff ? DiffHighlight : zebraBg;
        table.Cell().Background(cellBg).BorderBottom(0.7f).BorderColor(p.Line).Padding(5)
            .Text(value).FontSize(8.2f).FontColor(isDiff ? p.Enji : p.Ink);
    }
}
