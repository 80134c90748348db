/*
 * Page parts shared by every report: cover, running header, closing page, three table layouts,
 * figure blocks and narrative pages. Table data comes from Rows, which filters the request's
 * summary lines by group. Narrative text comes from Pick, which splits the reading text into
 * headed sections and keeps those whose headings start with given prefixes. All three tables draw
 * a navy header row, a single spanning 該当データなし cell when there are no rows, and alternate shading
 * only on premium inner pages. Every page builder calls ConfigurePage, Header, its content and
 * AddFooter in that order.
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
    // ---------------- 表紙・ページ部品 ----------------

    private static void Cover(IDocumentContainer doc, ReportExportRequest r, PdfReportContext c, string sub)
        => PdfReportComponents.AddClassicCoverPage(doc, c, r.CustomerName, r.Theme, r.RuleSetName, new PdfReportComponents.ClassicCoverContent(
            "梅　花　心　易　鑑　定　書", "―　卦象と体用の生剋から、物事の成り行きを読む　―", "梅", sub,
            "本書は梅花心易に基づく鑑定の参考資料です。"));

    private static void Header(PageDescriptor page, PdfReportContext c, string name)
    {
        // 様 is appended unless the name, with trailing spaces removed, already ends with it. For
        // example "A" shows as "A 様", while "A様" stays as it is.
        var shown = name.TrimEnd().EndsWith('様') ? name : name + " 様";
        page.Header().PaddingBottom(8f).Row(row =>
        {
            row.RelativeItem().Text(shown).FontSize(8.5f).FontColor(c.Palette.SubInk);
            row.RelativeItem().AlignRight().Text(c.Profile.Brand).FontSize(8.5f).FontColor(c.Palette.SubInk);
        });
    }

    /// <summary>
    /// Returns an empty list when SummaryLines is null or empty. Otherwise it keeps lines whose
    /// group equals any given name, in their original order.
    /// </summary>
    private static List<ReadingLineDto> Rows(ReportExportRequest r, params string[] groups)
        => r.SummaryLines is { Count: > 0 }
            ? r.SummaryLines.Where(x => groups.Contains(x.Group)).ToList()
            : [];

    private static void TablePage(IDocumentContainer doc, PdfReportContext c, string name, string title, string sub, ReportExportRequest r, params string[] groups)
    {
        // Rows are read once, before the page lambda runs.
        var rows = Rows(r, groups);
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                col.Item().PaddingTop(12f).Element(e => FactTable(e, c, rows));
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static void FactTable(IContainer container, PdfReportContext c, IReadOnlyList<ReadingLineDto> rows)
    {
        var p = c.Palette;
        container.Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                // A fixed 130-point label column; the value and note columns share the rest in a
                // 2:3 ratio.
                cd.ConstantColumn(130f);
                cd.RelativeColumn(2f);
                cd.RelativeColumn(3f);
            });
            t.Header(h =>
            {
                foreach (var td in new[] { "項目", "結果", "補足" })
                    h.Cell().Background(p.Navy).Padding(5f)
                        .Text(td).FontSize(9.5f).SemiBold().FontColor("#FFFFFF");
            });

            if (rows.Count == 0)
            {
                t.Cell().ColumnSpan(3).BorderBottom(1f).BorderColor(p.Line).Padding(6f)
                    .Text("該当データなし").FontSize(9.5f);
                return;
            }

            var index = 0;
            foreach (var row in rows)
            {
                // Shading alternates only with premium inner pages enabled, and starts with the
                // second row.
                var bg = c.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                t.Cell().Background(bg).BorderBottom(1f).BorderColor(p.Line).Padding(5f)
                    .Text(row.Label).FontSize(9.5f).SemiBold();
                t.Cell().Background(bg).BorderBottom(1f).BorderColor(p.Line).Padding(5f)
                    .Text(row.Value).FontSize(9.5f);
                // Notes are printed slightly smaller and in navy to set them apart from the value.
                t.Cell().Background(bg).BorderBottom(1f).BorderColor(p.Line).Padding(5f)
                    .Text(row.Note).FontSize(9f).FontColor(p.Navy);
                index++;
            }
        });
    }

    /// <summary>ラベル・値・注記の3列表。1列目と2列目は固定幅、3列目は残りを取る。</summary>
    private static void ThreeColumnTable(IContainer container, PdfReportContext c, IReadOnlyList<ReadingLineDto> rows,
        string h1, string h2, string h3, float w1, float w2, float fontSize = 9f)
    {
        var p = c.Palette;
        container.Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                cd.ConstantColumn(w1);
                cd.ConstantColumn(w2);
                // The third column takes whatever width the two fixed columns leave.
                cd.RelativeColumn();
            });
            t.Header(h =>
            {
                foreach (var td in new[] { h1, h2, h3 })
                    h.Cell().Background(p.Navy).Padding(4f).AlignMiddle()
                        .Text(td).FontColor("#FFFFFF").FontSize(8.5f).SemiBold();
            });

            if (rows.Count == 0)
            {
                t.Cell().ColumnSpan(3).BorderBottom(1f).BorderColor(p.Line).Padding(6f)
                    .Text("該当データなし").FontSize(9.5f);
                return;
            }

            var index = 0;
            foreach (var row in rows)
            {
                var bg = c.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                t.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(4f)
                    .AlignMiddle().Text(row.Label).FontSize(fontSize).SemiBold();
                t.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(4f)
                    .AlignMiddle().Text(row.Value).FontSize(fontSize);
                t.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line).Padding(4f)
                    .AlignMiddle().Text(row.Note).FontSize(fontSize - 0.5f);
                index++;
            }
        });
    }

    /// <summary>列の定義（Width＞0は固定幅、それ以外は残りを等分）と1行の値の区切り数を受ける汎用表。
    /// 先頭列はラベル、値の列の後ろの列は注記。</summary>
    private static void PackedTable(
        IContainer container, PdfReportContext c,
        IReadOnlyList<ReadingLineDto> rows, int fieldCount, (string Header, float Width)[] columns,
        float fontSize = 8.5f)
    {
        var p = c.Palette;
        var colCount = columns.Length;
        container.Table(t =>
        {
            t.ColumnsDefinition(cd =>
            {
                foreach (var col in columns)
                {
                    // Unlike IndexedTable, every non-positive width gets equal weight 1.
                    if (col.Width > 0) cd.ConstantColumn(col.Width);
                    else cd.RelativeColumn();
                }
            });
            t.Header(h =>
            {
                foreach (var col in columns)
                    h.Cell().Background(p.Navy).Padding(4f).AlignMiddle()
                        .Text(col.Header).FontSize(8.5f).SemiBold().FontColor("#FFFFFF");
            });

            if (rows.Count == 0)
            {
                t.Cell().ColumnSpan((uint)colCount).BorderBottom(1f).BorderColor(p.Line).Padding(6f)
                    .Text("該当データなし").FontSize(9.5f);
                return;
            }

            var index = 0;
            foreach (var row in rows)
            {
                // Split keeps empty entries, so a blank field still takes its position.
                var vals = row.Value.Split('|');
                var cells = new string[colCount];
                cells[0] = row.Label;
                // Cells are the label at 0, split values at 1..fieldCount, and the note right
                // after them. For example, five columns with a field count of 3 give label, three
                // values, note. Missing values print empty.
                for (var i = 1; i <= fieldCount && i < colCount; i++)
                    cells[i] = i - 1 < vals.Length ? vals[i - 1] : "";
                // When the values already fill the last column, the note is not shown.
                if (fieldCount + 1 < colCount) cells[fieldCount + 1] = row.Note;

                var bg = c.PremiumInnerPages && index % 2 == 1 ? p.Washi : "#FFFFFF";
                for (var i = 0; i < colCount; i++)
                {
                    var cell = t.Cell().Background(bg).BorderBottom(0.8f).BorderColor(p.Line)
                        .Padding(4f).AlignMiddle()
                        .Text(cells[i] ?? "").FontSize(i == colCount - 1 ? fontSize - 0.5f : fontSize);
                    if (i == 0) cell.SemiBold();
                }
                index++;
            }
        });
    }

    /// <summary>鑑定文（ReadingText）から、指定した見出しで始まる段落を読み順で返す（本文が空のものは除く）。</summary>
    private static List<(string Heading, string Body)> Pick(string text, string[] onlyHeadings)
    {
        // Section order follows the reading text, not onlyHeadings. Matching is an ordinal prefix
        // test, so テーマ別： selects every heading that starts with it. Sections with blank bodies are
        // dropped.
        return PdfReportComponents.SplitReadingTextOrdered(text)
            .Where(s => !string.IsNullOrWhiteSpace(s.Body))
            .Where(s => onlyHeadings.Any(k => s.Heading.StartsWith(k, StringComparison.Ordinal)))
            .ToList();
    }

    /// <summary>鑑定文から、指定した見出しの段落を見出し＋本文のブロックとして列に追加する（なければ何もしない）。</summary>
    private static void AddNarrativeBlocks(ColumnDescriptor col, PdfReportContext c, string text, string[] onlyHeadings)
    {
        // Adds nothing when no section matches, so the calling page keeps only its tables.
        foreach (var (heading, body) in Pick(text, onlyHeadings))
        {
            col.Item().PaddingTop(14f).Element(e => PdfReportComponents.SectionHeading(e, c, heading));
            col.Item().PaddingTop(6f).Text(body).LineHeight(1.7f).FontSize(10.5f).FontColor(c.Palette.Ink);
        }
    }

    private static void Narrative(IDocumentContainer doc, PdfReportContext c, string name, string text, string title, string sub, string[] onlyHeadings)
    {
        var sections = Pick(text, onlyHeadings);
        // No page is created when nothing matches, so an optional narrative chapter leaves no
        // empty page.
        if (sections.Count == 0) return;
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, title, sub);
                foreach (var (heading, body) in sections)
                {
                    col.Item().PaddingTop(15f).Element(e => PdfReportComponents.SectionHeading(e, c, heading));
                    col.Item().PaddingTop(6f).Text(body).LineHeight(1.78f).FontSize(11f).FontColor(c.Palette.Ink);
                }
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }

    private static bool TryGetSvg(ReportExportRequest r, int index, out string svg)
    {
        // index is a position in ChartSvgs. A null or empty list, an index past the end or a blank
        // SVG all count as absent.
        if (r.ChartSvgs is { Count: > 0 } svgs && svgs.Count > index && !string.IsNullOrWhiteSpace(svgs[index]))
        {
            svg = svgs[index];
            return true;
        }
        svg = string.Empty;
        return false;
    }

    private static void FigureBlock(ColumnDescriptor col, ReportExportRequest r, PdfReportContext c, int index, string title, float width)
    {
        var p = c.Palette;
        // ShowEntire keeps the title together with its figure or placeholder on one page.
        col.Item().PaddingTop(12f).ShowEntire().Column(inner =>
        {
            inner.Item().Text(title).FontSize(11f).SemiBold().FontColor(p.Navy);
            if (TryGetSvg(r, index, out var svg))
            {
                inner.Item().PaddingTop(6f)
                    .Background(p.Washi)
                    .Border(1f).BorderColor(p.Line)
                    .Padding(8f)
                    .AlignCenter()
                    .Width(width)
                    .Svg(svg);
            }
            else
            {
                // Shown when no SVG is available, so the page layout does not collapse.
                inner.Item().PaddingTop(6f)
                    .Border(1f).BorderColor(p.Line)
                    .Padding(10f)
                    .Text("図版なし（画面から出力すると盤図が入ります）")
                    .FontSize(9.5f)
                    .FontColor(p.SubInk);
            }
        });
    }

    private static void Closing(IDocumentContainer doc, PdfReportContext c, string name, string text, string summaryHeading)
    {
        var p = c.Palette;
        // Usage notes come from an exact-key lookup of the ご利用にあたって section, not a prefix match;
        // they are empty when that section is absent.
        var notes = PdfReportComponents.SplitReadingText(text).TryGetValue("ご利用にあたって", out var n) ? n : "";
        doc.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, c);
            Header(page, c, name);
            page.Content().Column(col =>
            {
                PdfReportComponents.AddHeading(col, c, "総合所見・ご利用にあたって");
                // The summary box shows the first paragraph under summaryHeading, taken from the
                // reading text.
                col.Item().PaddingTop(12f)
                    .ShowEntire()
                    .Background(p.Washi)
                    .Border(1f).BorderColor(p.Line)
                    .Padding(14f)
                    .Text(PdfReportComponents.FirstParagraph(text, summaryHeading))
                    .FontSize(10.5f).LineHeight(1.6f);
                col.Item().PaddingTop(16f).Text("鑑定士メモ").FontSize(11f).SemiBold().FontColor(p.Navy);
                // An empty box of fixed height, left blank for a handwritten note.
                col.Item().PaddingTop(4f).Border(1f).BorderColor(p.Line).Height(110f).Padding(8f).Text("").FontSize(10f);
                col.Item().PaddingTop(18f).Text("免責事項").FontSize(11f).SemiBold().FontColor(p.Enji);
                // Joins the profile disclaimer, the usage notes on a new line when present, and a
                // fixed reproduction notice.
                col.Item().PaddingTop(4f).Text(c.Profile.Disclaimer + (string.IsNullOrWhiteSpace(notes) ? "" : "\n" + notes) + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。")
                    .FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, c);
        });
    }
}
