/*
 * Implements the monthly deep report exporter interface with one method that builds its result
 * directly, without rendering any document, like the other premium tool exporters.
 */
using BaikaPro.Application.Operations;

namespace BaikaPro.Pdf;

public sealed class BaikaMonthlyDeepReportPdfExporter : IBaikaMonthlyDeepReportPdfExporter
{
    /// <summary>
    /// 課金前のため月運深掘りレポートPDFは作成しない。空の出力先とプレミアム限定の旨を返す。
    /// </summary>
    public BaikaMonthlyDeepReportPdfResult Export(BaikaMonthlyDeepReportPdfRequest request)
        => new("", 0L, 0, DateTimeOffset.Now, BaikaProTools.PremiumOnlyMessage("月運深掘りレポートPDF"));
}
