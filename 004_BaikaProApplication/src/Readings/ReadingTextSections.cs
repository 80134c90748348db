/*
 * Splits text lazily into heading and body pairs at lines that start with 【 and contain 】.
 */
using System.Text;

namespace BaikaPro.Application.Readings;

/// <summary>整形済み鑑定文を見出し単位へ戻す。本文の意味解釈は行わず、生成時に与えられた順を保つ。</summary>
public static class ReadingTextSections
{
    /// <summary>【見出し】を含む行を区切りとして、出現順に見出しと本文を返す。最初の見出しより前の本文は返さない。</summary>
    public static IEnumerable<(string Heading, string Body)> Split(string text)
    {
        // Turns CRLF into LF so that heading titles and bodies do not keep a trailing \r.
        var lines = text.Replace("\r\n", "\n", StringComparison.Ordinal).Split('\n');
        string? title = null;
        var body = new StringBuilder();
        foreach (var line in lines)
        {
            if (line.StartsWith('【') && line.Contains('】'))
            {
                // A section is emitted only when the next heading arrives, with its body trimmed.
                if (title is not null) yield return (title, body.ToString().Trim());
                title = line.Trim();
                body.Clear();
            }
            else body.AppendLine(line);
        }

        // Emits the last section, which no later heading closes.
        if (title is not null) yield return (title, body.ToString().Trim());
    }
}
