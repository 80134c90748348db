/*
 * Counts the pages of a generated PDF by reading its raw bytes and matching page-object markers,
 * falling back to 1.
 */
using System.Text.RegularExpressions;

namespace BaikaPro.Pdf;

/// <summary>QuestPDF生成PDFのページ数はバイト列の正規表現で数える。Pagesノード（Type /Pages）ではなく個々のPageオブジェクト（Type /Page に続く空白を許容、Pages は /Pages のため語境界（\b）で除外される）をカウントする。</summary>
internal static class PdfPageCounter
{
    private static readonly Regex PageObjectPattern = new(@"/Type\s*/Page\b", RegexOptions.Compiled);

    public static int Count(string pdfPath)
    {
        // Latin1 maps every byte to exactly one char, so the regex scans the file's bytes
        // unchanged.
        var text = System.Text.Encoding.Latin1.GetString(File.ReadAllBytes(pdfPath));
        var count = PageObjectPattern.Matches(text).Count;
        // When nothing matches, 1 is returned rather than 0.
        return count > 0 ? count : 1;
    }
}
