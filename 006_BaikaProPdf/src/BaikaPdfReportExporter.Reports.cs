/*
 * Builds three fixed-layout reports, summary, casting detail and compatibility, each a QuestPDF
 * document that opens with a cover and ends with a closing page. Pages take grouped rows from the
 * request's summary lines, chart SVGs by position, and narrative sections from the reading text by
 * heading prefix. They reuse the page builders defined in the other parts of the class. The order
 * of calls inside each Document.Create callback is the page order of the output, and none of these
 * reports reads chapter layout settings.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

public sealed partial class BaikaPdfReportExporter
{
    // ---------------- 通常の要約版 ----------------

    private static Document BuildSummary(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "要約版　鑑定書");

            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "三卦と体用の要点", "本卦・互卦・変卦と、体から見た用の関係");
                    col.Item().PaddingTop(10f).Element(e =>
                        FactTable(e, c, Rows(r, BaikaPdfContract.GroupHexagram)));
                    // Chart position 0 is the three-hexagram figure, drawn narrower here than on
                    // the detail pages.
                    FigureBlock(col, r, c, BaikaPdfContract.ChartThreeHexagram, "三卦図", 300f);
                    col.Item().PaddingTop(12f).Element(e =>
                        FactTable(e, c, Rows(r, BaikaPdfContract.GroupTiYong)));
                });
                PdfReportComponents.AddFooter(page, c);
            });
            // Adds a page only when the reading text has non-empty sections starting with these
            // headings.
            Narrative(doc, c, name, text, "総合の要点", "いま大切にしたい視点", new[] { "体用判定", "テーマ別：総合" });
            Closing(doc, c, name, text, "総合所見");
        });
    }

    // ---------------- 起卦詳解版 ----------------

    private static Document BuildCastDetail(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "起卦詳解版");

            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "起卦の数", "各数・和・余りから上卦・下卦・動爻を求める過程");
                    col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupCastNumbers)));
                    col.Item().PaddingTop(14f).Text("起卦の根拠").FontSize(11f).SemiBold().FontColor(c.Palette.Navy);
                    col.Item().PaddingTop(4f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupCast)));
                });
                PdfReportComponents.AddFooter(page, c);
            });

            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "互卦・変卦・錯卦・綜卦", "本卦から導く卦の一覧");
                    // Rows from both groups are combined in summary-line order, not in the order
                    // the group names are passed.
                    col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupHexagram, BaikaPdfContract.GroupHexagramExtra)));
                    FigureBlock(col, r, c, BaikaPdfContract.ChartThreeHexagram, "三卦図", 320f);
                });
                PdfReportComponents.AddFooter(page, c);
            });

            // From here on the page sequence is fixed; unlike the standard report, none of it can
            // be reordered or hidden.
            TiYongPage(doc, r, c, name);
            ElementPage(doc, r, c, name);
            // Same layout as the standard external page, with its own title and subtitle.
            ExternalPage(doc, r, c, name, "十応表", "観測した外応と、体から見た関係");
            TimingPage(doc, r, c, name, "応期一覧", "体を生ずる五行・同五行の十二支と目安の数");
            PeriodPages(doc, r, c, name);
            Narrative(doc, c, name, text, "旺衰・テーマの読み", "月による体の強弱と、テーマ別の鑑定", new[] { "旺衰の読み", "テーマ別：" });
            Closing(doc, c, name, text, "総合所見");
        });
    }

    /// <summary>解説文庫の深読み（本卦・変卦、体と用の八卦、体用の型）のページ。</summary>
    private static void DeepReadingPages(IDocumentContainer doc, PdfReportContext c, string name, string text)
    {
        // The heading prefixes come from the personal deep-reading list; with no matching section,
        // no page is added.
        Narrative(doc, c, name, text, "深読み（解説文庫）", "本卦・変卦、体と用の八卦、体用の型を、解説文庫でさらに詳しく読む", BaikaDeepReadingHeadings.Personal.ToArray());
    }

    /// <summary>相性鑑定書：お二人の終身卦・体の関係・5つのスコアと、その読み。</summary>
    private static Document BuildCompatibility(ReportExportRequest r, PdfReportContext c)
    {
        var name = r.CustomerName;
        var text = r.ReadingText;
        return Document.Create(doc =>
        {
            Cover(doc, r, c, "相性鑑定書");
            // One fact table from the 相性 group.
            TablePage(doc, c, name, "お二人の終身卦", "お名前・終身卦・体と相性起卦の日時", r, "相性");

            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "相性図と体の関係", "お二人の体の五行の関係（5型）");
                    // Uses the fourth chart SVG; when the request has fewer than four charts, a
                    // placeholder box is drawn instead.
                    FigureBlock(col, r, c, BaikaPdfContract.ChartCompatibility, "相性図", 400f);
                    col.Item().PaddingTop(12f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupCompatRelation)));
                });
                PdfReportComponents.AddFooter(page, c);
            });

            doc.Page(page =>
            {
                PdfReportComponents.ConfigurePage(page, c);
                Header(page, c, name);
                page.Content().Column(col =>
                {
                    PdfReportComponents.AddHeading(col, c, "5つのスコア", "総合・恋愛・仕事・友情・家族（本製品独自の指標です・100点満点）");
                    // Each score row's value is split on '|' into ScoreFieldCount fields across
                    // ScoreColumns.
                    col.Item().PaddingTop(12f).Element(e => PackedTable(e, c, Rows(r, BaikaPdfContract.GroupCompatScore), BaikaPdfContract.ScoreFieldCount, ScoreColumns));
                });
                PdfReportComponents.AddFooter(page, c);
            });

            // Each of these two narrative pages is left out when its headings are missing from the
            // reading text.
            Narrative(doc, c, name, text, "相性の読み", "断定を避けた、関係性の傾向", new[] { "相性の傾向" });
            Narrative(doc, c, name, text, "二人の深読み（解説文庫）", "体の関係と共通卦を、解説文庫でさらに詳しく読む", BaikaDeepReadingHeadings.Compatibility.ToArray());
            // The closing summary is taken from the compatibility summary heading instead of 総合所見.
            Closing(doc, c, name, text, "相性の総合所見");
        });
    }
}
