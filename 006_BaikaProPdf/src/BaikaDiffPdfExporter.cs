/*
 * Answers every export request with an empty result carrying a premium-only notice, so no document
 * is built.
 */
using BaikaPro.Application.Operations;
using BaikaPro.Core.Domain;
using FortuneKit.Pdf;
using QuestPDF.Fluent;
using QuestPDF.Helpers;

namespace BaikaPro.Pdf;

public sealed class BaikaDiffPdfExporter : IBaikaDiffPdfExporter
{
    /// <summary>
    /// The request is ignored: the result holds an empty string, three zeros and the current local
    /// time.
    /// </summary>
    public BaikaDiffPdfResult Export(BaikaDiffPdfRequest request)
        => new("", 0, 0, 0, DateTimeOffset.Now, BaikaProTools.PremiumOnlyMessage("リピーター差分レポートPDF"));

    private static readonly (string Label, float Width)[] HistoryColumns =
    {
        ("起卦日時", 80), ("起卦法", 58), ("本卦", 68), ("体", 42), ("用", 42), ("体用の関係", 52), ("旺衰", 0),
    };
    private static readonly (string Label, float Width)[] ChangeColumns =
    {
        ("項目", 70), ("前回", 0), ("今回", 0),
    };

    /// <summary>
    /// The cast time is shifted to a fixed +9 hour offset, so 00:30 UTC prints as 9:30, without
    /// zero padding.
    /// </summary>
    internal static string Jst(BaikaCastHistoryEntry e) => e.CastAt.ToOffset(CastInput.JstOffset).ToString("yyyy/M/d H:mm");
}
