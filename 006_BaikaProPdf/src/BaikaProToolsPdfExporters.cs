/*
 * Two PDF exporters for the plum-blossom tools share one gate: each Export ignores its request and
 * returns a result with empty text, zero numbers, the current time and a premium-only message, so
 * no document is rendered. The column tables and Row only describe the table layouts.
 */
using BaikaPro.Application.Operations;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

/// <summary>
/// BAIKAの算命ツールのPDF群（目的別択日 / 梅花暦）。
/// </summary>
public sealed class BaikaCalendarPdfExporter : IBaikaCalendarPdfExporter
{
    private readonly BaikaToolsData data;
    public BaikaCalendarPdfExporter(BaikaToolsData data) { this.data = data; }

    /// <summary>
    /// Each entry pairs a header title with a column width; HourColumns follows the same shape.
    /// </summary>
    private static readonly (string Title, float W)[] DayColumns =
    [
        ("日付", 44), ("曜", 22), ("旧暦", 66), ("年支数", 54), ("月数", 30),
        ("日数", 30), ("年+月+日", 46), ("上卦", 36), ("日の干支", 0)
    ];
    private static readonly (string Title, float W)[] HourColumns =
    [
        ("時支", 36), ("時支数", 42), ("時刻", 0), ("後天の八卦", 60)
    ];

    /// <summary>
    /// The request is never read, so every call gives the same message whatever the input.
    /// </summary>
    public BaikaCalendarPdfResult Export(BaikaCalendarPdfRequest request)
    {
        // 課金前のため梅花暦PDFは作成しない。
        // 出力直前でエラー結果を返すゲートにしている。
        return new BaikaCalendarPdfResult("", 0, 0, DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("梅花暦PDF"));
    }
}

/// <summary>目的別択日レポートPDF。</summary>
public sealed class BaikaTakujitsuPdfExporter : IBaikaTakujitsuPdfExporter
{
    private readonly BaikaToolsData data;
    public BaikaTakujitsuPdfExporter(BaikaToolsData data) { this.data = data; }

    private static readonly (string Title, float W)[] Columns =
    [
        ("日付", 52), ("曜", 24), ("旧暦", 70), ("日の干支", 44), ("五行", 28),
        ("区分", 90), ("日運の関係", 0), ("日運差引", 54)
    ];

    /// <summary>
    /// Positive DayNet gets an explicit plus sign, so 3 becomes "+3", while -2 and 0 print as "-2"
    /// and "0".
    /// </summary>
    internal static string[] Row(BaikaTakujitsuDay d) => new[]
    {
        d.Date.ToString("M/d"), d.Weekday, ToolsPdfCommon.ShortLunar(d.LunarLabel),
        d.DayGanzhi, d.Element, d.Kind, d.DayRelation, d.DayNet > 0 ? $"+{d.DayNet}" : d.DayNet.ToString()
    };

    /// <summary>
    /// Same gate as the calendar exporter, with one more zero field in its result.
    /// </summary>
    public BaikaTakujitsuPdfResult Export(BaikaTakujitsuPdfRequest request)
    {
        // 課金前のため目的別択日レポートPDFは作成しない（梅花暦PDFと同様のゲート）。
        return new BaikaTakujitsuPdfResult("", 0, 0, 0, DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("目的別択日レポートPDF"));
    }
}
