/*
 * The reading report as the program writes it: sample readings composed and turned into requests
 * by BaikaPdfRequestFactory, written as PDF and rendered as preview pages; the lifetime report
 * refused in this edition; and the FortuneKit.Pdf text helpers the report rests on.
 */
using BaikaPro.Pdf;
using FortuneKit.Pdf;
using SkiaSharp;

namespace BaikaPro.Tests.Pdf;

public class PdfReportTests
{
    /// <summary>
    /// Only the path is built; the exporter creates the folder when it writes.
    /// </summary>
    private static string TempDir() => Path.Combine(Path.GetTempPath(), "baika-pdf-" + Guid.NewGuid().ToString("N"));

    /// <summary>The minimum is the number of pages each layout always adds (cover, chapters, closing).</summary>
    [Theory]
    [InlineData("standard", 12)]
    [InlineData("summary", 3)]
    [InlineData("cast-detail", 9)]
    [InlineData("compatibility", 5)]
    public async Task Export_writes_a_pdf_and_the_preview_renders_the_same_pages(string kind, int minPages)
    {
        var request = BaikaPdfSamples.BuildSampleRequest(kind, TempDir());
        var exporter = new BaikaPdfReportExporter();

        var result = await exporter.ExportAsync(request);
        var bytes = File.ReadAllBytes(result.OutputPath);
        // Every PDF file starts with the ASCII bytes "%PDF".
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
        // BytesWritten matches the size of the file on disk.
        Assert.Equal(bytes.Length, result.BytesWritten);
        Assert.EndsWith("を作成しました。", result.Message);
        var pageCount = PdfPageCounter.Count(result.OutputPath);
        Assert.True(pageCount >= minPages, $"{kind}: {pageCount} pages");

        var pages = await exporter.RenderPagesAsync(request);
        // The preview renders one PNG per page of the written file.
        Assert.Equal(pageCount, pages.Count);
        foreach (var png in pages)
        {
            using var bitmap = SKBitmap.Decode(png);
            // A4 is 210 × 297 mm. 210 / 25.4 × 150 ≈ 1240.2 and 297 / 25.4 × 150 ≈ 1753.9, so one
            // pixel of rounding is allowed either way.
            Assert.InRange(bitmap.Width, 1240, 1241);   // A4 at 150 DPI
            Assert.InRange(bitmap.Height, 1753, 1754);
        }
        Directory.Delete(request.OutputDirectory, true);
    }

    [Fact]
    public async Task Lifetime_report_is_refused_with_its_message_and_writes_nothing()
    {
        // Setting the Theme to "一生鑑定" is enough to make the exporter refuse the report.
        var request = BaikaPdfSamples.BuildSampleRequest("cast-detail", TempDir()) with { Theme = "一生鑑定" };
        var exporter = new BaikaPdfReportExporter();

        var result = await exporter.ExportAsync(request);

        // A refusal returns an empty output path, creates no output folder and renders no pages.
        Assert.Equal("", result.OutputPath);
        Assert.StartsWith("一生鑑定書はプロプレミアム版限定", result.Message);
        Assert.False(Directory.Exists(request.OutputDirectory));
        Assert.Empty(await exporter.RenderPagesAsync(request));
    }

    [Fact]
    public void Reading_text_with_crlf_splits_into_headed_sections()
    {
        // The text uses CRLF line ends, blank lines between sections and a trailing line break.
        const string text = "【総合所見】\r\n一段落目。\r\n二段落目。\r\n\r\n【テーマ別：仕事】\r\n仕事の読み。\r\n\r\n【ご利用にあたって】\r\n参考としてご利用ください。\r\n";

        var map = PdfReportComponents.SplitReadingText(text);
        var ordered = PdfReportComponents.SplitReadingTextOrdered(text).ToList();

        Assert.Equal("参考としてご利用ください。", map["ご利用にあたって"]);
        Assert.Equal(["総合所見", "テーマ別：仕事", "ご利用にあたって"], ordered.Select(s => s.Heading));
        // Body lines are joined with "\n", so CRLF does not survive into the body, and blank lines
        // at the end of a section are dropped.
        Assert.Equal("一段落目。\n二段落目。", ordered[0].Body);
        Assert.Equal("仕事の読み。", ordered[1].Body);
    }

    [Fact]
    public void Safe_file_name_keeps_japanese_and_drops_what_a_file_name_cannot_hold()
    {
        // The name contains every character the result must not hold, with Japanese text before
        // them and ".pdf" at the end.
        var name = PdfReportComponents.MakeSafeFileName("山田花子_梅花心易鑑定_標準<1/2>:*?\"|\\.pdf");

        Assert.StartsWith("山田花子_梅花心易鑑定_標準", name);
        Assert.EndsWith(".pdf", name);
        // After cleaning, none of these reserved characters remains, while the Japanese prefix and
        // the ".pdf" ending are kept.
        Assert.Equal(-1, name.IndexOfAny(['<', '>', '/', ':', '*', '?', '"', '|', '\\']));
    }
}
