/*
 * Lays out the pages of a family compatibility report with QuestPDF, while the public Export
 * returns a result with an empty path, zero size and counts, the current time and a premium-only
 * message. Each private static page method takes the document container, a PdfReportContext whose
 * Palette supplies the colours, and the recipient name. It then adds one page through
 * ToolsPdfCommon.AddPage and fills that page's column. Members, pairs and timeline rows must share
 * index order: the matrix finds each cell's pair by member indices, and the timeline takes its
 * start year from the first row's first cell.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>
/// <see cref="IFamilyMatrixPdfExporter"/> 実装。
/// </summary>
public sealed class FamilyMatrixPdfExporter : IFamilyMatrixPdfExporter
{
    /// <summary>
    /// Caps the number of pairs that get detail blocks; with one pair per unordered member
    /// combination, 6 members give exactly 15 pairs, while 7 members give 21, of which the first 15
    /// are shown.
    /// </summary>
    private const int MaxPairDetails = 15;

    private readonly IBaikaCompatibilityComposer _compat;
    private readonly BaikaReadingComposer        _composer;

    /// <summary>
    /// Only stores the two composers; nothing is computed or validated at construction.
    /// </summary>
    public FamilyMatrixPdfExporter(IBaikaCompatibilityComposer compat, BaikaReadingComposer composer)
    {
        _compat   = compat;
        _composer = composer;
    }

    public FamilyMatrixPdfResult Export(FamilyMatrixPdfRequest request)
    {
        // No document is produced and the request is not read: the path is empty and the byte
        // length and counts are zero, so callers must rely on the message rather than open a file;
        // CreatedAt carries the local offset of DateTimeOffset.Now.
        return new FamilyMatrixPdfResult(
            OutputPath: string.Empty,
            BytesWritten: 0L,
            PageCount: 0,
            PairCount: 0,
            CreatedAt: DateTimeOffset.Now,
            Message: BaikaProTools.PremiumOnlyMessage("家族相性マトリクスPDF"));
    }
    /// <summary>表紙（見出し・対象者一覧・本書について・作成日）。</summary>
    private static void AddCoverPage(
        IDocumentContainer container, FortuneKit.Pdf.PdfReportContext c, string name,
        IReadOnlyList<BaikaFamilyMember> members)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            FortuneKit.Pdf.PdfReportComponents.AddHeading(column, c, "家族相性マトリクス鑑定書",
                $"{name} 様\u3000ご家族・親しいご関係にある{members.Count}名の相性を一覧できる鑑定書");
            column.Item().PaddingTop(20).Table(table =>
            {
                // A fixed 30-point number column, a name column taking the remaining width and a
                // fixed 120-point birth date column; each loop pass adds exactly three cells, so
                // QuestPDF's left-to-right cell placement keeps every row aligned.
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(30);
                    cd.RelativeColumn();
                    cd.ConstantColumn(120);
                });
                table.Header(h =>
                {
                    foreach (var head in new[] { "No", "お名前", "生年月日" })
                        h.Cell().Background(p.Navy).Padding(6)
                            .Text(head).FontSize(9.5f).SemiBold().FontColor(Colors.White);
                });
                for (var i = 0; i < members.Count; i++)
                {
                    var m = members[i];
                    // Zebra striping: odd indices get the Washi colour, so the first member's row
                    // is white, the second is tinted, and so on.
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    // The displayed number is i + 1, so the list is numbered from 1.
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text((i + 1).ToString()).FontSize(10);
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(m.DisplayName).FontSize(11).SemiBold().FontColor(p.Navy);
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(6)
                        .Text(ToolsPdfCommon.Fmt(m.BirthDate)).FontSize(10);
                }
            });
            column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(12)
                .Text("本書は、ご家族や親しいご関係にある皆さまの間柄を、" +
                      "梅花心易の相性鑑定（終身卦の体の五行の関係）でまとめてご覧いただくための資料です。" +
                      "どなたかを評価したり比較したりするものではなく、" +
                      "お互いの持ち味を知り、日々の関わり方を見つめ直すヒントとしてご活用ください。")
                .FontSize(9.8f).LineHeight(1.6f);
            // The creation date comes from the local clock at render time, formatted
            // year-month-day without zero padding.
            column.Item().PaddingTop(12)
                .Text($"作成日\u3000{DateTime.Now:yyyy年M月d日}").FontSize(10).FontColor(p.SubInk);
        });
    }

    /// <summary>メンバー一覧（生年月日・終身卦・体の八卦）。</summary>
    private static void AddMemberOverviewPage(
        IDocumentContainer container, FortuneKit.Pdf.PdfReportContext c, string name,
        IReadOnlyList<BaikaFamilyMember> members)
    {
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            FortuneKit.Pdf.PdfReportComponents.AddHeading(column, c, "メンバー一覧", "各人の生年月日と終身卦（生年月日時の時間起卦）・体の八卦");
            // Each member becomes one row of four strings in the same order as the header tuples,
            // and the rows are materialised with ToList before being passed.
            ToolsPdfCommon.DataTable(column, c,
                new[] { ("お名前", 0f), ("生年月日", 86f), ("終身卦", 90f), ("体の八卦", 80f) },
                members.Select(m => new[]
                {
                    m.DisplayName, ToolsPdfCommon.Fmt(m.BirthDate), m.LifeHexagram, m.TiLabel,
                }).ToList(), 9.5f, 12f);
            column.Item().PaddingTop(10)
                .Text("※ 出生時刻が登録されていない方は正午で起卦しています。" +
                      "体の八卦どうしの五行の生剋が、相性の基礎になります。")
                .FontSize(8.4f).FontColor(c.Palette.SubInk);
        });
    }

    /// <summary>相性マトリクス（総合評価の記号と、行の方から見た関係ラベル）。</summary>
    private static void AddMatrixPage(
        IDocumentContainer container, FortuneKit.Pdf.PdfReportContext c, string name,
        IReadOnlyList<BaikaFamilyMember> members, IReadOnlyList<BaikaFamilyPair> pairs)
    {
        var p = c.Palette;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            FortuneKit.Pdf.PdfReportComponents.AddHeading(column, c, "相性マトリクス",
                "総合評価\u3000◎良好・○おおむね良好・△普通・▲歩み寄りで深まる（対角線は該当なしの―）");
            column.Item().PaddingTop(12).Table(table =>
            {
                // One fixed 78-point label column plus one relative column per member, so N
                // members give an N+1 column grid, and every row adds one name cell and N grade
                // cells.
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(78);
                    foreach (var _ in members) cd.RelativeColumn();
                });
                table.Header(h =>
                {
                    // The empty corner cell fills the header's first slot, so member names line up
                    // above their own columns.
                    h.Cell().Background(p.Navy).Padding(5).Text("").FontSize(8.6f)
                        .FontColor(Colors.White);
                    foreach (var m in members)
                        h.Cell().Background(p.Navy).Padding(4).AlignCenter()
                            .Text(m.DisplayName).FontSize(8).SemiBold()
                            .FontColor(Colors.White);
                });
                for (var i = 0; i < members.Count; i++)
                {
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(5)
                        .Text(members[i].DisplayName).FontSize(9).SemiBold().FontColor(p.Navy);
                    for (int j = 0; j < members.Count; j++)
                    {
                        // A member is never paired with itself, so the diagonal shows a dash and
                        // skips the pair lookup.
                        if (i == j)
                        {
                            table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line)
                                .Padding(5).AlignCenter().Text("―").FontSize(11).FontColor(p.SubInk);
                            continue;
                        }
                        // Pairs are held once per unordered combination, so the lookup accepts
                        // either orientation; if no pair holds indices i and j, First throws
                        // InvalidOperationException and the page cannot be built.
                        var pair = pairs.First(pr =>
                            (pr.IndexA == i && pr.IndexB == j) || (pr.IndexA == j && pr.IndexB == i));
                        // 行（列ではない）の i の体から見た j の体の関係。A/B の向きは組合せ順依存なので補正する。
                        var label = pair.IndexA == i ? pair.AToBLabel : pair.BToALabel;
                        // For a pair with IndexA 0 and IndexB 2, row 2 column 0 shows BToALabel
                        // and row 0 column 2 shows AToBLabel, while both cells show the same grade
                        // symbol because they read the same pair's Overall.
                        table.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line)
                            .Padding(4).AlignCenter().Column(cell =>
                            {
                                cell.Item().AlignCenter().Text(
                                    BaikaFamilyMatrixBuilder.GradeSymbol(pair.Overall))
                                    .FontSize(13).Bold().FontColor(p.Navy);
                                cell.Item().AlignCenter().Text(label)
                                    .FontSize(7.2f).FontColor(p.SubInk);
                            });
                    }
                }
            });
            column.Item().PaddingTop(10).Text(
                    "※ 評価記号は既存の1対1相性鑑定（総合スコア＝独自指標）の区分をそのまま用いています。" +
                    "小さな文字は、行の方の体から見た列の方の体の関係（用生体・比和・体剋用・体生用・用剋体）です。" +
                    "優劣ではなく、関わり方の目安としてご覧ください。")
                .FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
        });
    }

    /// <summary>ペア別詳細（先頭から最大 <see cref="MaxPairDetails"/> 組）。</summary>
    private static void AddPairDetailPages(
        IDocumentContainer container, FortuneKit.Pdf.PdfReportContext c, string name,
        IReadOnlyList<BaikaFamilyPair> pairs)
    {
        var p = c.Palette;
        // Keeps the incoming pair order and takes the first 15; shorter lists are shown in full.
        var shown = pairs.Take(MaxPairDetails).ToList();
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            FortuneKit.Pdf.PdfReportComponents.AddHeading(column, c, "ペア別\u3000相性の詳しい所見",
                $"{shown.Count}組・体の関係／総合と家族のスコア（独自指標）");
            foreach (var pair in shown)
            {
                // ShowEntire makes QuestPDF move a block that does not fit to the next page
                // instead of splitting it, so one pair's findings never break across pages.
                column.Item().ShowEntire().PaddingTop(10).Column(block =>
                {
                    block.Item().Background(p.Washi).Border(0.8f).BorderColor(p.Line).Padding(8)
                        .Row(row =>
                        {
                            row.RelativeItem().Text($"{pair.NameA}\u3000×\u3000{pair.NameB}")
                                .FontSize(12).Bold().FontColor(p.Navy);
                            row.AutoItem().Text(
                                $"{BaikaFamilyMatrixBuilder.GradeSymbol(pair.Overall)}\u3000総合{pair.Overall}点")
                                .FontSize(12).Bold().FontColor(p.Enji);
                        });
                    block.Item().PaddingTop(4).Text($"{pair.NameA}は終身卦{pair.LifeA}（体 {pair.TiA}）、{pair.NameB}は終身卦{pair.LifeB}（体 {pair.TiB}）。")
                        .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    // Unlike the matrix, the labels stay in the pair's own A/B orientation, each
                    // attributed to the named side.
                    block.Item().PaddingTop(2).Text($"体の関係\u3000{pair.NameA}から見て{pair.AToBLabel}／{pair.NameB}から見て{pair.BToALabel}")
                        .FontSize(8.8f).LineHeight(1.5f).FontColor(p.Ink);
                    block.Item().PaddingTop(2).Text($"家族としてのスコア\u3000{pair.Family}点\u3000／\u3000友情\u3000{pair.Friend}点\u3000／\u3000恋愛・パートナー\u3000{pair.Love}点")
                        .FontSize(8.6f).LineHeight(1.5f).FontColor(p.SubInk);
                    // A null, empty or whitespace RelationText omits the closing line instead of
                    // printing a bare prefix.
                    if (!string.IsNullOrWhiteSpace(pair.RelationText))
                        block.Item().PaddingTop(3).Text("ひとこと\u3000" + pair.RelationText)
                            .FontSize(8.4f).LineHeight(1.45f).FontColor(p.Ink);
                });
            }
            // Compares the full pair count, not the shown count, so the note appears only when
            // pairs were actually dropped.
            if (pairs.Count > MaxPairDetails)
                column.Item().PaddingTop(12).Text($"※ 組み合わせが多いため、ペア詳細は{MaxPairDetails}組まで掲載しています。")
                    .FontSize(8.4f).FontColor(p.SubInk);
        });
    }

    /// <summary>家族の流年卦一覧（各人×12年）。</summary>
    private static void AddTimelinePage(
        IDocumentContainer container, FortuneKit.Pdf.PdfReportContext c, string name,
        IReadOnlyList<BaikaFamilyTimelineRow> timeline)
    {
        var p = c.Palette;
        // Requires at least one row with at least one cell, otherwise the indexing throws; header
        // years count up from this first cell, so a start year Y labels the columns Y through
        // Y+11.
        var fromYear = timeline[0].Cells[0].Year;
        ToolsPdfCommon.AddPage(container, c, name, column =>
        {
            FortuneKit.Pdf.PdfReportComponents.AddHeading(column, c, "家族の流年卦一覧",
                $"{fromYear}年から{BaikaFamilyMatrixBuilder.TimelineYears}年間・各人の流年卦と終身卦の体との関係をまとめて確認できる一覧");
            // A tighter default line height applies to every cell, so each table cell can hold two
            // short text lines.
            column.Item().PaddingTop(10).DefaultTextStyle(x => x.LineHeight(1.2f)).Table(table =>
            {
                // A fixed 66-point name column plus twelve relative year columns; each row's Cells
                // must hold exactly twelve entries, or later cells shift into the wrong year or
                // row.
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(66);
                    for (var k = 0; k < BaikaFamilyMatrixBuilder.TimelineYears; k++) cd.RelativeColumn();
                });
                table.Header(h =>
                {
                    h.Cell().Background(p.Navy).Padding(4).Text("お名前")
                        .FontSize(7.8f).SemiBold().FontColor(Colors.White);
                    for (var k = 0; k < BaikaFamilyMatrixBuilder.TimelineYears; k++)
                        h.Cell().Background(p.Navy).Padding(3).AlignCenter()
                            .Text((fromYear + k).ToString()).FontSize(7).FontColor(Colors.White);
                });
                for (var i = 0; i < timeline.Count; i++)
                {
                    var bg = i % 2 == 1 ? p.Washi : "#FFFFFF";
                    table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(4)
                        .Text(timeline[i].Name).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                    foreach (var cell in timeline[i].Cells)
                    {
                        // A missing Net value shows a dash in place of both the number and the
                        // relation line.
                        if (cell.Net is null)
                        {
                            table.Cell().Background(bg).BorderBottom(0.6f).BorderColor(p.Line).Padding(3)
                                .AlignCenter().Text("―").FontSize(8.4f).FontColor(p.SubInk);
                            continue;
                        }
                        // The check is an exact string match on the short relation; only those
                        // years get the grey background and the Enji-coloured number.
                        var hot = cell.RelationShort == "用剋";
                        table.Cell().Background(hot ? "#E9E9E9" : bg)
                            .BorderBottom(0.6f).BorderColor(p.Line).Padding(2).AlignCenter().Column(cc =>
                            {
                                cc.Item().AlignCenter().Text(BaikaSignedText.Signed(cell.Net.Value))
                                    .FontSize(8.4f).FontColor(hot ? p.Enji : p.Ink);
                                cc.Item().AlignCenter().Text(cell.RelationShort)
                                    .FontSize(6.6f).FontColor(p.SubInk);
                            });
                    }
                }
            });
            column.Item().PaddingTop(8).Text(
                    "※ 上段は流年卦の差引（生助数−剋泄数・独自指標）、下段は終身卦の体から見た流年卦の関係です" +
                    "（誕生前・100歳を超える年は―）。灰色のセルは用剋体の年です。" +
                    "ご家族どうしで重なる年・重ならない年を知り、お互いを労わり合う目安としてご覧ください。")
                .FontSize(8.4f).LineHeight(1.5f).FontColor(p.SubInk);
        });
    }
}
