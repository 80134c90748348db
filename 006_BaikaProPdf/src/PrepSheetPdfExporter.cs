/*
 * Lays out QuestPDF pages for a day's preparation sheet: one page saying the day has no
 * appointments, or one page per appointment. The appointment page has a booking table, then either
 * the reading sections or a single notice, and always ends with a blank notes box. Each page
 * builder draws its content through ToolsPdfCommon.PlainPage and takes its colours from the
 * context palette. Export builds no pages: it returns a fixed result straight away.
 */
using BaikaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>
/// Premium-only stub.
/// </summary>
public sealed class PrepSheetPdfExporter : IPrepSheetPdfExporter
{
    /// <summary>
    /// Ordered to match DayOfWeek, where Sunday is 0; for example, Wednesday (3) selects the fourth
    /// entry.
    /// </summary>
    private static readonly string[] Weekdays = ["日", "月", "火", "水", "木", "金", "土"];

    public PrepSheetPdfResult Export(PrepSheetPdfRequest request)
    {
        // The result holds an empty string, two zeros, the current local time and the message from
        // BaikaProTools.PremiumOnlyMessage.
        return new PrepSheetPdfResult("", 0, 0, DateTimeOffset.Now, BaikaProTools.PremiumOnlyMessage("鑑定準備シートPDF"));
    }

    /// <summary>
    /// Year, month and day are printed without leading zeros and followed by the weekday in
    /// full-width parentheses.
    /// </summary>
    private static string DateLabel(DateOnly d) =>
        $"{d:yyyy年M月d日}（{Weekdays[(int)d.DayOfWeek]}）";

