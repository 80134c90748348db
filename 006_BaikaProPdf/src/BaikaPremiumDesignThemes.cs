/*
 * Provides a theme resolver and two premium colour themes. Resolve passes every id on to
 * FortuneKit's ReportDesignThemes.Resolve unchanged. Koubai and Seiji are built as separate themes
 * flagged IsPremium, each with its own palette, an empty shadow value and a page background.
 * PremiumOnly is an empty list.
 */
using System;
using System.Collections.Generic;
using FortuneKit.Pdf;

namespace BaikaPro.Pdf;

/// <summary>
/// プレミアム限定デザインスロット。
/// トライアル書き出しは本スロットを含まない単一成果物にする。本スロットは
/// プレミアム配布でのみ合成される前提（<c>IsPremiumBuild</c> が真の配布のみ）。
/// </summary>
public static class BaikaPremiumDesignThemes
{
    /// <summary>
    /// プレミアム配布で true に切り替える条件定数（配布側の差し替えで動かす）。
    /// トライアル配布では false 固定。
    /// </summary>
    private const bool IsPremiumBuild = false;

    /// <summary>
    /// id 指定を解決する。未知の id はテンプレ既定（本朱）への安全なフォールバック
    /// （FortuneKit の ReportDesignThemes.Resolve 契約を踏襲）。
    /// </summary>
    public static ReportDesignTheme Resolve(string? id)
    {
        // The id is forwarded as is, so FortuneKit's Resolve decides how null, empty or unknown
        // ids are handled.
        return FortuneKit.Pdf.ReportDesignThemes.Resolve(id);
    }

    /// <summary>
    /// プレミアム限定スロット。
    /// トライアル配布では本スロットの id 指定も、未知 id と同じ既定テーマへフォールバックする。
    /// </summary>
    public static ReportDesignTheme Koubai { get; } = new(
        "koubai",
        "紅梅（プレミアム限定）",
        new PdfPalette(
            Red: "#5C2145",        // 深い梅紫（凛と豊か）
            BorderRed: "#C08A8F",  // ほのかな淡紅
            Bright: "#8E2F63",
            LightBorder: "#E6D2DB",
            Bg: "#F8EEF3",
            Ink: "#2B1220",
            SubInk: "#6A4558"),
        "", // 影なし
        "#FCF7F9",
        IsPremium: true);

    /// <summary>
    /// Same layout as Koubai: id, display name, palette, empty shadow, page background and
    /// IsPremium true. Only the colours differ.
    /// </summary>
    public static ReportDesignTheme Seiji { get; } = new(
        "seiji",
        "青磁（プレミアム限定）",
        new PdfPalette(
            Red: "#1D4A45",        // 深い青磁緑（凛と豊か）
            BorderRed: "#8FA89B",  // ほのかな淡青
            Bright: "#2F6F63",
            LightBorder: "#CFE0DA",
            Bg: "#EAF3F0",
            Ink: "#102421",
            SubInk: "#41605A"),
        "", // 影なし
        "#F5F9F8",
        IsPremium: true);

    /// <summary>
    /// プレミアム限定スロット定義（トライアル配布では空）。
    /// </summary>
    public static IReadOnlyList<ReportDesignTheme> PremiumOnly { get; } = Array.Empty<ReportDesignTheme>();
}
