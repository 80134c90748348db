/*
 * Lays out the pages of a yearly lunar-calendar planner PDF with QuestPDF, though Export itself
 * only returns a result carrying the premium-only notice. Each private builder adds one page to an
 * IDocumentContainer using the same frame: ConfigurePage, a header with the customer name, a
 * column of content, then the footer. All page content comes from a BaikaTechoYear, mainly its
 * twelve Months entries, and colours come from the shared ctx.Palette. The two column tables at
 * the end define the headers for the tables built in the year page and the correspondence page.
 */
using System;
using System.Linq;
using BaikaPro.Application.Operations;
using BaikaPro.Text;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>年間手帳のPDFエクスポーターです。</summary>
public sealed class BaikaTechoPdfExporter : IBaikaTechoPdfExporter
{
    private readonly BaikaToolsData data;
    public BaikaTechoPdfExporter(BaikaToolsData data) => this.data = data;

    public BaikaTechoPdfResult Export(BaikaTechoPdfRequest request)
    {
        // The request is not read; the result carries an empty string, two zero counts, the
        // current local time and the premium-only message for the yearly planner PDF.
        return new BaikaTechoPdfResult("", 0, 0, DateTimeOffset.Now, BaikaProTools.PremiumOnlyMessage("年間手帳PDF"));
    }

    /// <summary>
    /// Positive values get an explicit plus sign, zero prints as "0" with no sign, and negatives
    /// keep the minus from ToString: 3 gives "+3", -2 gives "-2".
    /// </summary>
    private static string Signed(int v) => v > 0 ? $"+{v}" : v.ToString();

