/*
 * Single-page builders for the analysis sections, shared by the standard, lifetime and
 * casting-detail reports. Each adds one page with the shared header and footer, tables filled from
 * summary-line groups, sometimes a chart, and then any reading-text sections under its heading
 * prefixes. Optional parameters let callers retitle the external and timing pages or drop the
 * wangshuai narrative without copying the layout.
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
    private static void TiYongPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "体用判定", "体と用の五行の関係（5型）と序列での位置");
                col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupTiYong)));
                col.Item().PaddingTop(14f).Text("体に対する各経卦の役割").FontSize(11f).SemiBold().FontColor(c.Palette.Navy);
                // Role rows are split into RoleFieldCount values under RoleColumns; the last
                // column holds the note.
                col.Item().PaddingTop(4f).Element(e => PackedTable(e, c, Rows(r, BaikaPdfContract.GroupRole), BaikaPdfContract.RoleFieldCount, RoleColumns));
                // Narrative sections follow the tables on the same page definition rather than on
                // a new page.
                AddNarrativeBlocks(col, c, r.ReadingText, new[] { "体用判定" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void ElementPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "五行生剋と互変", "体・用・互・変の五行の生剋と、生助/剋泄のスコア");
                // Chart position 1 is used for the five-element figure; a placeholder box is shown
                // when it is missing.
                FigureBlock(col, r, c, BaikaPdfContract.ChartTiYongElement, "五行生剋図", 340f);
                col.Item().PaddingTop(12f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupHuHen)));
                AddNarrativeBlocks(col, c, r.ReadingText, new[] { "互変の読み" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void WangShuaiPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name, bool withNarrative = true)
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "旺衰", "月による五行の強弱（旺・相・休・囚・死）");
                col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupWangShuai)));
                // Per-trigram wangshuai rows reuse the role column layout and field count, so both
                // groups must keep the same field order.
                col.Item().PaddingTop(14f).Element(e => PackedTable(e, c, Rows(r, BaikaPdfContract.GroupWangShuaiRow), BaikaPdfContract.RoleFieldCount, RoleColumns));
                // The lifetime report passes false because its later overall narrative page
                // already includes this heading.
                if (withNarrative)
                    AddNarrativeBlocks(col, c, r.ReadingText, new[] { "旺衰の読み" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    /// <summary>
    /// The defaults serve the standard report; the casting-detail report passes its own title and
    /// subtitle.
    /// </summary>
    private static void ExternalPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name,
        string title = "外応",
        string sub = "起卦の場で観測した物事（十応）による補正")
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                col.Item().PaddingTop(10f).Element(e => PackedTable(e, c, Rows(r, BaikaPdfContract.GroupExternal), BaikaPdfContract.ExternalFieldCount, ExternalColumns));
                AddNarrativeBlocks(col, c, r.ReadingText, new[] { "外応の読み" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void TimingPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name,
        string title = "応期の目安",
        string sub = "事の動きやすい時期の目安（本製品独自の目安です）")
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                // Timing rows use the three-column fact table; the narrative below picks headings
                // starting with 応期の目安.
                col.Item().PaddingTop(10f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupTiming)));
                AddNarrativeBlocks(col, c, r.ReadingText, new[] { "応期の目安" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void HexagramPage(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name, string title, string sub)
    {
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                // The three-hexagram figure is drawn above the combined hexagram tables.
                FigureBlock(col, r, c, BaikaPdfContract.ChartThreeHexagram, "三卦図", 340f);
                col.Item().PaddingTop(12f).Element(e => FactTable(e, c, Rows(r, BaikaPdfContract.GroupHexagram, BaikaPdfContract.GroupHexagramExtra)));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void PeriodPages(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string name)
    {
        // Year and month rows come from the 流年 and 流月 groups; either may be empty.
        var year = Rows(r, "流年");
        var months = Rows(r, "流月");
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "流年・流月", "終身卦を基準にした年と12か月の巡り（本製品独自の指標です）");
                // When the year group is empty, an explanatory note is printed instead of an empty
                // table.
                if (year.Count > 0)
                    col.Item().PaddingTop(10f).Element(e => FactTable(e, c, year));
                else
                    col.Item().PaddingTop(10f).Text("流年のデータはありません（鑑定時に流年を指定すると出力されます）。").FontSize(9.5f).FontColor(c.Palette.SubInk);
                // Chart position 2 is the twelve-month score chart.
                FigureBlock(col, r, c, BaikaPdfContract.ChartMonthlySeries, "12か月スコア推移", 440f);
                // The month table is left out entirely when empty, unlike the year section, which
                // always prints something.
                if (months.Count > 0)
                    col.Item().PaddingTop(12f).Element(e => PackedTable(e, c, months, BaikaPdfContract.MonthFieldCount, MonthColumns, 8f));
                // Both the year and month reading headings are picked, in the order they appear in
                // the reading text.
                AddNarrativeBlocks(col, c, r.ReadingText, new[] { "流年の読み", "流月の読み" });
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }
}
