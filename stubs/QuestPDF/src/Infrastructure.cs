/*
 * Stand-in for QuestPDF (not used here): the public types of QuestPDF.Infrastructure that the report
 * code names. Containers, colours, text styles, image settings and font registration; the layout
 * itself is in Elements.cs and the drawing in Document.cs.
 */
using System.Collections.Concurrent;
using SkiaSharp;

namespace QuestPDF.Infrastructure;

/// <summary>A slot in the layout tree that takes one child; the Fluent extensions fill it.</summary>
public interface IContainer;

/// <summary>The document being composed; pages are added to it with Page().</summary>
public interface IDocumentContainer;

/// <summary>A composed document that can be written as PDF or rendered as images.</summary>
public interface IDocument;

/// <summary>A colour given as "#RRGGBB" or "#AARRGGBB".</summary>
public readonly struct Color
{
    internal SKColor Value { get; }

    private Color(SKColor value) => Value = value;

    public static implicit operator Color(string hex)
    {
        var h = hex.TrimStart('#');
        var argb = Convert.ToUInt32(h, 16);
        return new Color(h.Length <= 6 ? new SKColor(argb | 0xFF000000) : new SKColor(argb));
    }
}

/// <summary>Text style; every value left unset is taken from the enclosing default style.</summary>
public sealed record TextStyle
{
    internal string? Family { get; init; }
    internal float? Size { get; init; }
    internal Color? Color { get; init; }
    internal int? Weight { get; init; }
    internal float? LineHeight { get; init; }

    internal static TextStyle Empty { get; } = new();

    /// <summary>Values set here win; the rest come from <paramref name="parent"/>.</summary>
    internal TextStyle Over(TextStyle parent) => new()
    {
        Family = Family ?? parent.Family,
        Size = Size ?? parent.Size,
        Color = Color ?? parent.Color,
        Weight = Weight ?? parent.Weight,
        LineHeight = LineHeight ?? parent.LineHeight,
    };
}

public enum ImageFormat { Png }

public enum ImageCompressionQuality { High }

/// <summary>How GenerateImages rasterises pages.</summary>
public sealed class ImageGenerationSettings
{
    public ImageFormat ImageFormat { get; set; } = ImageFormat.Png;
    public ImageCompressionQuality ImageCompressionQuality { get; set; } = ImageCompressionQuality.High;
    public int RasterDpi { get; set; } = 288;
}

/// <summary>
/// Font families registered under a custom name. A family that is not registered is looked up among
/// the system fonts, and a character the chosen font lacks is drawn with a system font that has it.
/// </summary>
public static class FontManager
{
    private static readonly ConcurrentDictionary<string, List<SKTypeface>> Registered = new(StringComparer.OrdinalIgnoreCase);
    private static readonly ConcurrentDictionary<(string, int), SKTypeface> Primary = new();
    private static readonly ConcurrentDictionary<(SKTypeface, int), SKTypeface> ByCharacter = new();

    /// <summary>Adds the font in <paramref name="stream"/> to the family <paramref name="fontName"/>;
    /// its weight is read from the font file.</summary>
    public static void RegisterFontWithCustomName(string fontName, Stream stream)
    {
        var face = SKTypeface.FromStream(stream) ?? throw new ArgumentException("フォントを読み込めません。", nameof(stream));
        var list = Registered.GetOrAdd(fontName, _ => []);
        lock (list) list.Add(face);
        Primary.Clear();
    }

    internal static SKTypeface Resolve(string? family, int weight) => Primary.GetOrAdd((family ?? "", weight), key =>
    {
        if (Registered.TryGetValue(key.Item1, out var list) && list.Count > 0)
            lock (list) return list.MinBy(f => Math.Abs(f.FontWeight - key.Item2))!;
        return SKFontManager.Default.MatchFamily(key.Item1, new SKFontStyle((SKFontStyleWeight)key.Item2, SKFontStyleWidth.Normal, SKFontStyleSlant.Upright))
            ?? SKTypeface.Default;
    });

    /// <summary>The typeface that draws <paramref name="codepoint"/>: <paramref name="primary"/> when it has
    /// the glyph, else the system font the font manager picks for it (Japanese preferred).</summary>
    internal static SKTypeface ForCharacter(SKTypeface primary, int codepoint)
    {
        if (codepoint < 0x20) return primary;
        return ByCharacter.GetOrAdd((primary, codepoint), key =>
        {
            using var font = new SKFont(key.Item1);
            return font.ContainsGlyph(key.Item2) ? key.Item1
                : SKFontManager.Default.MatchCharacter(key.Item1.FamilyName, key.Item1.FontStyle, ["ja"], key.Item2) ?? key.Item1;
        });
    }
}
