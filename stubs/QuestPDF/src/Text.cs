/*
 * Stand-in for QuestPDF (not used here): text. Spans of styled text are cut into glyphs, each drawn
 * with the style's font or, where that font lacks the glyph, a system font that has it. Lines break
 * at "\n" and between any two characters (Japanese has no spaces), at a space inside Latin words,
 * and let closing punctuation hang at the line end. A text longer than the page goes on, line by
 * line, on the next page.
 */
using System.Collections.Concurrent;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal sealed class TextSpan
{
    public string Text = "";
    public bool PageNumber;
    public TextStyle Style = TextStyle.Empty;
}

internal sealed class TextElement : Box
{
    private const string NoLineStart = "、。，．,.)）」』】〕〉》ゝゞーぁぃぅぇぉっゃゅょァィゥェォッャュョ々・：；！？!?:;";
    private static readonly ConcurrentDictionary<(SKTypeface, float), SKFont> Fonts = new();
    private static readonly TextStyle Defaults = new() { Size = 12, Color = "#000000", Weight = 400, LineHeight = 1.2f };

    /// <param name="Bold">Drawn twice, a hair apart, for a weight the font file does not have.</param>
    private readonly record struct Glyph(string Text, SKFont Font, SKColor Color, bool Bold, float W, float LineHeight, bool Break = false)
    {
        public bool IsSpace => Text == " ";
        public bool IsLatin => Text.Length == 1 && Text[0] < 0x2E80 && !IsSpace;
    }

    private sealed record Line(Glyph[] Glyphs, float W, float H, float Baseline);

    public readonly List<TextSpan> Spans = [];
    private int _first;
    private (float W, TextStyle Style, int Page, List<Line> Lines)? _cache;

    private List<Line> Lines(RenderContext ctx, float w)
    {
        var page = Spans.Any(s => s.PageNumber) ? ctx.PageNumber : 0;
        if (_cache is { } c && Math.Abs(c.W - w) < RenderContext.Eps && c.Style == ctx.Style && c.Page == page) return c.Lines;
        var lines = Break(Glyphs(ctx), w);
        _cache = (w, ctx.Style, page, lines);
        return lines;
    }

    private IEnumerable<Glyph> Glyphs(RenderContext ctx)
    {
        foreach (var span in Spans)
        {
            var style = span.Style.Over(ctx.Style).Over(Defaults);
            var size = style.Size!.Value;
            var weight = style.Weight!.Value;
            var color = style.Color!.Value.Value;
            var lineHeight = size * style.LineHeight!.Value;
            var primary = FontManager.Resolve(style.Family, weight);
            var text = span.PageNumber ? ctx.PageNumber.ToString() : span.Text.Replace("\r\n", "\n").Replace('\r', '\n');
            foreach (var rune in text.EnumerateRunes())
            {
                var face = FontManager.ForCharacter(primary, rune.Value);
                var font = Fonts.GetOrAdd((face, size), k => new SKFont(k.Item1, k.Item2) { Subpixel = true, Hinting = SKFontHinting.None });
                var bold = weight >= 600 && face.FontWeight < weight - 100;
                var s = rune.ToString();
                yield return rune.Value == '\n'
                    ? new Glyph("", font, color, bold, 0, lineHeight, Break: true)
                    : new Glyph(s, font, color, bold, font.MeasureText(s), lineHeight);
            }
        }
    }

    private static List<Line> Break(IEnumerable<Glyph> glyphs, float w)
    {
        var lines = new List<Line>();
        var cur = new List<Glyph>();
        var curW = 0f;
        foreach (var g in glyphs)
        {
            if (g.Break)
            {
                lines.Add(Make(cur, g));
                cur.Clear(); curW = 0;
                continue;
            }
            if (cur.Count > 0 && curW + g.W > w + RenderContext.Eps)
            {
                if (g.IsSpace) { lines.Add(Make(cur, g)); cur.Clear(); curW = 0; continue; }
                if (!NoLineStart.Contains(g.Text))
                {
                    // A Latin word moves whole to the next line when a space or a Japanese character precedes it.
                    var cut = cur.Count;
                    if (g.IsLatin)
                    {
                        var k = cur.FindLastIndex(x => !x.IsLatin);
                        if (k >= 0) cut = cur[k].IsSpace ? k : k + 1;
                    }
                    lines.Add(Make(cur.Take(cut).ToList(), g));
                    cur = cur.Skip(cut).SkipWhile(x => x.IsSpace).ToList();
                    curW = cur.Sum(x => x.W);
                }
            }
            cur.Add(g);
            curW += g.W;
        }
        if (cur.Count > 0) lines.Add(Make(cur, cur[^1]));
        return lines;
    }

    private static Line Make(List<Glyph> glyphs, Glyph fallback)
    {
        var all = glyphs.Count > 0 ? glyphs : [fallback];
        var ascent = all.Max(g => -g.Font.Metrics.Ascent);
        var descent = all.Max(g => g.Font.Metrics.Descent);
        var height = all.Max(g => g.LineHeight);
        return new Line(glyphs.ToArray(), glyphs.Sum(g => g.W), height, (height - ascent - descent) / 2 + ascent);
    }

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: false);

    public override void Draw(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: true);

    private Plan Walk(RenderContext ctx, float w, float h, bool draw)
    {
        var lines = Lines(ctx, w);
        if (lines.Count == 0) return new Plan(Fit.Full, 0, 0);
        var width = lines.Max(l => l.W);
        float y = 0;
        var i = _first;
        for (; i < lines.Count; i++)
        {
            if (y + lines[i].H > h + RenderContext.Eps && (i > _first || !ctx.Force)) break;
            if (draw) DrawLine(ctx, lines[i], y);
            y += lines[i].H;
        }
        if (i == _first) return Plan.Wrap;
        var full = i == lines.Count;
        if (draw) _first = full ? 0 : i;
        return new Plan(full ? Fit.Full : Fit.Partial, width, y);
    }

    private static void DrawLine(RenderContext ctx, Line line, float top)
    {
        float x = 0;
        using var paint = new SKPaint { IsAntialias = true };
        // Neighbouring glyphs of one font, colour and weight are drawn as one run.
        for (var i = 0; i < line.Glyphs.Length;)
        {
            var g = line.Glyphs[i];
            var j = i;
            var run = new System.Text.StringBuilder();
            var runW = 0f;
            for (; j < line.Glyphs.Length && line.Glyphs[j].Font == g.Font && line.Glyphs[j].Color == g.Color && line.Glyphs[j].Bold == g.Bold; j++)
            {
                run.Append(line.Glyphs[j].Text);
                runW += line.Glyphs[j].W;
            }
            paint.Color = g.Color;
            ctx.Canvas.DrawText(run.ToString(), x, top + line.Baseline, SKTextAlign.Left, g.Font, paint);
            if (g.Bold) ctx.Canvas.DrawText(run.ToString(), x + g.Font.Size / 32, top + line.Baseline, SKTextAlign.Left, g.Font, paint);
            x += runW;
            i = j;
        }
    }
}
