/*
 * Page parts shared by every report: page setup with the theme's colours and the trial watermark,
 * the footer, page and section headings, key/value table rows and the classic cover page; plus the
 * text helpers that cut a reading text into its 【heading】 sections and make a safe file name.
 */
using FortuneKit.Application.Operations;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>鑑定書の共通部品。</summary>
public static class PdfReportComponents
{
    /// <summary>表紙の文言。</summary>
    /// <param name="Emblem">紋にする一文字。</param>
    /// <param name="EditionLabel">版の名前（標準版・要約版など）。</param>
    /// <param name="Notice">表紙の下に添える注意書き。</param>
    public sealed record ClassicCoverContent(string Title, string Tagline, string Emblem, string EditionLabel, string Notice);

    /// <summary>用紙・余白・地色・既定の文字と、体験版の透かし。ヘッダー・本文・フッターは呼び出し側が入れる。</summary>
    public static void ConfigurePage(this PageDescriptor page, PdfReportContext ctx)
    {
        // The margin of 42 is in points, QuestPDF's default unit, and applies to all four sides.
        page.Margin(42);
        // A blank PageBackground leaves the page colour unset, which the theme treats as white.
        if (!string.IsNullOrWhiteSpace(ctx.Theme.PageBackground)) page.PageColor(ctx.Theme.PageBackground);
        // Every text on the page starts as theme ink at 10 pt in the registered family, and each
        // Text call may override this.
        page.DefaultTextStyle(x => x.FontFamily(ctx.FontName).FontSize(10).FontColor(ctx.Palette.Ink));
        // The watermark is drawn in the foreground layer, over the content. "#30" plus SubInk
        // gives an #AARRGGBB colour with alpha 0x30 (about 19% opacity), so "#6E5A53" becomes
        // "#306E5A53".
        if (ctx.IsTrial)
            page.Foreground().AlignCenter().AlignMiddle().Text(ctx.TrialWatermark.Trim()).FontSize(38).FontColor("#30" + ctx.Palette.SubInk.TrimStart('#'));
    }

    /// <summary>フッター：罫線の下に体験版の印・ページ番号・屋号。</summary>
    public static void AddFooter(this PageDescriptor page, PdfReportContext ctx)
    {
        var p = ctx.Palette;
        page.Footer().PaddingTop(6).Column(col =>
        {
            col.Item().LineHorizontal(0.5f).LineColor(p.Line);
            col.Item().PaddingTop(4).Row(row =>
            {
                // The left cell gets an empty string rather than being dropped. This keeps the two
                // relative items equal in width, so the page number stays centred.
                row.RelativeItem().Text(ctx.IsTrial ? ctx.TrialStamp : "").FontSize(8).FontColor(p.Enji);
                row.AutoItem().Text(t =>
                {
                    t.Span("- ").FontSize(8).FontColor(p.SubInk);
                    // The page number is filled in when each page is rendered, so one footer
                    // definition serves every page.
                    t.CurrentPageNumber().FontSize(8).FontColor(p.SubInk);
                    t.Span(" -").FontSize(8).FontColor(p.SubInk);
                });
                row.RelativeItem().AlignRight().Text(ctx.Profile.Brand).FontSize(8).FontColor(p.SubInk);
            });
        });
    }

    /// <summary>ページの見出し（題と副題、下に差し色の罫）。</summary>
    public static void AddHeading(this ColumnDescriptor col, PdfReportContext ctx, string title, string? subtitle = null)
    {
        var p = ctx.Palette;
        col.Item().Text(title).FontSize(17).SemiBold().FontColor(p.Navy);
        if (!string.IsNullOrWhiteSpace(subtitle))
            col.Item().PaddingTop(3).Text(subtitle).FontSize(9.5f).FontColor(p.SubInk);
        col.Item().PaddingTop(6).LineHorizontal(1.2f).LineColor(p.Enji);
    }

