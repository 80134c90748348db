/*
 * Builds one fixed-size social card as a WPF element tree. It picks theme brushes, asks
 * BaikaSnsContentBuilder for the chosen template's card data (the trigram card also needs the
 * master provider) and lays that data out as a centred stack of text blocks. The stack goes in the
 * top row of a two-row grid, with the practitioner footer below it. Font sizes and vertical gaps
 * are fractions of the canvas width and height, so the same code serves square and story sizes.
 * The result is never measured here; the caller must lay it out before rendering.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using FortuneKit.Application.Operations;

namespace BaikaPro.Desktop.Rendering;

/// <summary>Builds the SNS card visual tree from a request (Composer + IBaikaMasterProvider only; no repositories).</summary>
public static class SnsCardElementBuilder
{
    /// <summary>
    /// Any template value not matched below yields an empty StackPanel, so the card shows only the
    /// background and footer.
    /// </summary>
    public static FrameworkElement Build(
        SnsCardExportRequest request,
        BaikaReadingComposer composer,
        IBaikaMasterProvider master,
        double width,
        double height)
    {
        var (background, foreground, muted) = ThemeColors(request.ColorTheme);
        // The padding is 7% of the width: on a 1080-wide canvas that is 75.6, used for the content
        // panel's side margins and the footer's margins.
        var pad = width * 0.07;

        var root = new Grid { Width = width, Height = height, Background = background };
        // Row 0 is a star row and row 1 is auto-sized, so the footer takes its natural height at
        // the bottom and the content gets whatever height is left.
        root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        FrameworkElement content = request.Template switch
        {
            SnsCardTemplateKind.TodayCast => BuildTodayCast(BaikaSnsContentBuilder.BuildTodayCast(composer, request.Ruleset, request.Date), foreground, muted, width, height, pad),
            SnsCardTemplateKind.TiYong => BuildTiYong(BaikaSnsContentBuilder.BuildTiYong(composer, request.Ruleset, request.Date), foreground, muted, width, height, pad),
            SnsCardTemplateKind.TrigramImage => BuildTrigram(BaikaSnsContentBuilder.BuildTrigramImage(composer, master, request.Ruleset, request.Date), foreground, muted, width, height, pad),
            _ => new StackPanel()
        };

        // DownOnly plus Uniform means content taller or wider than row 0 is shrunk proportionally
        // to fit, while smaller content keeps its natural size instead of being enlarged.
        var contentBox = new Viewbox
        {
            Child = content,
            Stretch = Stretch.Uniform,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch
        };
        Grid.SetRow(contentBox, 0);
        root.Children.Add(contentBox);

        var footer = BuildFooter(request.Practitioner, foreground, muted, pad);
        Grid.SetRow(footer, 1);
        root.Children.Add(footer);

        return root;
    }

    /// <summary>
    /// Only the two named themes have their own colours; every other value falls through to a white
    /// background with a dark slate foreground.
    /// </summary>
    private static (Brush Background, Brush Foreground, Brush Muted) ThemeColors(SnsCardColorThemeKind theme) => theme switch
    {
        SnsCardColorThemeKind.Sumi => (Brush(28, 27, 31), Brushes.White, Brush(201, 196, 200)),
        SnsCardColorThemeKind.Kinari => (Brush(243, 235, 221), Brush(42, 30, 12), Brush(124, 107, 79)),
        _ => (Brushes.White, Brush(31, 36, 48), Brush(107, 114, 128))
    };

    private static SolidColorBrush Brush(byte r, byte g, byte b) => new(Color.FromRgb(r, g, b));

    /// <summary>
    /// At 1080 wide with 75.6 padding the panel is 928.8 wide; wrapped lines break against this
    /// width before any Viewbox scaling.
    /// </summary>
    private static StackPanel Panel(double width, double pad) => new()
    {
        // Fixed (not Stretch) width keeps the Viewbox wrap predictable on the 1080px canvas.
        Width = width - pad * 2,
        HorizontalAlignment = HorizontalAlignment.Center,
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Horizontal sizes scale with width and vertical gaps with height, so the hexagram name is
    /// 0.140 × 1080 = 151.2 on both sizes, but its top gap is 10.8 on a square card and 19.2 on a
    /// story card.
    /// </summary>
    private static FrameworkElement BuildTodayCast(SnsTodayCastCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var stack = Panel(width, pad);
        stack.Children.Add(Text($"{card.Date:yyyy年M月d日}（{card.Weekday}）正午の梅花易数", width * 0.042, muted));
        stack.Children.Add(Text(card.LunarLabel, width * 0.030, muted, margin: new Thickness(0, 6, 0, height * 0.03)));
        stack.Children.Add(Text("今日の本卦", width * 0.040, muted));
        stack.Children.Add(Text(card.HexagramName, width * 0.140, fg, bold: true, margin: new Thickness(0, height * 0.010, 0, 0)));
        stack.Children.Add(Text(card.HexagramReading, width * 0.036, muted, margin: new Thickness(0, 4, 0, height * 0.025)));
        stack.Children.Add(Text(card.UpperLower, width * 0.040, fg, wrap: true));
        stack.Children.Add(Text(card.MovingLine, width * 0.036, fg, margin: new Thickness(0, 6, 0, 0)));
        stack.Children.Add(Text("キーワード　" + card.Keyword, width * 0.036, fg, bold: true, wrap: true, margin: new Thickness(0, height * 0.025, 0, 0)));
        stack.Children.Add(Text(card.Mutual + "　／　" + card.Changed, width * 0.030, muted, wrap: true, margin: new Thickness(0, height * 0.020, 0, 0)));
        return stack;
    }

    /// <summary>
    /// The body and use labels share the largest size (0.085 of the width) and may wrap. The
    /// relation line is bold and does not wrap, so a long relation widens the panel and makes the
    /// Viewbox shrink the whole card.
    /// </summary>
    private static FrameworkElement BuildTiYong(SnsTiYongCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var stack = Panel(width, pad);
        stack.Children.Add(Text($"{card.Date:yyyy年M月d日}（{card.Weekday}）の体用", width * 0.042, muted));
        stack.Children.Add(Text("本卦　" + card.HexagramName, width * 0.060, fg, wrap: true, bold: true, margin: new Thickness(0, height * 0.020, 0, height * 0.025)));
        stack.Children.Add(Text("体　" + card.TiLabel, width * 0.085, fg, bold: true, wrap: true));
        stack.Children.Add(Text("用　" + card.YongLabel, width * 0.085, fg, bold: true, wrap: true, margin: new Thickness(0, 6, 0, 0)));
        stack.Children.Add(Text(card.TiPosition, width * 0.030, muted, wrap: true, margin: new Thickness(0, 6, 0, height * 0.025)));
        stack.Children.Add(Text(card.Relation, width * 0.070, fg, bold: true));
        stack.Children.Add(Text(card.RelationMeaning, width * 0.032, fg, wrap: true, margin: new Thickness(0, 6, 0, 0)));
        stack.Children.Add(Text(card.WangShuai, width * 0.030, muted, wrap: true, margin: new Thickness(0, height * 0.020, 0, 0)));
        return stack;
    }

    private static FrameworkElement BuildTrigram(SnsTrigramImageCard card, Brush fg, Brush muted, double width, double height, double pad)
    {
        var stack = Panel(width, pad);
        stack.Children.Add(Text($"{card.Date:yyyy年M月d日}（{card.Weekday}）の八卦象意", width * 0.042, muted));
        stack.Children.Add(Text("今日の体の八卦", width * 0.036, muted, margin: new Thickness(0, height * 0.020, 0, 0)));
        stack.Children.Add(Text(card.TrigramName, width * 0.200, fg, bold: true));
        stack.Children.Add(Text($"{card.Reading}　五行は{card.Element}　象は{card.Nature}", width * 0.034, muted, wrap: true, margin: new Thickness(0, 4, 0, height * 0.020)));
        stack.Children.Add(Text("方位　" + card.Direction + "　／　十二支　" + card.Branches, width * 0.032, fg, wrap: true, margin: new Thickness(0, 0, 0, 0)));
        // Adds one wrapped line per image in list order; an empty list adds nothing below the
        // direction line.
        foreach (var image in card.Images)
        {
            stack.Children.Add(Text(image, width * 0.030, fg, wrap: true, margin: new Thickness(0, height * 0.012, 0, 0)));
        }

        return stack;
    }

    /// <summary>
    /// The footer margin is pad on the left, right and bottom but zero on top. A one-pixel top
    /// border at 40% opacity acts as the separator line.
    /// </summary>
    private static FrameworkElement BuildFooter(PractitionerProfile profile, Brush fg, Brush muted, double pad)
    {
        var stack = new StackPanel { Margin = new Thickness(pad, 0, pad, pad) };
        stack.Children.Add(new Border
        {
            BorderBrush = muted,
            BorderThickness = new Thickness(0, 1, 0, 0),
            Opacity = 0.4,
            Margin = new Thickness(0, 0, 0, 10)
        });
        // A blank practitioner name gives the brand alone; otherwise the brand and name are joined
        // with a full-width space.
        var line = string.IsNullOrWhiteSpace(profile.PractitionerName)
            ? profile.Brand
            : profile.Brand + "　" + profile.PractitionerName;
        // The footer font is a fixed 22 and is not inside the Viewbox, so it never scales with
        // canvas size.
        stack.Children.Add(Text(line, 22, fg, bold: true));
        return stack;
    }

    /// <summary>
    /// The size is floored at 10, so a 300-wide canvas with a 0.030 factor gets 10 rather than 9.
    /// Every block is centred and stretched across the panel so wrapping uses the full width.
    /// </summary>
    private static TextBlock Text(string text, double fontSize, Brush foreground, bool bold = false, bool wrap = false, Thickness? margin = null) => new()
    {
        Text = text,
        FontSize = Math.Max(10, fontSize),
        Foreground = foreground,
        FontWeight = bold ? FontWeights.Bold : FontWeights.Normal,
        TextWrapping = wrap ? TextWrapping.Wrap : TextWrapping.NoWrap,
        TextAlignment = TextAlignment.Center,
        HorizontalAlignment = HorizontalAlignment.Stretch,
        Margin = margin ?? new Thickness(0)
    };
}
