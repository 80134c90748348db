/*
 * Registers the report font files under one family name. It runs before every export and preview,
 * so a file is registered only once; files that are missing are skipped, and the text then falls
 * back to a system font that has the glyphs.
 */
using QuestPDF.Infrastructure;

namespace FortuneKit.Pdf;

/// <summary>鑑定書のフォント登録。</summary>
public static class PdfFonts
{
    private static readonly HashSet<string> Registered = [];

    /// <summary>fontDirectory にある fileNames を familyName として登録する（何度呼んでもよい）。</summary>
    public static void EnsureRegistered(string familyName, string fontDirectory, string[] fileNames)
    {
        lock (Registered)
        {
            foreach (var file in fileNames)
            {
                var path = Path.GetFullPath(Path.Combine(fontDirectory, file));
                if (!File.Exists(path) || !Registered.Add(familyName + "|" + path)) continue;
                using var stream = File.OpenRead(path);
                FontManager.RegisterFontWithCustomName(familyName, stream);
            }
        }
    }
}
