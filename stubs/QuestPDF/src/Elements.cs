/*
 * Stand-in for QuestPDF (not used here): the box layout engine behind the Fluent API. Each element
 * measures what of its remaining content fits into a space (all, part, or nothing) and draws that
 * part; what a page could not take stays for the next page. Fully drawn elements return to their
 * start, so headers, footers and table headers draw again on every page.
 */
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

internal enum Fit { Wrap, Partial, Full }

internal readonly record struct Plan(Fit Fit, float W, float H)
{
    public static readonly Plan Wrap = new(Fit.Wrap, 0, 0);
    public Plan With(float w, float h) => this with { W = w, H = h };
}

/// <summary>State shared while one physical page is laid out and drawn.</summary>
internal sealed class RenderContext
{
    public const float Eps = 0.01f;
    public const float Unbounded = 1e6f;
    public SKCanvas Canvas = null!;
    public int PageNumber;
    /// <summary>Set when nothing fits on an empty page: blocks that would wait for the next page split instead.</summary>
    public bool Force;
    public TextStyle Style = TextStyle.Empty;
}

internal abstract class Box
{
    public abstract Plan Measure(RenderContext ctx, float w, float h);
    public abstract void Draw(RenderContext ctx, float w, float h);
}

/// <summary>A container with at most one child; the Fluent extensions put the next element into it.</summary>
internal class Slot : Box, IContainer
{
    public Box? Child;

    public override Plan Measure(RenderContext ctx, float w, float h) => Child?.Measure(ctx, w, h) ?? new Plan(Fit.Full, 0, 0);
    public override void Draw(RenderContext ctx, float w, float h) => Child?.Draw(ctx, w, h);

    protected void DrawChildAt(RenderContext ctx, float x, float y, float w, float h)
    {
        if (Child is null) return;
        ctx.Canvas.Save();
        ctx.Canvas.Translate(x, y);
        Child.Draw(ctx, w, h);
        ctx.Canvas.Restore();
    }
}

internal sealed class PaddingElement : Slot
{
    public float Left, Top, Right, Bottom;

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        if (h - Top - Bottom < -RenderContext.Eps && !ctx.Force) return Plan.Wrap;
        var p = base.Measure(ctx, Math.Max(0, w - Left - Right), Math.Max(0, h - Top - Bottom));
        return p.Fit == Fit.Wrap ? p : p.With(p.W + Left + Right, p.H + Top + Bottom);
    }

    public override void Draw(RenderContext ctx, float w, float h)
        => DrawChildAt(ctx, Left, Top, Math.Max(0, w - Left - Right), Math.Max(0, h - Top - Bottom));
}

internal sealed class BackgroundElement(SKColor color) : Slot
{
    public override void Draw(RenderContext ctx, float w, float h)
    {
        using var paint = new SKPaint { Color = color };
        ctx.Canvas.DrawRect(0, 0, w, h, paint);
        base.Draw(ctx, w, h);
    }
}

internal sealed class BorderElement : Slot
{
    public float Left, Top, Right, Bottom;
    public SKColor Color = SKColors.Black;

    public override void Draw(RenderContext ctx, float w, float h)
    {
        base.Draw(ctx, w, h);
        using var paint = new SKPaint { Color = Color, IsAntialias = true };
        void Edge(float x, float y, float ew, float eh) { if (ew > 0 && eh > 0) ctx.Canvas.DrawRect(x, y, ew, eh, paint); }
        Edge(-Left / 2, -Top / 2, w + (Left + Right) / 2, Top);
        Edge(-Left / 2, h - Bottom / 2, w + (Left + Right) / 2, Bottom);
        Edge(-Left / 2, -Top / 2, Left, h + (Top + Bottom) / 2);
        Edge(w - Right / 2, -Top / 2, Right, h + (Top + Bottom) / 2);
    }
}

/// <summary>Places its child, at the child's own size, within the space it is given (0 = start, 0.5 = centre, 1 = end).</summary>
internal sealed class AlignmentElement : Slot
{
    public float? X, Y;

    public override void Draw(RenderContext ctx, float w, float h)
    {
        var p = Measure(ctx, w, h);
        if (p.Fit == Fit.Wrap) return;
        var cw = X is null ? w : p.W;
        var ch = Y is null ? h : p.H;
        DrawChildAt(ctx, (w - cw) * (X ?? 0), (h - ch) * (Y ?? 0), cw, ch);
    }
}

/// <summary>Fixes the width and/or height of its child.</summary>
internal sealed class ConstrainedElement : Slot
{
    public float? Width, Height;

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        if (Height > h + RenderContext.Eps && !ctx.Force) return Plan.Wrap;
        var cw = Width is { } fw ? Math.Min(fw, w) : w;
        var ch = Height is { } fh ? Math.Min(fh, h) : h;
        var p = base.Measure(ctx, cw, ch);
        if (Height is null) return p.Fit == Fit.Wrap ? p : p.With(Width is null ? p.W : cw, p.H);
        return new Plan(Fit.Full, Width is null ? p.W : cw, ch);
    }

    public override void Draw(RenderContext ctx, float w, float h)
    {
        var cw = Width is { } fw ? Math.Min(fw, w) : w;
        var ch = Height is { } fh ? Math.Min(fh, h) : h;
        ctx.Canvas.Save();
        ctx.Canvas.ClipRect(new SKRect(0, 0, cw, ch));
        base.Draw(ctx, cw, ch);
        ctx.Canvas.Restore();
    }
}

