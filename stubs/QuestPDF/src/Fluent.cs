/*
 * Stand-in for QuestPDF (not used here): the fluent API of QuestPDF.Fluent that the report code
 * calls. Each extension puts a new element into the container it is called on and returns the slot
 * for the next one; descriptors collect the items of columns, rows, tables and texts.
 */
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

/// <summary>The slot returned for a table cell; ColumnSpan applies to it.</summary>
public interface ITableCellContainer : IContainer;

public sealed class ColumnDescriptor
{
    internal readonly ColumnElement Element = new();

    public IContainer Item()
    {
        var slot = new Slot();
        Element.Items.Add(slot);
        return slot;
    }
}

public sealed class RowDescriptor
{
    internal readonly RowElement Element = new();

    private IContainer Add(SizeKind kind, float size)
    {
        var slot = new Slot();
        Element.Items.Add((kind, size, slot));
        return slot;
    }

    public IContainer RelativeItem(float size = 1) => Add(SizeKind.Relative, size);
    public IContainer ConstantItem(float size) => Add(SizeKind.Constant, size);
    public IContainer AutoItem() => Add(SizeKind.Auto, 0);
}

public sealed class TableColumnsDefinitionDescriptor
{
    internal readonly List<(bool Relative, float Size)> Columns = [];

    public void ConstantColumn(float width) => Columns.Add((false, width));
    public void RelativeColumn(float width = 1) => Columns.Add((true, width));
}

public sealed class TableCellDescriptor
{
    internal readonly List<TableCell> Cells = [];

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Cells.Add(cell);
        return cell;
    }
}

public sealed class TableDescriptor
{
    internal readonly TableElement Element = new();

    public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler)
    {
        var d = new TableColumnsDefinitionDescriptor();
        handler(d);
        Element.Columns.AddRange(d.Columns);
    }

    public void Header(Action<TableCellDescriptor> handler)
    {
        var d = new TableCellDescriptor();
        handler(d);
        Element.HeaderCells.AddRange(d.Cells);
    }

    public ITableCellContainer Cell()
    {
        var cell = new TableCell();
        Element.Cells.Add(cell);
        return cell;
    }
}

/// <summary>Styles one span of text; the style applies even when set after the text was placed.</summary>
public sealed class TextSpanDescriptor
{
    private readonly TextSpan _span;

    internal TextSpanDescriptor(TextSpan span) => _span = span;

    private TextSpanDescriptor Set(Func<TextStyle, TextStyle> change)
    {
        _span.Style = change(_span.Style);
        return this;
    }

    public TextSpanDescriptor FontSize(float value) => Set(s => s with { Size = value });
    public TextSpanDescriptor FontColor(Color value) => Set(s => s with { Color = value });
    public TextSpanDescriptor SemiBold() => Set(s => s with { Weight = 600 });
    public TextSpanDescriptor Bold() => Set(s => s with { Weight = 700 });
    public TextSpanDescriptor LineHeight(float? factor) => Set(s => s with { LineHeight = factor });
}

/// <summary>Builds a text of several spans, among them the current page number.</summary>
public sealed class TextDescriptor
{
    internal readonly TextElement Element = new();

    private TextSpanDescriptor Add(TextSpan span)
    {
        Element.Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public TextSpanDescriptor Span(string? text) => Add(new TextSpan { Text = text ?? "" });
    public TextSpanDescriptor CurrentPageNumber() => Add(new TextSpan { PageNumber = true });
}

public sealed class LineDescriptor
{
    private readonly LineElement _line;

    internal LineDescriptor(LineElement line) => _line = line;

    public LineDescriptor LineColor(Color color)
    {
        _line.Color = color.Value;
        return this;
    }
}

/// <summary>
/// This stub's descriptor has no methods, so an SVG always takes the full width it is given.
/// QuestPDF's SvgImageDescriptor offers FitWidth, FitHeight and FitArea to choose how the image is
/// sized.
/// </summary>
public sealed class SvgImageDescriptor;

public static class TextStyleExtensions
{
    public static TextStyle FontFamily(this TextStyle style, string family) => style with { Family = family };
    public static TextStyle FontSize(this TextStyle style, float size) => style with { Size = size };
    public static TextStyle FontColor(this TextStyle style, Color color) => style with { Color = color };
    public static TextStyle LineHeight(this TextStyle style, float? factor) => style with { LineHeight = factor };
}

public static class ContainerExtensions
{
    private static T Put<T>(IContainer container, T element) where T : Box
    {
        var slot = (Slot)container;
        if (slot.Child is not null) throw new InvalidOperationException("コンテナには要素を1つだけ置けます。");
        slot.Child = element;
        return element;
    }

