/*
 * Implements IIcsExporter without writing any file. Export ignores the request and returns an
 * empty path, two zero counts, the current time and a premium-only message.
 */
using System;
using BaikaPro.Application.Operations;

namespace BaikaPro.Pdf;

/// <summary>
/// 予約のカレンダー書き出し（.ics）の中立フォールバック。
/// ファイルへは一切書き込まず、プレミアム限定である旨を返します。
/// </summary>
public sealed class IcsExporter : IIcsExporter
{
    public IcsExportResult Export(IcsExportRequest request)
    {
        return new IcsExportResult(
            "",
            0,
            0,
            DateTimeOffset.Now,
            BaikaProTools.PremiumOnlyMessage("予約のカレンダー書き出し（.ics）"));
    }
}
