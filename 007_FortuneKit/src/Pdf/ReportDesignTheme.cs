/*
 * Report colours: the palette a design theme carries, the theme itself, and FortuneKit's own theme
 * list with the resolver that turns a saved theme id into a theme.
 */
namespace FortuneKit.Pdf;

/// <summary>鑑定書の配色（#RRGGBB）。</summary>
/// <param name="Red">主色（表の見出し・小見出し・名前）。</param>
/// <param name="BorderRed">枠の濃い線。</param>
/// <param name="Bright">差し色（強調・アクセントの帯）。</param>
/// <param name="LightBorder">罫線。</param>
/// <param name="Bg">淡い下地（囲み・縞の行）。</param>
/// <param name="Ink">本文の文字。</param>
/// <param name="SubInk">補足の文字・柱。</param>
public sealed record PdfPalette(string Red, string BorderRed, string Bright, string LightBorder, string Bg, string Ink, string SubInk)
{
    /// <summary>主色（紺の役）。</summary>
    public string Navy => Red;

    /// <summary>差し色（臙脂の役）。</summary>
    public string Enji => Bright;

    /// <summary>淡い下地（和紙の役）。</summary>
    public string Washi => Bg;

    /// <summary>罫線の色。</summary>
    public string Line => LightBorder;
}

/// <summary>鑑定書のデザインテーマ（配色・影・用紙の地色）。</summary>
/// <param name="Shadow">影の色（空なら影なし）。</param>
/// <param name="PageBackground">用紙の地色（空なら白）。</param>
public sealed record ReportDesignTheme(string Id, string DisplayName, PdfPalette Palette, string Shadow, string PageBackground, bool IsPremium = false);

/// <summary>FortuneKit の標準デザインテーマ。</summary>
public static class ReportDesignThemes
{
    /// <summary>テンプレ既定の本朱。</summary>
    public static ReportDesignTheme Default { get; } = new(
        "honshu",
        "本朱",
        new PdfPalette(
            Red: "#7E2A1F",
            BorderRed: "#C9958A",
            Bright: "#C0442B",
            LightBorder: "#E5D3CC",
            Bg: "#FAF1EC",
            Ink: "#2A1B17",
            SubInk: "#6E5A53"),
        "",
        "#FFFDFB");

    /// <summary>選べるテーマの一覧（画面の選択肢の元）。</summary>
    public static IReadOnlyList<ReportDesignTheme> All { get; } = [Default];

    /// <summary>id のテーマ。null・空・未知の id は既定（本朱）になり、例外は出さない。</summary>
    public static ReportDesignTheme Resolve(string? id)
        => All.FirstOrDefault(t => string.Equals(t.Id, id?.Trim(), StringComparison.OrdinalIgnoreCase)) ?? Default;
}
