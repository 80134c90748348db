/*
 * Composes a life reading, a year reading and a monthly series from one composer and profile, then
 * flattens each month into display strings for a deep monthly report. The life reading is passed
 * into both the year and monthly compositions, so it must be composed first. Premium library texts
 * are looked up per month only when the library is enabled; otherwise those fields stay null.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text.Library;

namespace BaikaPro.Application.Operations;

public sealed record BaikaMonthlyDeepData(
    int LunarYear,
    string LifeHexagram,
    string LifeTi,
    string Axes,
    string YearLine,
    string YearRelation,
    IReadOnlyList<BaikaMonthlyDeepMonth> Months,
    string Note);

public static class BaikaMonthlyDeepBuilder
{
    public static BaikaMonthlyDeepData Build(
        BaikaReadingComposer composer, ReadingSubject subject, DateTime birthJst, bool birthTimeKnown, int lunarYear, BaikaProfile profile)
    {
        var life = composer.ComposeLife(subject, birthJst, birthTimeKnown, profile);
        var year = composer.ComposeYear(subject, life.Reading, lunarYear, profile);
        var series = composer.ComposeMonthlySeries(subject, life.Reading, lunarYear, profile);
        var converter = new LunarConverter();
        var months = new List<BaikaMonthlyDeepMonth>();
        for (var i = 0; i < series.Months.Count; i++)
        {
            var m = series.Months[i];
            var monthNumber = i + 1;
            // The month number is the series position plus one, so the series is taken as ordered
            // from the first lunar month; when no start date comes back, the label is just 旧暦N月
            // with no Gregorian date.
            var start = converter.MonthStart(lunarYear, monthNumber, false);
            var label = start is { } d ? $"旧暦{monthNumber}月（新暦{d:M月d日}から）" : $"旧暦{monthNumber}月";
            PremiumReadingEntry? hexE = null, tiYongE = null;
            if (PremiumReadingLibrary.Enabled)
            {
                hexE = HexagramRoleLibrary.Find(m.Hexagrams.Primary.No, "primary");
                // A theme entry is looked up only when the month has a relation and RelationKey
                // yields a key; otherwise tiYongE stays null.
                var relKey = m.LifeVsPeriodRelation is { } rel ? BaikaDeepReadingSelector.RelationKey(rel) : null;
                if (relKey != null) tiYongE = TiYongThemeLibrary.Find(relKey, "general");
            }
            months.Add(new BaikaMonthlyDeepMonth(
                monthNumber, label,
                $"{m.Hexagrams.Primary.Name}（互 {m.Hexagrams.Mutual.Name}・変 {m.Hexagrams.Changed.Name}）",
                $"体 {m.PeriodTiLabel}　{m.PeriodTiYongRelation?.ToJa() ?? "―"}",
                $"終身体との関係 {m.RelationLabel}",
                $"生助{m.Support}・剋泄{m.Drain}・差引{BaikaSignedText.Signed(m.Net)}（独自指標）",
                $"月の体の旺衰 {m.PeriodTiWangShuai?.ToJa() ?? "―"}",
                string.Join("　", m.ElementBalance.Where(b => b.Count > 0).Select(b => $"{b.Element}{b.Count}")),
                m.FortuneText,
                hexE?.Title, hexE?.Body, tiYongE?.Title, tiYongE?.Body));
        }
        // The year note is kept only when the series has all 12 months; any other count gives an
        // empty note.
        return new BaikaMonthlyDeepData(
            lunarYear, life.Hexagrams.Primary.Name, life.TiYong.TiLabel, profile.DescribeAxes(),
            BaikaSignedText.Period(year, "暦データの範囲外"), year.RelationLabel,
            months, series.Months.Count == 12 ? year.Note : "");
    }
}