    /// <summary>
    /// Draws one page with the heading and a shaded notice, for days with no appointments.
    /// </summary>
    private static void AddEmptyDayPage(IDocumentContainer container, PdfReportContext c, DateOnly targetDate)
    {
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            PdfReportComponents.AddHeading(column, c, "鑑定準備シート", DateLabel(targetDate));
            column.Item().PaddingTop(20).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(14)
                .Text("本日の鑑定予定はありません。").FontSize(11).LineHeight(1.6f);
        });
    }

    private static void AddAppointmentPage(IDocumentContainer container, PdfReportContext c, DateOnly targetDate, PrepSheetAppointmentInput a)
    {
        var p = c.Palette;
        ToolsPdfCommon.PlainPage(container, c, column =>
        {
            // The subtitle adds the start time, taken from ScheduledAt converted to local time and
            // printed as a 24-hour HH:mm value.
            PdfReportComponents.AddHeading(column, c, "鑑定準備シート", $"{DateLabel(targetDate)}　{a.ScheduledAt.LocalDateTime:HH:mm}〜");
            column.Item().PaddingTop(8).Table(table =>
            {
                table.ColumnsDefinition(cd =>
                {
                    cd.ConstantColumn(90);
                    cd.RelativeColumn();
                });
                AddCompactRow(table, c, "お名前", $"{a.CustomerName} 様");
                AddCompactRow(table, c, "時刻", $"{a.ScheduledAt.LocalDateTime:HH:mm}");
                // Blank or whitespace-only values show as a dash, so the row is never left empty.
                AddCompactRow(table, c, "メニュー", string.IsNullOrWhiteSpace(a.Theme) ? "—" : a.Theme!);
                AddCompactRow(table, c, "予約メモ", string.IsNullOrWhiteSpace(a.Memo) ? "—" : a.Memo!);
            });

            // If either value is missing, the page shows only the booking table, this notice and
            // the notes box; UnmatchedReason replaces the default text when it is set.
            if (a.Snapshot is null || a.LifeSummary is null)
            {
                column.Item().PaddingTop(12).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(10)
                    .Text(a.UnmatchedReason ?? "この方は終身卦が未登録（顧客DBに氏名が一致する登録がありません）のため、予約情報のみを表示しています。")
                    .FontSize(9.8f).LineHeight(1.5f).FontColor(p.SubInk);
            }
            else
            {
                var snap = a.Snapshot;
                column.Item().PaddingTop(10).Element(e => ToolsPdfCommon.SectionTitle(e, c, "終身卦のサマリー（ライブ鑑定コックピットと同じ要約）", 11));
                column.Item().PaddingTop(4).Table(table =>
                {
                    table.ColumnsDefinition(cd =>
                    {
                        cd.ConstantColumn(90);
                        cd.RelativeColumn();
                    });
                    // LifeSummary cannot be null here because of the check above.
                    AddCompactRow(table, c, "終身卦", a.LifeSummary!);
                    // The same fallback text is used for each period that BaikaSignedText.Period
                    // is given.
                    AddCompactRow(table, c, "今年", BaikaSignedText.Period(snap.Year, "暦データの範囲外です。"));
                    AddCompactRow(table, c, "今月", BaikaSignedText.Period(snap.Month, "暦データの範囲外です。"));
                    AddCompactRow(table, c, "当日の卦", BaikaSignedText.Period(snap.Day, "暦データの範囲外です。"));
                });

                column.Item().PaddingTop(10).Element(e => ToolsPdfCommon.SectionTitle(e, c, "前回鑑定の要点", 11));
                column.Item().PaddingTop(4).Background(p.Washi).Border(1).BorderColor(p.Line).Padding(8).Column(inner =>
                {
                    // A missing last-reading summary is reported as no history found; the note
                    // line is added only when one exists.
                    inner.Item().Text(a.LastReadingSummary is null
                            ? "前回の鑑定履歴は見つかりませんでした（初回の可能性があります）。"
                            : "前回鑑定：" + a.LastReadingSummary)
                        .FontSize(9.4f).FontColor(p.Ink);
                    if (a.LastCockpitNoteSummary is not null)
                    {
                        inner.Item().PaddingTop(3).Text("直近の鑑定メモ：" + a.LastCockpitNoteSummary)
                            .FontSize(9).FontColor(p.SubInk).LineHeight(1.4f);
                    }
                });

                column.Item().PaddingTop(10).Element(e => ToolsPdfCommon.SectionTitle(e, c, "直近の転機（3件まで）", 11));
                // An empty list prints a single line of text instead of a table.
                if (a.RecentChanges.Count == 0)
                {
                    column.Item().PaddingTop(4).Text("この期間に流年卦の切替わりや誕生日はありません。").FontSize(9.4f).FontColor(p.SubInk);
                }
                else
                {
                    column.Item().PaddingTop(4).Table(table =>
                    {
                        table.ColumnsDefinition(cd =>
                        {
                            cd.ConstantColumn(76);
                            cd.ConstantColumn(96);
                            cd.RelativeColumn();
                        });
                        // Each change fills the three columns of one row. Upcoming items get a
                        // suffix on the title. This loop prints every entry it is given and
                        // applies no limit.
                        foreach (var ch in a.RecentChanges)
                        {
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f).Text($"{ch.Date:yyyy/M/d}").FontSize(8.4f);
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f).Text(ch.Kind).FontSize(8.4f).SemiBold().FontColor(p.Navy);
                            table.Cell().BorderBottom(0.5f).BorderColor(p.Line).Padding(2.5f).Text(ch.Title + (ch.IsUpcoming ? "（予定）" : "")).FontSize(8.4f);
                        }
                    });
                }
            }

            column.Item().PaddingTop(10).Element(e => ToolsPdfCommon.SectionTitle(e, c, "当日の話題メモ", 11));
            // A fixed 90-point bordered box with empty text, left blank for writing on by hand.
            column.Item().PaddingTop(4).Border(1).BorderColor(p.Line).Height(90).Padding(8).Text("").FontSize(10);
        });
    }

    /// <summary>
    /// Adds exactly two cells, a shaded key and its value, so each call fills one row of a
    /// two-column table. Rows appear in the order of the calls.
    /// </summary>
    private static void AddCompactRow(TableDescriptor table, PdfReportContext c, string key, string value)
    {
        table.Cell().Background(c.Palette.Washi).BorderBottom(1).BorderColor(c.Palette.Line).Padding(4).Text(key).FontSize(9.4f).SemiBold();
        table.Cell().BorderBottom(1).BorderColor(c.Palette.Line).Padding(4).Text(value).FontSize(9.4f);
    }
}
