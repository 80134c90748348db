/*
 * Builds today's snapshot. The date is converted to its lunar form, which picks the year and month
 * to read, and then the year, month and day readings are composed. Each reading runs separately,
 * so a failure leaves only that field null.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

public sealed record BaikaCockpitSnapshot(
    DateOnly AsOf,
    string LunarLabel,
    BaikaPeriodDocument? Year,
    BaikaPeriodDocument? Month,
    BaikaPeriodDocument? Day);

public static class BaikaCockpitSnapshotBuilder
{
    public static BaikaCockpitSnapshot Build(
        BaikaReadingComposer composer, ReadingSubject subject,
        BaikaReading life, DateOnly asOf, BaikaProfile profile)
    {
        var lunar = new LunarConverter();
        // The year reading uses the lunar branch year, so near the year boundary it can differ
        // from asOf.Year. The day reading uses asOf itself.
        var info = lunar.ToLunar(asOf.ToDateTime(new TimeOnly(12, 0)),
            profile.DayBoundary, profile.YearBoundary);
        return new BaikaCockpitSnapshot(asOf,
            RationaleLabels.Lunar(info),
            Try(() => composer.ComposeYear(subject, life, info.BranchYear, profile)),
            Try(() => composer.ComposeMonth(subject, life,
                info.Year, info.Month, info.IsLeap, profile)),
            Try(() => composer.ComposeDay(subject, life, asOf, profile)));
    }

    internal static BaikaPeriodDocument? Try(Func<BaikaPeriodDocument> f)
    {
        try { return f(); } catch { return null; }
    }
}