    /// <summary>2列の表に「項目｜内容」の1行（2セル）を足す。</summary>
    public static void AddKeyValueRow(this TableDescriptor table, PdfReportContext ctx, string key, string value)
    {
        var p = ctx.Palette;
        // Each call adds exactly two cells, a shaded key cell and a plain value cell. The table
        // must therefore have two columns, or its cells must be padded, as the cover page does.
        table.Cell().Background(p.Washi).BorderBottom(0.8f).BorderColor(p.Line).Padding(5).AlignMiddle().Text(key).FontSize(9.5f).SemiBold().FontColor(p.Navy);
        table.Cell().BorderBottom(0.8f).BorderColor(p.Line).Padding(5).AlignMiddle().Text(value).FontSize(9.5f);
    }

    /// <summary>鑑定文の節の見出し（差し色の帯＋題、下に細い罫）。</summary>
    public static void SectionHeading(IContainer container, PdfReportContext ctx, string heading)
    {
        var p = ctx.Palette;
        // The heading is a bottom-bordered row made of a 3 pt bar in the accent colour, a 7 pt
        // gap, and the title filling the rest.
        container.BorderBottom(0.6f).BorderColor(p.Line).PaddingBottom(3).Row(row =>
        {
            row.ConstantItem(3).Background(p.Enji);
            row.ConstantItem(7);
            row.RelativeItem().Text(heading).FontSize(12).SemiBold().FontColor(p.Navy);
        });
    }

    /// <summary>ファイル名に使えない文字を「_」にする（日本語と拡張子はそのまま）。</summary>
    public static string MakeSafeFileName(string name)
    {
        // GetInvalidFileNameChars differs by OS, so the Windows-invalid characters are added
        // explicitly and the result is the same on every platform. For example, "A/B:相談" becomes
        // "A_B_相談". Trim runs after the replacement.
        var invalid = Path.GetInvalidFileNameChars().Concat("\\/:*?\"<>|").ToHashSet();
        return new string(name.Select(ch => invalid.Contains(ch) || char.IsControl(ch) ? '_' : ch).ToArray()).Trim();
    }

    /// <summary>鑑定文の節（【見出し】の行から次の見出しまで）を見出し→本文で返す。同じ見出しは最初の節。</summary>
    public static IReadOnlyDictionary<string, string> SplitReadingText(string text)
    {
        var map = new Dictionary<string, string>();
        // TryAdd keeps the first body when a heading repeats; later sections with that heading are
        // dropped.
        foreach (var (heading, body) in SplitReadingTextOrdered(text)) map.TryAdd(heading, body);
        return map;
    }

