/*
 * Loads a CSV file embedded in an assembly and returns its rows as dictionaries keyed by the
 * header row. ReadText finds the resource by name suffix and decodes it. Parse splits the text
 * into rows of fields, and ReadRows pairs each later row with the header names.
 */
using System.Reflection;
using System.Text;

namespace BaikaPro.Core.Services;

/// <summary>埋め込みリソースのCSVを素直なパーサで読む。</summary>
internal static class EmbeddedCsv
{
    public static IReadOnlyList<IReadOnlyDictionary<string, string>> ReadRows(Assembly assembly, string fileName)
    {
        var lines = Parse(ReadText(assembly, fileName));
        if (lines.Count == 0) return Array.Empty<IReadOnlyDictionary<string, string>>();
        var header = lines[0];
        var rows = new List<IReadOnlyDictionary<string, string>>(lines.Count - 1);
        for (var i = 1; i < lines.Count; i++)
        {
            var line = lines[i];
            // A blank line parses as a single empty field and is dropped here rather than becoming
            // a row of empty values.
            if (line.Count == 1 && line[0].Length == 0) continue;
            var dict = new Dictionary<string, string>(header.Count, StringComparer.Ordinal);
            // Missing trailing fields become empty strings, and fields beyond the header are
            // ignored. If a header name repeats, the later column wins.
            for (var c = 0; c < header.Count; c++) dict[header[c]] = c < line.Count ? line[c] : "";
            rows.Add(dict);
        }
        return rows;
    }

    private static string ReadText(Assembly assembly, string fileName)
    {
        // The name must end in "." plus the file name, ignoring case. SingleOrDefault throws if
        // more than one resource matches, and no match throws with the list of available names.
        var name = assembly.GetManifestResourceNames().SingleOrDefault(n =>
            n.EndsWith("." + fileName, StringComparison.OrdinalIgnoreCase))
            ?? throw new InvalidOperationException("埋め込みリソースが見つかりません: " + fileName + "。利用可能: " + string.Join(", ", assembly.GetManifestResourceNames()));
        using var stream = assembly.GetManifestResourceStream(name) ?? throw new InvalidOperationException("埋め込みリソースを開けません: " + name);
        using var reader = new StreamReader(stream, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        var text = reader.ReadToEnd();
        // A leading U+FEFF left after decoding is removed so it does not end up in the first
        // header name.
        return text.Length > 0 && text[0] == '\uFEFF' ? text[1..] : text;
    }

    /// <summary>RFC4180: 二重引用符エスケープ・改行を含む引用フィールド対応。</summary>
    private static List<List<string>> Parse(string text)
    {
        var rows = new List<List<string>>();
        var current = new List<string>();
        var field = new StringBuilder();
        var inQuotes = false;
        for (var i = 0; i < text.Length; i++)
        {
            var ch = text[i];
            if (inQuotes)
            {
                if (ch == '"')
                {
                    // Inside quotes, a doubled quote is a literal quote. A single quote closes the
                    // quoted section but not the field, so any text after it is appended to the
                    // same field.
                    if (i + 1 < text.Length && text[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = false;
                    }
                }
                else
                {
                    field.Append(ch);
                }
                continue;
            }
            switch (ch)
            {
                case '"':
                    inQuotes = true;
                    break;
                case ',':
                    EndField();
                    break;
                case '\r':
                    EndRow();
                    // A CR followed by an LF ends one row, not two.
                    if (i + 1 < text.Length && text[i + 1] == '\n') i++;
                    break;
                case '\n':
                    EndRow();
                    break;
                default:
                    field.Append(ch);
                    break;
            }
        }
        // Flushes a last line that has no trailing newline. After a trailing newline both the
        // field and the row are empty, so no extra row appears, and empty text yields no rows.
        if (field.Length > 0 || current.Count > 0) EndRow();
        return rows;
        void EndField()
        {
            current.Add(field.ToString());
            field.Clear();
        }
        void EndRow()
        {
            EndField();
            rows.Add(current);
            current = new List<string>();
        }
    }
}