    /// <summary>年間手帳の表紙と要約ページを作成します。</summary>
    private static void AddOverviewPage(IDocumentContainer container, PdfReportContext ctx, BaikaTechoPdfRequest request, BaikaTechoYear techo)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            ToolsPdfCommon.AddHeader(page, ctx, request.CustomerName);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, $"年間手帳　旧暦{request.Year}年", "流年卦と、12か月の流月卦");
                column.Item().PaddingTop(12).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    table.AddKeyValueRow(ctx, "お名前", ToolsPdfCommon.Shown(request.CustomerName));
                    table.AddKeyValueRow(ctx, "終身卦", techo.LifeHexagram + "（体 " + techo.LifeTi + "）");
                    table.AddKeyValueRow(ctx, "対象の年", $"旧暦{request.Year}年（流月は旧暦1〜12月。閏月は除く）");
                    // The year hexagram's relation label shows how it stands against the lifetime
                    // hexagram's ti shown in the row above.
                    table.AddKeyValueRow(ctx, "流年卦", techo.YearDoc.Hexagrams.Primary.Name + "（終身体との関係 " + techo.YearDoc.RelationLabel + "）");
                    table.AddKeyValueRow(ctx, "年の差引", $"生助{techo.YearDoc.Support}・剋泄{techo.YearDoc.Drain}・差引{Signed(techo.YearDoc.Net)}（独自指標）");
                    table.AddKeyValueRow(ctx, "採用した流派軸", techo.Axes);
                    // The creation date is taken from the clock when the page is composed, not
                    // from the request.
                    table.AddKeyValueRow(ctx, "作成日", DateTime.Now.ToString("yyyy年M月d日"));
                });
                column.Item().PaddingTop(14).Text("この手帳の見方").FontSize(11).SemiBold().FontColor(p.Navy);
                // A null or empty Note adds nothing, so the reading guide ends after the fixed two
                // sentences.
                column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10).Text(
                    "次ページは年全体のあらすじ、続く12ページは旧暦の月ごとのページです。各ページに、その旧暦月が新暦のいつからいつまでかと、旧暦日と新暦日の対応を載せています。" +
                    "旧暦の月は新暦の月と一致しないため、予定を書き込むときは新暦の期間をご確認ください。" +
                    (string.IsNullOrEmpty(techo.Note) ? "" : techo.Note)).FontSize(9.8f).LineHeight(1.6f);
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>年のあらすじ＋月ごとの生助剋泄を並べたページを作成します。</summary>
    private static void AddYearPage(IDocumentContainer container, PdfReportContext ctx, string name, BaikaTechoYear techo)
    {
        var p = ctx.Palette;
        // The scale floor of 3 keeps small values from filling the whole bar: if the largest
        // absolute net is 2, then maxAbs is 3 and a net of 2 draws 2/3 of 130, about 86.7 pt.
        // Months must not be empty, because Max throws on an empty sequence.
        int maxAbs = Math.Max(3, techo.Months.Max(m => Math.Abs(m.Net)));
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            ToolsPdfCommon.AddHeader(page, ctx, name);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, "年のあらすじ", $"旧暦{techo.LunarYear}年の流年卦と、12か月の差引（独自指標）");
                column.Item().PaddingTop(10).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                    .Text($"{techo.YearDoc.Label}は{techo.YearDoc.Hexagrams.Primary.Name}（互卦 {techo.YearDoc.Hexagrams.Mutual.Name}・変卦 {techo.YearDoc.Hexagrams.Changed.Name}）。{techo.YearDoc.FortuneText}")
                    .FontSize(10).LineHeight(1.6f);
                column.Item().PaddingTop(12).Text("12か月の差引（生助−剋泄）").FontSize(11).SemiBold().FontColor(p.Navy);
                foreach (var m in techo.Months)
                {
                    // The cast to float comes before the division so it is not integer division.
                    // Because maxAbs is at least every absolute Net, the width never exceeds the
                    // 130 pt slot.
                    float w = (float)Math.Abs(m.Net) / maxAbs * 130f;
                    column.Item().PaddingTop(3).Row(row =>
                    {
                        row.ConstantItem(56).Text($"旧暦{m.LunarMonth}月").FontSize(9);
                        // A negative net draws in the left slot, aligned right, so the bar grows
                        // leftward from the centre axis. A net of zero draws no bar on either
                        // side.
                        row.ConstantItem(130).AlignRight().Element(e => { if (m.Net < 0) e.AlignMiddle().Height(10).Width(w).Background(p.Navy); });
                        // This one-point item is the zero axis between the two bar slots.
                        row.ConstantItem(1).Background(p.SubInk);
                        // A positive net draws in the right slot, aligned left, so it grows
                        // rightward from the axis in the other colour.
                        row.ConstantItem(130).AlignLeft().Element(e => { if (m.Net > 0) e.AlignMiddle().Height(10).Width(w).Background(p.Enji); });
                        row.RelativeItem().PaddingLeft(6).Text($"差引{Signed(m.Net)}　{m.HexagramName}").FontSize(9);
                    });
                }
                column.Item().PaddingTop(4).Text("左（紺）＝剋泄が多い月、右（臙脂）＝生助が多い月。数値は独自の個数指標です。")
                    .FontSize(8.6f).FontColor(p.SubInk);
                column.Item().PaddingTop(14).Text("月ごとの一覧").FontSize(11).SemiBold().FontColor(p.Navy);
                // Each row's seven cells must stay in the same order as SummaryColumns. The period
                // cell drops the "新暦" prefix from RangeLabel to fit the narrower column.
                column.Item().PaddingTop(4).Element(e => ToolsPdfCommon.AddTable(e, ctx, SummaryColumns,
                    techo.Months.Select(m => new[]
                    {
                        $"{m.LunarMonth}月", m.RangeLabel.Replace("新暦", ""), m.HexagramName, m.TiYongRelation, m.LifeRelation, Signed(m.Net), m.WangShuai
                    }), 8.4f));
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>旧暦1か月ぶんのページを作成します。</summary>
    private static void AddMonthPage(IDocumentContainer container, PdfReportContext ctx, string name, BaikaTechoYear techo, BaikaTechoMonth m)
    {
        var p = ctx.Palette;
        // The day count is inclusive of both ends, so a month from the 1st to the 30th gives 30,
        // and a one-day range gives 1.
        var days = m.End.DayNumber - m.Start.DayNumber + 1;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            ToolsPdfCommon.AddHeader(page, ctx, name);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, $"旧暦{m.LunarMonth}月　{m.RangeLabel}", $"旧暦{techo.LunarYear}年{m.LunarMonth}月の流月卦（{days}日間）");
                column.Item().PaddingTop(10).Table(table =>
                {
                    table.ColumnsDefinition(columns =>
                    {
                        columns.ConstantColumn(120);
                        columns.RelativeColumn();
                    });
                    table.AddKeyValueRow(ctx, "流月卦（本卦）", m.HexagramName);
                    table.AddKeyValueRow(ctx, "互卦・変卦", m.MutualName + "・" + m.ChangedName);
                    table.AddKeyValueRow(ctx, "月の体用", $"体 {m.TiLabel}・用 {m.YongLabel}（{m.TiYongRelation}）");
                    table.AddKeyValueRow(ctx, "終身体との関係", m.LifeRelation);
                    table.AddKeyValueRow(ctx, "生助・剋泄・差引", $"{m.Support}・{m.Drain}・{Signed(m.Net)}（独自指標）");
                    table.AddKeyValueRow(ctx, "月の体の旺衰", m.WangShuai);
                    table.AddKeyValueRow(ctx, "五行のバランス", m.Balance);
                });
                column.Item().PaddingTop(10).Border(1).BorderColor(p.Line).Background(p.Washi).Padding(10)
                    .Text(m.FortuneText).FontSize(9.8f).LineHeight(1.6f);
                // The leap-month notice appears only on the month that the leap month follows.
                if (m.HasLeapAfter)
                {
                    column.Item().PaddingTop(4).Text($"※ この年には閏{m.LunarMonth}月があり、旧暦{m.LunarMonth}月の後に続きます（流月卦は閏月を除いています）。").FontSize(8.8f).FontColor(p.Enji);
                }
                column.Item().PaddingTop(10).Text("旧暦日と新暦日の対応").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                column.Item().PaddingTop(3).Table(grid =>
                {
                    // Six equal columns wrap the day cells into rows: 30 days fill five full rows,
                    // while 29 days leave the last row one cell short.
                    grid.ColumnsDefinition(c => { for (int i = 0; i < 6; i++) c.RelativeColumn(); });
                    for (int i = 0; i < days; i++)
                    {
                        // Day i + 1 is the lunar day number, because the lunar month's first day
                        // is Start.
                        var date = m.Start.AddDays(i);
                        grid.Cell().Border(0.5f).BorderColor(p.Line).Padding(2.5f)
                            .Text($"旧{i + 1}日＝{date:M/d}（{BaikaToolsData.WeekdayOf(date)}）").FontSize(7.8f);
                    }
                });
                column.Item().PaddingTop(10).Text("今月のメモ").FontSize(10.5f).SemiBold().FontColor(p.Navy);
                // An empty, fixed-height 100 pt bordered box leaves blank space for handwritten
                // notes.
                column.Item().PaddingTop(3).Border(1).BorderColor(p.Line).Height(100).Padding(6).Text("").FontSize(10);
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>旧暦月と新暦の対照表を作成します。</summary>
    private static void AddCorrespondencePage(IDocumentContainer container, PdfReportContext ctx, string name, BaikaTechoYear techo)
    {
        var p = ctx.Palette;
        container.Page(page =>
        {
            page.ConfigurePage(ctx);
            ToolsPdfCommon.AddHeader(page, ctx, name);
            page.Content().Column(column =>
            {
                column.AddHeading(ctx, "旧暦月と新暦の対照表", $"旧暦{techo.LunarYear}年1〜12月が新暦のいつにあたるか");
                column.Item().PaddingTop(10).Element(e => ToolsPdfCommon.AddTable(e, ctx, CorrespondenceColumns,
                    techo.Months.Select(m =>
                    {
                        // This collects the Gregorian month of every day in the range, keeping
                        // first-seen order. A month running from December 20 to January 18 gives
                        // [12, 1], which is printed as "12月・1月".
                        var months = Enumerable.Range(0, m.End.DayNumber - m.Start.DayNumber + 1)
                            .Select(i => m.Start.AddDays(i).Month).Distinct().ToList();
                        // The five cells must match the order of CorrespondenceColumns. The day
                        // count uses the same inclusive formula as the month page.
                        return new[]
                        {
                            $"{m.LunarMonth}月", m.Start.ToString("yyyy/M/d"), m.End.ToString("yyyy/M/d"),
                            (m.End.DayNumber - m.Start.DayNumber + 1).ToString(), string.Join("月・", months) + "月"
                        };
                    }), 9f));
                column.Item().PaddingTop(10).Text("旧暦の月は新月（朔）から次の新月の前日までです。新暦の月とは重ならず、1年の長さも新暦と異なるため、毎年同じ新暦の日付にはなりません。")
                    .FontSize(9.4f).FontColor(p.SubInk).LineHeight(1.5f);
            });
            page.AddFooter(ctx);
        });
    }

    /// <summary>
    /// Each entry pairs a header with a width for ToolsPdfCommon.AddTable, in the same order as the
    /// seven cells built for each month on the year page.
    /// </summary>
    private static readonly (string Header, float Width)[] SummaryColumns =
    {
        ("旧暦月", 40), ("新暦の期間", 110), ("流月卦", 70), ("体用", 56), ("終身体との関係", 66), ("差引", 30), ("旺衰", 0)
    };

    /// <summary>
    /// Each entry pairs a header with a width, in the same order as the five cells built for each
    /// month on the correspondence page.
    /// </summary>
    private static readonly (string Header, float Width)[] CorrespondenceColumns =
    {
        ("旧暦月", 44), ("新暦の始まり", 78), ("新暦の終わり", 78), ("日数", 30), ("またがる新暦の月", 0)
    };

}
