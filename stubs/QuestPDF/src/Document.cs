/*
 * Stand-in for QuestPDF (not used here): documents and pages. A Page() call describes an A4 page
 * type; its content flows over as many physical pages as it needs, each with the same header,
 * footer and foreground. GeneratePdf writes the pages through SkiaSharp's PDF backend and
 * GenerateImages rasterises them as PNG at the requested DPI.
 */
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent;

public sealed class PageDescriptor
{
    internal const float A4Width = 595.28f, A4Height = 841.89f;
    internal readonly Slot HeaderSlot = new(), ContentSlot = new(), FooterSlot = new(), ForegroundSlot = new();
    internal float MarginSize;
    internal SKColor? Color;
    internal TextStyle Style = TextStyle.Empty;

    public IContainer Header() => HeaderSlot;
    public IContainer Content() => ContentSlot;
    public IContainer Footer() => FooterSlot;

    /// <summary>Drawn over the content area of every page (e.g. a watermark).</summary>
    public IContainer Foreground() => ForegroundSlot;

    public void Margin(float value) => MarginSize = value;
    public void PageColor(Color color) => Color = color.Value;
    public void DefaultTextStyle(Func<TextStyle, TextStyle> style) => Style = style(Style);
}

internal sealed class DocumentContainer : IDocumentContainer
{
    public readonly List<PageDescriptor> Pages = [];
}

public static class PageExtensions
{
    public static IDocumentContainer Page(this IDocumentContainer document, Action<PageDescriptor> handler)
    {
        var page = new PageDescriptor();
        handler(page);
        ((DocumentContainer)document).Pages.Add(page);
        return document;
    }
}

public sealed class Document : IDocument
{
    private readonly Action<IDocumentContainer> _compose;

    private Document(Action<IDocumentContainer> compose) => _compose = compose;

    public static Document Create(Action<IDocumentContainer> handler) => new(handler);

    /// <summary>Lays the document out from a fresh composition and draws each physical page on the canvas <paramref name="begin"/> gives.</summary>
    internal void Render(Func<float, float, SKCanvas> begin, Action end)
    {
        var document = new DocumentContainer();
        _compose(document);
        var ctx = new RenderContext();
        foreach (var page in document.Pages)
        {
            var m = page.MarginSize;
            float w = PageDescriptor.A4Width - 2 * m, h = PageDescriptor.A4Height - 2 * m;
            Plan plan;
            do
            {
                ctx.PageNumber++;
                ctx.Style = page.Style;
                float Height(Slot slot) => slot.Measure(ctx, w, h) is { Fit: not Fit.Wrap } p ? p.H : 0;
                var header = Height(page.HeaderSlot);
                var footer = Height(page.FooterSlot);
                var contentHeight = Math.Max(0, h - header - footer);
                plan = page.ContentSlot.Measure(ctx, w, contentHeight);
                // Nothing fits on an empty page: let keep-together blocks and rows split rather than loop forever.
                if (plan.Fit == Fit.Wrap)
                {
                    ctx.Force = true;
                    plan = page.ContentSlot.Measure(ctx, w, contentHeight);
                }

                ctx.Canvas = begin(PageDescriptor.A4Width, PageDescriptor.A4Height);
                if (page.Color is { } color) ctx.Canvas.Clear(color);
                void DrawAt(Slot slot, float y, float sh)
                {
                    ctx.Canvas.Save();
                    ctx.Canvas.Translate(m, m + y);
                    slot.Draw(ctx, w, sh);
                    ctx.Canvas.Restore();
                }
                DrawAt(page.HeaderSlot, 0, header);
                if (plan.Fit != Fit.Wrap) DrawAt(page.ContentSlot, header, contentHeight);
                DrawAt(page.FooterSlot, h - footer, footer);
                DrawAt(page.ForegroundSlot, 0, h);
                end();
                ctx.Force = false;
            } while (plan.Fit == Fit.Partial);
        }
    }
}

public static class GenerateExtensions
{
    public static void GeneratePdf(this IDocument document, string filePath)
    {
        using var stream = File.Create(filePath);
        using var pdf = SKDocument.CreatePdf(stream);
        ((Document)document).Render((w, h) => pdf.BeginPage(w, h), pdf.EndPage);
        pdf.Close();
    }

    /// <summary>One image per physical page, at <see cref="ImageGenerationSettings.RasterDpi"/>.</summary>
    public static IEnumerable<byte[]> GenerateImages(this IDocument document, ImageGenerationSettings? settings)
    {
        settings ??= new ImageGenerationSettings();
        var scale = settings.RasterDpi / 72f;
        var images = new List<byte[]>();
        SKSurface? surface = null;
        ((Document)document).Render((w, h) =>
        {
            surface = SKSurface.Create(new SKImageInfo((int)Math.Ceiling(w * scale), (int)Math.Ceiling(h * scale)));
            surface.Canvas.Clear(SKColors.White);
            surface.Canvas.Scale(scale);
            return surface.Canvas;
        }, () =>
        {
            using var image = surface!.Snapshot();
            using var data = image.Encode(SKEncodedImageFormat.Png, 100);
            images.Add(data.ToArray());
            surface.Dispose();
        });
        return images;
    }
}