/// <summary>Keeps its child on one page: when only part of it fits, all of it moves to the next page.</summary>
internal sealed class ShowEntireElement : Slot
{
    /// <summary>
    /// When ctx.Force is set, this stub lets a partial child through, so content taller than a page
    /// is split across pages. QuestPDF does not split here: it throws a layout exception when
    /// content cannot fit even on an empty page.
    /// </summary>
    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        var p = base.Measure(ctx, w, h);
        return p.Fit == Fit.Partial && !ctx.Force ? Plan.Wrap : p;
    }
}

/// <summary>Sets the default text style for everything below it.</summary>
internal sealed class DefaultStyleElement(Func<TextStyle, TextStyle> style) : Slot
{
    public override Plan Measure(RenderContext ctx, float w, float h) => With(ctx, () => base.Measure(ctx, w, h));
    public override void Draw(RenderContext ctx, float w, float h) => With(ctx, () => { base.Draw(ctx, w, h); return Plan.Wrap; });

    private Plan With(RenderContext ctx, Func<Plan> run)
    {
        var saved = ctx.Style;
        ctx.Style = style(saved).Over(saved);
        try { return run(); }
        finally { ctx.Style = saved; }
    }
}

internal sealed class LineElement(float thickness) : Box
{
    public SKColor Color = SKColors.Black;

    public override Plan Measure(RenderContext ctx, float w, float h)
        => thickness > h + RenderContext.Eps && !ctx.Force ? Plan.Wrap : new Plan(Fit.Full, w, thickness);

    public override void Draw(RenderContext ctx, float w, float h)
    {
        using var paint = new SKPaint { Color = Color };
        ctx.Canvas.DrawRect(0, 0, w, thickness, paint);
    }
}

/// <summary>Items stacked top to bottom; splits between items, or inside the item that reaches the page end.</summary>
internal sealed class ColumnElement : Box
{
    public readonly List<Slot> Items = [];
    private int _next;

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: false);

    public override void Draw(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: true);

    private Plan Walk(RenderContext ctx, float w, float h, bool draw)
    {
        float y = 0, width = 0;
        for (var i = _next; i < Items.Count; i++)
        {
            var p = Items[i].Measure(ctx, w, h - y);
            if (p.Fit == Fit.Wrap)
                return y == 0 && i == _next ? Plan.Wrap : new Plan(Fit.Partial, width, y);
            if (draw)
            {
                ctx.Canvas.Save();
                ctx.Canvas.Translate(0, y);
                Items[i].Draw(ctx, w, p.H);
                ctx.Canvas.Restore();
            }
            y += p.H;
            width = Math.Max(width, p.W);
            if (p.Fit == Fit.Partial) return new Plan(Fit.Partial, width, y);
            if (draw) _next = i + 1;
        }
        if (draw) _next = 0;
        return new Plan(Fit.Full, width, y);
    }
}

internal enum SizeKind { Constant, Relative, Auto }

/// <summary>Items side by side; constant, relative (share of the rest) or natural width. Never split.</summary>
internal sealed class RowElement : Box
{
    public readonly List<(SizeKind Kind, float Size, Slot Slot)> Items = [];

    private float[] Widths(RenderContext ctx, float w)
    {
        var widths = new float[Items.Count];
        var left = w;
        for (var i = 0; i < Items.Count; i++)
        {
            var (kind, size, slot) = Items[i];
            if (kind == SizeKind.Relative) continue;
            widths[i] = kind == SizeKind.Constant ? size : slot.Measure(ctx, Math.Max(0, left), RenderContext.Unbounded).W;
            left -= widths[i];
        }
        var weights = Items.Where(x => x.Kind == SizeKind.Relative).Sum(x => x.Size);
        for (var i = 0; i < Items.Count; i++)
            if (Items[i].Kind == SizeKind.Relative)
                widths[i] = weights > 0 ? Math.Max(0, left) * Items[i].Size / weights : 0;
        return widths;
    }

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        var widths = Widths(ctx, w);
        float height = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            var p = Items[i].Slot.Measure(ctx, widths[i], h);
            if (p.Fit != Fit.Full && !ctx.Force) return Plan.Wrap;
            height = Math.Max(height, p.H);
        }
        return new Plan(Fit.Full, w, Math.Min(height, h));
    }

    public override void Draw(RenderContext ctx, float w, float h)
    {
        var widths = Widths(ctx, w);
        float x = 0;
        for (var i = 0; i < Items.Count; i++)
        {
            ctx.Canvas.Save();
            ctx.Canvas.Translate(x, 0);
            Items[i].Slot.Draw(ctx, widths[i], h);
            ctx.Canvas.Restore();
            x += widths[i];
        }
    }
}

