/*
 * LunarConverter over the generated tables: known 旧暦 dates and leap months, month starts, 立春 and
 * the 節 month on both sides of a 節, the supported range, and the late-zi day shift.
 */
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Tests.Core;

public class CalendarTests
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets a fresh converter.
    /// </summary>
    private readonly LunarConverter _lunar = new();

    [Theory]
    [InlineData("2023-01-21", 2022, 12, 30, false)]
    [InlineData("2023-01-22", 2023, 1, 1, false)]
    [InlineData("2024-02-10", 2024, 1, 1, false)]
    [InlineData("2025-01-29", 2025, 1, 1, false)]
    [InlineData("2026-02-17", 2026, 1, 1, false)]
    [InlineData("2023-03-22", 2023, 2, 1, true)]
    [InlineData("2023-04-01", 2023, 2, 11, true)]
    [InlineData("2025-07-25", 2025, 6, 1, true)]
    [InlineData("2026-07-20", 2026, 6, 7, false)]
    [InlineData("2026-10-19", 2026, 9, 9, false)]
    public void ToLunar_gives_the_known_lunar_date(string date, int year, int month, int day, bool leap)
    {
        // Adding 12 hours puts each date at noon, well clear of any day boundary.
        var l = _lunar.ToLunar(DateTime.Parse(date).AddHours(12), DayBoundary.Midnight);
        Assert.Equal((year, month, day, leap), (l.Year, l.Month, l.Day, l.IsLeap));
    }

    [Fact]
    public void Month_starts_tell_a_leap_month_from_its_regular_month()
    {
        Assert.Equal(new DateOnly(2024, 2, 10), _lunar.LunarNewYear(2024));
        Assert.Equal(new DateOnly(2023, 2, 20), _lunar.MonthStart(2023, 2, false));
        // 2023 has a leap 2nd month starting 2023-03-22, a month after the regular one on 2/20.
        // 2024 has no leap 2nd month, so the result is null.
        Assert.Equal(new DateOnly(2023, 3, 22), _lunar.MonthStart(2023, 2, true));
        Assert.Null(_lunar.MonthStart(2024, 2, true));
    }

    [Theory]
    [InlineData("2024-02-04 17:00", 1, 4)]
    [InlineData("2024-02-04 18:00", 2, 5)]
    [InlineData("1900-01-01 12:00", 0, 12)]
    public void Setsu_month_and_risshun_year_switch_at_the_term(string at, int setsuBranch, int risshunYearBranch)
    {
        var jst = DateTime.Parse(at);
        // 立春 2024 falls at 17:27, so 17:00 and 18:00 sit on either side of it: the setsu branch
        // goes 1→2 and the 立春 year branch goes 4→5. The 1900-01-01 row tests the lower edge of the
        // range.
        Assert.Equal(new DateTime(2024, 2, 4, 17, 27, 0), _lunar.RisshunAt(2024));
        Assert.Equal(setsuBranch, _lunar.SetsuMonthBranch(jst));
        Assert.Equal(risshunYearBranch, _lunar.ToLunar(jst, DayBoundary.Midnight, YearBoundary.Risshun).YearBranchNo);
    }

    /// <summary>
    /// 2100-12-31 23:30 is inside the range, but late zi moves it to 2101-01-01, so it is refused
    /// too.
    /// </summary>
    [Theory]
    [InlineData("1899-12-31 12:00", DayBoundary.Midnight)]
    [InlineData("2101-01-01 00:00", DayBoundary.Midnight)]
    [InlineData("2100-12-31 23:30", DayBoundary.LateZiNextDay)]
    public void Dates_outside_1900_to_2100_are_refused(string at, DayBoundary boundary)
        => Assert.Throws<BaikaCalculationException>(() => _lunar.ToLunar(DateTime.Parse(at), boundary));

    [Fact]
    public void Late_zi_moves_2330_to_the_next_day()
    {
        var at = new DateTime(2026, 10, 18, 23, 30, 0);
        var late = _lunar.ToLunar(at, DayBoundary.LateZiNextDay);
        // With late zi, 23:30 on 10-18 becomes 10-19, which is 旧暦 day 9 as in the ToLunar rows,
        // with hour branch 1. The midnight boundary keeps day 8.
        Assert.Equal((9, new DateOnly(2026, 10, 19), 1), (late.Day, late.EffectiveDate, late.HourBranchNo));
        Assert.Equal(8, _lunar.ToLunar(at, DayBoundary.Midnight).Day);
    }
}
