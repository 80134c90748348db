/*
 * What every page of one report shares: the practitioner profile, the trial flag and its stamp and
 * watermark texts, the font family, and the design theme whose palette the pages draw with.
 */
using FortuneKit.Application.Operations;

namespace FortuneKit.Pdf;

/// <summary>1冊の鑑定書のページに共通する設定。</summary>
/// <param name="FontName">本文のフォントファミリー名（PdfFonts で登録した名前）。</param>
/// <param name="TrialStamp">体験版の表紙に押す印。</param>
/// <param name="TrialWatermark">体験版の各ページに重ねる透かし。</param>
public sealed record PdfReportContext(
    PractitionerProfile Profile,
    bool IsTrial,
    string FontName,
    ReportDesignTheme Theme,
    string TrialStamp,
    string TrialWatermark)
{
    public PdfPalette Palette => Theme.Palette;

    /// <summary>プレミアムテーマの内ページ（表の縞模様など）を使うか。</summary>
    public bool PremiumInnerPages => Theme.IsPremium;
}
