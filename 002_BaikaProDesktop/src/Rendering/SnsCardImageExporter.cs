/*
 * Exports social cards as PNG files. Export checks the premium edition, ensures the output folder
 * exists and maps the size kind to pixels. It then has SnsCardElementBuilder build the card from
 * the injected composer and master provider, names the file from the request, and renders and
 * encodes it. ExportWeek repeats Export for consecutive days.
 */
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using BaikaPro.Presentation.Navigation;

namespace BaikaPro.Desktop.Rendering;

/// <summary>
/// Renders SNS cards to PNG via a WPF visual tree + RenderTargetBitmap (no third-party imaging).
/// No repositories are touched: all readings come from BaikaReadingComposer / IBaikaMasterProvider.
/// </summary>
public sealed class SnsCardImageExporter : ISnsCardImageExporter
{
    private readonly BaikaReadingComposer _composer;
    private readonly IBaikaMasterProvider _master;

    public SnsCardImageExporter(BaikaReadingComposer composer, IBaikaMasterProvider master)
    {
        _composer = composer;
        _master = master;
    }

    public SnsCardExportResult Export(SnsCardExportRequest request)
    {
        // The edition check runs before anything touches the disk, so a non-premium call creates
        // no folder.
        if (!AppEdition.IsPremium)
        {
            throw new InvalidOperationException(BaikaProTools.PremiumOnlyMessage("SNS投稿素材スタジオ"));
        }

        Directory.CreateDirectory(request.OutputDirectory);
        var (width, height) = SizeOf(request.Size);

        var element = SnsCardElementBuilder.Build(request, _composer, _master, width, height);
        // The name depends only on template, date, size and theme, so exporting the same
        // combination again replaces the earlier file through File.Create.
        var fileName = SnsCardFileNaming.BuildFileName(request.Template, request.Date, request.Size, request.ColorTheme);
        var filePath = Path.Combine(request.OutputDirectory, fileName);
        RenderElementToPng(element, filePath, width, height);

        // The byte length is read back from the written file.
        return new SnsCardExportResult(filePath, width, height, new FileInfo(filePath).Length);
    }

    /// <summary>Renders one card per day for the 7-day window starting at request.Date (stops beyond LunarConverter.MaxDate).</summary>
    public IReadOnlyList<SnsCardExportResult> ExportWeek(SnsCardExportRequest request)
    {
        var results = new List<SnsCardExportResult>();
        // Each day reuses the request with only Date changed. The loop stops at the first date
        // past LunarConverter.MaxDate, so fewer than seven results come back near the end of the
        // range, and any exception from Export ends the whole call.
        for (var i = 0; i < 7; i++)
        {
            var date = request.Date.AddDays(i);
            if (date > LunarConverter.MaxDate)
            {
                break;
            }

            results.Add(Export(request with { Date = date }));
        }

        return results;
    }

    /// <summary>
    /// Any size other than Portrait gives a 1080 × 1080 square.
    /// </summary>
    private static (int Width, int Height) SizeOf(SnsCardSizeKind size) => size == SnsCardSizeKind.Portrait
        ? (1080, 1920)
        : (1080, 1080);

    private static void RenderElementToPng(FrameworkElement element, string outputPath, int width, int height)
    {
        // The element is never placed in a window, so it must be measured and arranged here;
        // otherwise it would render with no size.
        element.Measure(new Size(width, height));
        element.Arrange(new Rect(0, 0, width, height));
        element.UpdateLayout();

        // At 96 DPI one layout unit is one pixel, so a 1080-wide element fills exactly 1080
        // pixels.
        var bitmap = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);
        bitmap.Render(element);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var output = File.Create(outputPath);
        encoder.Save(output);
    }
}