internal sealed class TableCell : Slot, ITableCellContainer
{
    public int Span = 1;
}

/// <summary>
/// A grid of constant and relative columns. Cells fill rows left to right; a row is as tall as its
/// tallest cell and is never split. The header rows are drawn again on every page the table reaches.
/// </summary>
internal sealed class TableElement : Box
{
    public readonly List<(bool Relative, float Size)> Columns = [];
    public readonly List<TableCell> HeaderCells = [];
    public readonly List<TableCell> Cells = [];
    private List<List<(TableCell Cell, int Col)>>? _header, _rows;
    private int _next;

    private float[] ColumnWidths(float w)
    {
        var left = w - Columns.Where(c => !c.Relative).Sum(c => c.Size);
        var weights = Columns.Where(c => c.Relative).Sum(c => c.Size);
        return Columns.Select(c => c.Relative ? (weights > 0 ? Math.Max(0, left) * c.Size / weights : 0) : c.Size).ToArray();
    }

    private List<List<(TableCell, int)>> Place(List<TableCell> cells)
    {
        var rows = new List<List<(TableCell, int)>>();
        var col = Columns.Count;
        foreach (var cell in cells)
        {
            var span = Math.Clamp(cell.Span, 1, Math.Max(1, Columns.Count));
            if (col + span > Columns.Count) { rows.Add([]); col = 0; }
            rows[^1].Add((cell, col));
            col += span;
        }
        return rows;
    }

    private float CellWidth(float[] widths, TableCell cell, int col)
        => widths.Skip(col).Take(Math.Max(1, cell.Span)).Sum();

    private float RowHeight(RenderContext ctx, float[] widths, List<(TableCell Cell, int Col)> row)
        => row.Count == 0 ? 0 : row.Max(c => c.Cell.Measure(ctx, CellWidth(widths, c.Cell, c.Col), RenderContext.Unbounded).H);

    public override Plan Measure(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: false);

    public override void Draw(RenderContext ctx, float w, float h) => Walk(ctx, w, h, draw: true);

    private Plan Walk(RenderContext ctx, float w, float h, bool draw)
    {
        _header ??= Place(HeaderCells);
        _rows ??= Place(Cells);
        var widths = ColumnWidths(w);
        float y = 0;
        foreach (var row in _header)
        {
            var rh = RowHeight(ctx, widths, row);
            if (draw) DrawRow(ctx, widths, row, y, rh);
            y += rh;
        }
        if (y > h + RenderContext.Eps && !ctx.Force) return Plan.Wrap;
        for (var i = _next; i < _rows.Count; i++)
        {
            var rh = RowHeight(ctx, widths, _rows[i]);
            if (y + rh > h + RenderContext.Eps)
            {
                if (i > _next) return new Plan(Fit.Partial, w, y);
                if (!ctx.Force) return Plan.Wrap;
                rh = Math.Max(0, h - y);
            }
            if (draw) { DrawRow(ctx, widths, _rows[i], y, rh); _next = i + 1; }
            y += rh;
        }
        if (draw) _next = 0;
        return new Plan(Fit.Full, w, y);
    }

    private void DrawRow(RenderContext ctx, float[] widths, List<(TableCell Cell, int Col)> row, float y, float rh)
    {
        foreach (var (cell, col) in row)
        {
            ctx.Canvas.Save();
            ctx.Canvas.Translate(widths.Take(col).Sum(), y);
            cell.Draw(ctx, CellWidth(widths, cell, col), rh);
            ctx.Canvas.Restore();
        }
    }
}

/// <summary>An SVG picture scaled to the width it is given, keeping its aspect ratio.</summary>
internal sealed class SvgElement(string svg) : Box
{
    private Svg.Skia.SKSvg? _svg;
    private SKPicture? _picture;
    private bool _loaded;

    private SKPicture? Picture()
    {
        if (_loaded) return _picture;
        _loaded = true;
        _svg = new Svg.Skia.SKSvg();
        _picture = _svg.FromSvg(svg);
        return _picture is { CullRect.Width: > 0, CullRect.Height: > 0 } ? _picture : _picture = null;
    }

    public override Plan Measure(RenderContext ctx, float w, float h)
    {
        if (Picture() is not { } pic) return new Plan(Fit.Full, 0, 0);
        var height = w * pic.CullRect.Height / pic.CullRect.Width;
        return height > h + RenderContext.Eps && !ctx.Force ? Plan.Wrap : new Plan(Fit.Full, w, Math.Min(height, h));
    }

    public override void Draw(RenderContext ctx, float w, float h)
    {
        if (Picture() is not { } pic) return;
        var scale = w / pic.CullRect.Width;
        ctx.Canvas.Save();
        ctx.Canvas.ClipRect(new SKRect(0, 0, w, h));
        ctx.Canvas.Scale(scale);
        ctx.Canvas.Translate(-pic.CullRect.Left, -pic.CullRect.Top);
        ctx.Canvas.DrawPicture(pic);
        ctx.Canvas.Restore();
    }
}
