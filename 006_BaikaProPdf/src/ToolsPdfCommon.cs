/*
 * Shared layout helpers used by the report exporters. CreateContext runs first: it registers the
 * bundled font, falls back to a built-in profile when none is given, and resolves the design theme
 * into a context. Every page, table and title helper then reads its palette, profile and premium
 * flag from that context. Validate checks the inputs and prepares the output folder. The page
 * helpers wrap a caller's column-building callback in the same page setup, header and footer.
 */
using FortuneKit.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using QuestPDF.Helpers;

namespace BaikaPro.Pdf;

static class ToolsPdfCommon
{
    public const string FontName = "BaikaMincho";
    public const bool IsPremiumBuild = false;
    private static readonly string[] BundledFontFiles = ["ShipporiMincho-Medium.ttf", "ShipporiMincho-SemiBold.ttf", "ShipporiMincho-Bold.ttf"];
    /// <summary>
    /// Used when CreateContext gets a null profile; its disclaimer is the text the closing page
    /// prints under the disclaimer heading.
    /// </summary>
    private static readonly PractitionerProfile FallbackProfile = new("梅花心易プロ鑑定ソフト", "", "", "#7A2E4A", "梅", "本書は梅花心易に基づく参考資料です。結果を保証するものではなく、医療・法律・投資等の専門的判断の代わりとして利用しないでください。");
    public static PdfReportContext CreateContext(PractitionerProfile profile, bool isTrial, string designThemeId)
    {
        // The font is registered before the context is built, so every page made from the returned
        // context can use FontName.
        PdfFonts.EnsureRegistered(FontName, Path.Combine(AppContext.BaseDirectory, "resources", "fonts"), BundledFontFiles);
        return new PdfReportContext(profile ?? FallbackProfile, isTrial, FontName, BaikaPremiumDesignThemes.Resolve(designThemeId), "体験版　SAMPLE", "【体験版・SAMPLE】 ");
    }
    public static void Validate(string customerName, string outputDirectory)
    {
        if (string.IsNullOrWhiteSpace(customerName)) throw new ArgumentException("Customer name is required.", nameof(customerName));
        if (string.IsNullOrWhiteSpace(outputDirectory)) throw new ArgumentException("Output directory is required.", nameof(outputDirectory));
        // Creates any missing parent folders and does nothing if the folder already exists; an
        // invalid path throws here, before any PDF is built.
        Directory.CreateDirectory(outputDirectory);
    }
    /// <summary>
    /// Only a leading "旧暦", its digits and "年" are replaced, e.g. "旧暦2024年3月5日" becomes "旧3月5日";
    /// any other label is returned unchanged.
    /// </summary>
    public static string ShortLunar(string label) => System.Text.RegularExpressions.Regex.Replace(label, "^旧暦\\d+年", "旧");
    /// <summary>
    /// Trailing whitespace is ignored only for the check: "X" becomes "X 様", while "X様" is returned
    /// exactly as given.
    /// </summary>
    public static string Shown(string name) => name.TrimEnd().EndsWith('様') ? name : name + " 様";
    public static void AddHeader(PageDescriptor page, PdfReportContext ctx, string name) => page.Header().PaddingBottom(8).Row(row =>
    {
        row.RelativeItem().Text(Shown(name)).FontSize(8.5f).FontColor(ctx.Palette.SubInk);
        row.RelativeItem().AlignRight().Text(ctx.Profile.Brand).FontSize(8.5f).FontColor(ctx.Palette.SubInk);
    });
    public static void AddClosingPage(IDocumentContainer container, PdfReportContext ctx, string name, string title, string body, bool withMemo = false)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx); AddHeader(page, ctx, name);
            page.Content().Column(column =>
            {
                PdfReportComponents.AddHeading(column, ctx, title);
                column.Item().PaddingTop(12).Text(body).FontSize(10.5f).LineHeight(1.65f);
                // The optional memo area is a fixed 260pt bordered box holding empty text, left
                // blank for handwritten notes.
                if (withMemo) { column.Item().PaddingTop(16).Text("メモ").FontSize(11).SemiBold().FontColor(p.Navy); column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(260).Padding(8).Text("").FontSize(10); }
                column.Item().PaddingTop(18).Text("免責事項").FontSize(11).SemiBold().FontColor(p.Enji);
                // The profile disclaimer is always followed by the fixed no-reproduction notice on
                // its own line.
                column.Item().PaddingTop(4).Text(ctx.Profile.Disclaimer + "\n・本書の内容を許可なく複製・転載することはご遠慮ください。").FontSize(9.5f).LineHeight(1.6f);
            });
            PdfReportComponents.AddFooter(page, ctx);
        });
    }
    public static void AddTable(IContainer container, PdfReportContext ctx, (string Name, float Width)[] columns, IEnumerable<string[]> rows, float fontSize = 8.8f)
    {
        var p = ctx.Palette; var data = rows.ToList();
        container.Table(t =>
        {
            // Width sign picks the column kind: a positive value is a fixed width in points, a
            // negative value is a relative weight of its absolute size, and zero is relative
            // weight 1. For example, widths 60, -2 and 0 give a 60pt column, then the rest split
            // 2:1.
            t.ColumnsDefinition(cd => { foreach (var c in columns) { if (c.Width > 0) cd.ConstantColumn(c.Width); else cd.RelativeColumn(c.Width < 0 ? -c.Width : 1); } });
            t.Header(h => { foreach (var c in columns) h.Cell().Background(p.Navy).Padding(3.5f).AlignMiddle().Text(c.Name).FontSize(8.3f).SemiBold().FontColor("#FFFFFF"); });
            // With no rows, a single cell spanning every column shows a "no data" line, so the
            // header never stands alone.
            if (data.Count == 0) { t.Cell().ColumnSpan((uint)columns.Length).BorderBottom(1).BorderColor(p.Line).Padding(6).Text("該当データなし").FontSize(9.5f); }
            else for (var i = 0; i < data.Count; i++)
            {
                // Zebra striping applies only when PremiumInnerPages is set: rows 1, 3, 5… get the
                // Washi tint and the rest stay white.
                var bg = ctx.PremiumInnerPages && i % 2 == 1 ? p.Washi : "#FFFFFF";
                // Short rows are padded with empty cells so the grid stays aligned, and entries
                // beyond the column count are dropped. The first column is set semibold as the row
                // label.
                for (var j = 0; j < columns.Length; j++) { var cell = t.Cell().Background(bg).BorderBottom(.8f).BorderColor(p.Line).Padding(3.5f).AlignMiddle().Text(j < data[i].Length ? data[i][j] : "").FontSize(fontSize); if (j == 0) cell.SemiBold(); }
            }
        });
    }
    /// <summary>
    /// Spaces, full-width spaces and 様 are stripped from the customer name, and the local time to
    /// the second is added. For example, "A 様" with tool T and suffix S gives
    /// "A_20250101_093000_T_S.pdf" before MakeSafeFileName.
    /// </summary>
    public static string SaveName(string customer, string tool, string suffix) => PdfReportComponents.MakeSafeFileName($"{customer.Replace("　", "").Replace(" ", "").Replace("様", "")}_{DateTime.Now:yyyyMMdd_HHmmss}_{tool}_{suffix}.pdf");

    public static string SafeName(string name) => name.Replace("　", "").Replace(" ", "").Replace("様", "");
    public static string Fmt(DateOnly d) => d.ToString("yyyy年M月d日");

    public static void AddPage(IDocumentContainer container, PdfReportContext ctx, string name, Action<ColumnDescriptor> body)
    {
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            AddHeader(page, ctx, name);
            page.Content().Column(body);
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    /// <summary>
    /// Same as AddPage but without the customer and brand header.
    /// </summary>
    public static void PlainPage(IDocumentContainer container, PdfReportContext ctx, Action<ColumnDescriptor> body)
    {
        container.Page(page =>
        {
            PdfReportComponents.ConfigurePage(page, ctx);
            page.Content().Column(body);
            PdfReportComponents.AddFooter(page, ctx);
        });
    }

    public static void DataTable(ColumnDescriptor column, PdfReportContext ctx, (string Name, float Width)[] columns, IReadOnlyList<string[]> rows, float fontSize = 8.8f, float topPadding = 8)
    {
        column.Item().PaddingTop(topPadding).Element(e => AddTable(e, ctx, columns, rows, fontSize));
    }

    public static void HeaderCell(TableCellDescriptor cell, PdfPalette p, string text, float size = 8.6f) =>
        cell.Cell().Background(p.Navy).Padding(5).Text(text).FontColor(Colors.White).FontSize(size).SemiBold();

    /// <summary>
    /// Draws a 4pt accent bar, an 8pt gap and the bold title in one row, then a thin rule beneath
    /// it.
    /// </summary>
    public static void SectionTitle(IContainer container, PdfReportContext c, string title, float size = 11.5f) =>
        container.Column(col =>
        {
            col.Item().Row(row =>
            {
                row.ConstantItem(4).Background(c.Palette.Enji);
                row.ConstantItem(8);
                row.RelativeItem().Text(title).FontSize(size).Bold().FontColor(c.Palette.Enji);
            });
            col.Item().PaddingTop(3).LineHorizontal(0.6f).LineColor(c.Palette.Line);
        });
}
