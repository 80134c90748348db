/*
 * Implements ITextReportExporter without writing anything. Export ignores the request and returns
 * an empty path, a zero count, the current time and a premium-only message.
 */
using System;
using BaikaPro.Application.Operations;

namespace BaikaPro.Pdf;

/// <summary>
/// 鑑定文のテキスト/RTF書き出しの中立フォールバック。
/// 本文を加工せず、ファイルへも書き出さずに、プレミアム限定である旨を返します。
/// </summary>
public sealed class TextReportExporter : ITextReportExporter
{
    public TextReportExportResult Export(TextReportExportRequest request)
    {
        return new TextReportExportResult(
            "",
            0,
            DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("鑑定文のテキスト/RTF書き出し"));
    }
}