    /// <summary>鑑定文の節を、現れる順に（見出し, 本文）で返す。最初の見出しより前の文は見出し "" の節。</summary>
    public static IEnumerable<(string Heading, string Body)> SplitReadingTextOrdered(string text)
    {
        string? heading = null;
        var body = new List<string>();
        // A null text is read as empty. Both "\r\n" and a lone "\r" become "\n" before splitting.
        foreach (var line in (text ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var t = line.Trim();
            // A heading is a trimmed line that starts with 【 and ends with 】 and has at least one
            // character between them. So "【】" stays body text, and an indented "  【総論】" is still a
            // heading.
            if (t.Length > 2 && t[0] == '【' && t[^1] == '】')
            {
                // This closes the previous section. Text before the first heading is emitted only
                // if it has a non-blank line, while a real heading is emitted even if its body is
                // empty.
                if (heading is not null || body.Any(l => l.Trim().Length > 0))
                    yield return (heading ?? "", string.Join("\n", body).Trim());
                // The inner text is trimmed, so "【 総論 】" gives the heading "総論".
                heading = t[1..^1].Trim();
                body.Clear();
            }
            else body.Add(line.TrimEnd());
        }
        // The last section is flushed by the same rule. Text with no headings yields one section
        // with heading "" if it is non-blank, and yields nothing if it is empty.
        if (heading is not null || body.Any(l => l.Trim().Length > 0))
            yield return (heading ?? "", string.Join("\n", body).Trim());
    }

    /// <summary>見出しの節の最初の段落（空行まで）。節がなければ ""。</summary>
    public static string FirstParagraph(string text, string heading)
        => SplitReadingText(text).TryGetValue(heading, out var body)
            ? body.Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault() ?? ""
            : "";

    /// <summary>表紙：紋・題・惹句・版、お客様名・ご相談・流派・作成日、体験版の印、注意書きと屋号。</summary>
    public static void AddClassicCoverPage(IDocumentContainer doc, PdfReportContext ctx, string customerName, string theme, string ruleSetName, ClassicCoverContent content)
    {
        var p = ctx.Palette;
        // The check ignores trailing spaces but the name is shown as given. "A" becomes "A 様", and
        // "A様" is left unchanged.
        var shown = customerName.TrimEnd().EndsWith('様') ? customerName : customerName + " 様";
        doc.Page(page =>
        {
            // The cover gets the watermark from ConfigurePage but no AddFooter call, so it has no
            // page number or footer brand.
            page.ConfigurePage(ctx);
            page.Content().PaddingTop(70).Column(col =>
            {
                col.Item().AlignCenter().Width(66).Height(66).Border(1.5f).BorderColor(p.Enji)
                    .AlignCenter().AlignMiddle().Text(content.Emblem).FontSize(34).FontColor(p.Enji);
                col.Item().PaddingTop(28).AlignCenter().Text(content.Title).FontSize(26).SemiBold().FontColor(p.Navy);
                col.Item().PaddingTop(10).AlignCenter().Text(content.Tagline).FontSize(10.5f).FontColor(p.SubInk);
                col.Item().PaddingTop(18).AlignCenter().Background(p.Washi).Border(0.8f).BorderColor(p.BorderRed)
                    .Padding(8).Text(content.EditionLabel).FontSize(12).FontColor(p.Enji);
                col.Item().PaddingTop(70).AlignCenter().Text(shown).FontSize(22).SemiBold().FontColor(p.Ink);
                col.Item().PaddingTop(26).Table(t =>
                {
                    // The two outer relative columns take the leftover width, which centres the 90
                    // pt key column and the 220 pt value column.
                    t.ColumnsDefinition(cd => { cd.RelativeColumn(); cd.ConstantColumn(90); cd.ConstantColumn(220); cd.RelativeColumn(); });
                    // Each row puts an empty cell on each side of the two cells from
                    // AddKeyValueRow. This makes four cells per row, matching the four columns, so
                    // rows do not shift.
                    void Line(string key, string value)
                    {
                        t.Cell();
                        t.AddKeyValueRow(ctx, key, value);
                        t.Cell();
                    }
                    Line("ご相談", theme);
                    Line("流派・鑑定", ruleSetName);
                    // The practitioner row is left out when the name is blank, so the table then
                    // has three rows.
                    if (!string.IsNullOrWhiteSpace(ctx.Profile.PractitionerName)) Line("鑑定者", ctx.Profile.PractitionerName);
                    // The date comes from the local clock when the page is composed, with the
                    // month and day written without leading zeros.
                    Line("作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                // On trial copies the cover carries this bordered stamp as well as the watermark.
                if (ctx.IsTrial)
                    col.Item().PaddingTop(30).AlignCenter().Border(2).BorderColor(p.Enji).Padding(8)
                        .Text(ctx.TrialStamp).FontSize(16).SemiBold().FontColor(p.Enji);
                col.Item().PaddingTop(50).AlignCenter().Text(content.Notice).FontSize(9).FontColor(p.SubInk);
                col.Item().PaddingTop(6).AlignCenter().Text(ctx.Profile.Brand).FontSize(11).SemiBold().FontColor(p.Navy);
            });
        });
    }
}
