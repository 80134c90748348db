/*
 * Forces the Gregorian calendar on the process cultures before anything formats or parses a date,
 * so a Japanese-era calendar chosen in the OS settings never reaches the program's dates.
 */
using System.Globalization;

namespace FortuneKit.Application.Startup;

/// <summary>日付の書式と解釈を西暦に揃える。</summary>
public static class AppCulture
{
    /// <summary>現在のスレッドと既定のスレッドのカルチャをグレゴリオ暦にする。</summary>
    public static void EnsureGregorianCalendar()
    {
        var culture = CultureInfo.CurrentCulture;
        if (culture.DateTimeFormat.Calendar is not GregorianCalendar)
        {
            culture = (CultureInfo)culture.Clone();
            culture.DateTimeFormat.Calendar = culture.OptionalCalendars.OfType<GregorianCalendar>().FirstOrDefault() ?? new GregorianCalendar();
        }
        CultureInfo.CurrentCulture = culture;
        CultureInfo.DefaultThreadCurrentCulture = culture;
    }
}
