/*
 * Implements the follow-up letter exporter interface with one method that builds its result
 * directly, without rendering any document.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Core;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace BaikaPro.Pdf;

public sealed class FollowUpLetterPdfExporter : IFollowUpLetterPdfExporter
{
    public FollowUpLetterPdfResult Export(FollowUpLetterPdfRequest request)
    {
        // The request is never read, so every call returns identical fields except the timestamp,
        // which comes from the local clock.
        return new FollowUpLetterPdfResult(
            "",
            0L,
            0,
            DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("フォローレターPDF"));
    }
}
