/*
 * Turns a list of appointments into the text of an iCalendar file. It keeps those whose local date
 * falls in the requested window, sorts them by start time and writes one event for each between
 * the calendar's opening and closing lines. Every free-text value passes through EscapeIcsText,
 * and times are written without a zone suffix.
 */
using System.Globalization;
using System.Text;
using FortuneKit.Application.Practice;

namespace BaikaPro.Application.Operations;

/// <summary>
/// 予約一覧（<see cref="AppointmentDto"/>、時刻終了を持たない）を、RFC 5545 の .ics（iCalendar）として組み立てる純粋ロジック。
/// Outlook / Google カレンダー / Apple カレンダー へインポートできるよう、CRLF 改行・浮動時刻の
/// VEVENT を 1 予約 = 1 VEVENT で出力する。終了時刻は <see cref="DefaultDurationMinutes"/> 分の単純加算で既定値を補う。
/// I/O（ファイルへの書き出し）は呼び出し側が担い、本クラスは純粋関数のみとする。
/// </summary>
public static class IcsCalendarBuilder
{
    private const string ProductId = "-//DaltaRio//BaikaPro//JA";

    /// <summary>終了時刻が無い予約に適用する既定の予約枠（分）。</summary>
    private const int DefaultDurationMinutes = 60;

    /// <summary>
    /// <para><paramref name="appointments"/> のうち ScheduledAt の LocalDateTime の date が
    /// [<paramref name="fromDate"/>, <paramref name="fromDate"/> + <paramref name="days"/> 日) に入るものだけを VEVENT 化する。</para>
    /// <para>対象日付の判定は <c>DateOnly.FromDateTime(ScheduledAt.LocalDateTime)</c> で行い、ローカル日付で比較する。</para>
    /// </summary>
    public static BuildResult Build(
        IReadOnlyList<AppointmentDto> appointments,
        DateOnly fromDate,
        int days)
    {
        // With days = 3 the window covers fromDate and the next two days. Zero or negative days
        // makes it empty, yet the calendar skeleton is still returned with a count of 0.
        var toDateExclusive = fromDate.AddDays(Math.Max(days, 0));

        var targets = appointments
            .Where(a =>
            {
                var local = DateOnly.FromDateTime(a.ScheduledAt.LocalDateTime);
                return local >= fromDate && local < toDateExclusive;
            })
            .OrderBy(a => a.ScheduledAt)
            .ToList();

        var sb = new StringBuilder();
        void Line(string text) => sb.Append(text).Append("\r\n");

        Line("BEGIN:VCALENDAR");
        Line("VERSION:2.0");
        Line($"PRODID:{ProductId}");
        Line("CALSCALE:GREGORIAN");

        foreach (var a in targets)
        {
            Line("BEGIN:VEVENT");
            Line($"UID:{EscapeIcsText(a.AppointmentId)}@baikapro");
            // DTSTAMP is the UTC time of this call, so two builds of the same appointments differ
            // in this line.
            Line($"DTSTAMP:{DateTime.UtcNow:yyyyMMdd'T'HHmmss'Z'}");
            Line($"DTSTART:{FormatLocal(a.ScheduledAt)}");
            // e.g. a start at 14:30 gives an end at 15:30, written with the time part T153000.
            Line($"DTEND:{FormatLocal(a.ScheduledAt.AddMinutes(DefaultDurationMinutes))}");
            // Trim removes the joining space when the customer name or theme is empty.
            Line($"SUMMARY:{EscapeIcsText((a.CustomerName + " " + a.Theme).Trim())}");
            if (!string.IsNullOrWhiteSpace(a.Memo))
            {
                Line($"DESCRIPTION:{EscapeIcsText(a.Memo)}");
            }

            Line("END:VEVENT");
        }

        Line("END:VCALENDAR");

        return new BuildResult(sb.ToString(), targets.Count);
    }

    /// <summary>
    /// 時刻をローカル時刻に直し、RFC 5545 形式（<c>yyyyMMddTHHmmss</c>、末尾に <c>Z</c> を付けない）に整形する。
    /// 浮動時刻として表すことで、カレンダーアプリ側のローカル TZ 解釈に委ねる。
    /// </summary>
    private static string FormatLocal(DateTimeOffset dt)
    {
        return dt.LocalDateTime.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// RFC 5545 の TEXT 値エスケープ。
    /// <c>\\ → \\\\</c>、<c>; → \;</c>、<c>, → \,</c>、改行（<c>\r\n</c> / <c>\n</c>）→ <c>\n</c>。
    /// 本実装では行の折り返しは行わない（1 行が長くなっても改行コードは出力しない）。
    /// </summary>
    public static string EscapeIcsText(string text)
    {
        // Backslash is escaped first, so the backslashes added for semicolons, commas and newlines
        // are not doubled. CRLF is replaced before LF so it yields a single \n, and a lone CR is
        // left as it is.
        return text
            .Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace(";", "\\;", StringComparison.Ordinal)
            .Replace(",", "\\,", StringComparison.Ordinal)
            .Replace("\r\n", "\\n", StringComparison.Ordinal)
            .Replace("\n", "\\n", StringComparison.Ordinal);
    }

    /// <summary>組み立て結果: ファイル本文と、書かれた予約件数（対象 0 件でも VCALENDAR 骨格は生成する）。</summary>
    public sealed record BuildResult(string Content, int EventCount);
}