    public static void Column(this IContainer container, Action<ColumnDescriptor> handler)
    {
        var d = new ColumnDescriptor();
        handler(d);
        Put(container, d.Element);
    }

    public static void Row(this IContainer container, Action<RowDescriptor> handler)
    {
        var d = new RowDescriptor();
        handler(d);
        Put(container, d.Element);
    }

    public static void Table(this IContainer container, Action<TableDescriptor> handler)
    {
        var d = new TableDescriptor();
        handler(d);
        Put(container, d.Element);
    }

    public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, uint columns)
    {
        ((TableCell)cell).Span = (int)columns;
        return cell;
    }

    public static void Element(this IContainer container, Action<IContainer> handler) => handler(container);

    public static TextSpanDescriptor Text(this IContainer container, string? text)
    {
        var span = new TextSpan { Text = text ?? "" };
        Put(container, new TextElement()).Spans.Add(span);
        return new TextSpanDescriptor(span);
    }

    public static void Text(this IContainer container, Action<TextDescriptor> handler)
    {
        var d = new TextDescriptor();
        handler(d);
        Put(container, d.Element);
    }

    public static SvgImageDescriptor Svg(this IContainer container, string svg)
    {
        Put(container, new SvgElement(svg));
        return new SvgImageDescriptor();
    }

    public static LineDescriptor LineHorizontal(this IContainer container, float thickness)
        => new(Put(container, new LineElement(thickness)));

    private static IContainer Pad(IContainer container, float left, float top, float right, float bottom)
        => Put(container, new PaddingElement { Left = left, Top = top, Right = right, Bottom = bottom });

    public static IContainer Padding(this IContainer container, float value) => Pad(container, value, value, value, value);
    public static IContainer PaddingTop(this IContainer container, float value) => Pad(container, 0, value, 0, 0);
    public static IContainer PaddingBottom(this IContainer container, float value) => Pad(container, 0, 0, 0, value);
    public static IContainer PaddingLeft(this IContainer container, float value) => Pad(container, value, 0, 0, 0);

    public static IContainer Background(this IContainer container, Color color) => Put(container, new BackgroundElement(color.Value));

    private static BorderElement BorderOf(IContainer container) => container as BorderElement ?? Put(container, new BorderElement());

    public static IContainer Border(this IContainer container, float width)
    {
        var b = BorderOf(container);
        b.Left = b.Top = b.Right = b.Bottom = width;
        return b;
    }

    public static IContainer BorderBottom(this IContainer container, float width)
    {
        var b = BorderOf(container);
        b.Bottom = width;
        return b;
    }

    public static IContainer BorderColor(this IContainer container, Color color)
    {
        var b = BorderOf(container);
        b.Color = color.Value;
        return b;
    }

    private static IContainer Align(IContainer container, float? x, float? y) => Put(container, new AlignmentElement { X = x, Y = y });

    public static IContainer AlignLeft(this IContainer container) => Align(container, 0, null);
    public static IContainer AlignCenter(this IContainer container) => Align(container, 0.5f, null);
    public static IContainer AlignRight(this IContainer container) => Align(container, 1, null);
    public static IContainer AlignMiddle(this IContainer container) => Align(container, null, 0.5f);

    public static IContainer Width(this IContainer container, float value) => Put(container, new ConstrainedElement { Width = value });
    public static IContainer Height(this IContainer container, float value) => Put(container, new ConstrainedElement { Height = value });

    public static IContainer ShowEntire(this IContainer container) => Put(container, new ShowEntireElement());

    public static IContainer DefaultTextStyle(this IContainer container, Func<TextStyle, TextStyle> style)
        => Put(container, new DefaultStyleElement(style));
}
