/*
 * Implements the mail-reading exporter interface with one method that builds its result directly,
 * without rendering any document, like the other premium tool exporters.
 */
using BaikaPro.Application.Operations;

namespace BaikaPro.Pdf;

public sealed class MailReadingPdfExporter : IMailReadingPdfExporter
{
    /// <summary>
    /// 課金前のためメール鑑定PDFは作成しない。空の出力先とプレミアム限定の旨を返す。
    /// </summary>
    public MailReadingPdfResult Export(MailReadingPdfRequest request)
        => new("", 0L, 0, 0, DateTimeOffset.Now, BaikaProTools.PremiumOnlyMessage("メール鑑定PDF"));
}
