/*
 * The golden time casts of the self-test, through CastCalculator with the embedded master data,
 * the generated 旧暦 table and the Standard profile.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Tests.Core;

public class CastGoldenTests
{
    /// <summary>
    /// The calculator is one static instance shared by all rows, built on the embedded master data
    /// and a new LunarConverter.
    /// </summary>
    private static readonly CastCalculator Calculator = new(new EmbeddedBaikaMasterProvider(), new LunarConverter());

    [Theory]
    [InlineData("2026-10-19 14:30", false, 7, 9, 9, 8, 1, 1, 3, "乾為天", "乾為天", "天沢履")]
    [InlineData("2023-04-01 10:00", true, 4, 2, 11, 6, 1, 7, 5, "天山遯", "天風姤", "火山旅")]
    [InlineData("2026-07-20 10:10", false, 7, 6, 7, 6, 4, 2, 2, "雷沢帰妹", "水火既済", "震為雷")]
    public void Time_cast_gives_the_golden_numbers_and_hexagrams(string at, bool leap, int year, int month, int day, int hour,
        int upper, int lower, int moving, string primary, string mutual, string changed)
    {
        var r = Calculator.Derive(CastInput.FromTime(DateTime.Parse(at)), BaikaProfilePresets.Standard);
        var d = r.Derivation;
        Assert.Equal(leap, r.Lunar.IsLeap);
        Assert.Equal((year, month, day, hour), (d.YearNo, d.MonthNo, d.DayNo, d.HourNo));
        Assert.Equal((upper, lower, moving), (d.UpperNo, d.LowerNo, d.MovingLine));
        // Mutual and Changed are read with ?., so a null hexagram fails only on its name.
        Assert.Equal((primary, mutual, changed), (r.Hexagrams.Primary.Name, r.Hexagrams.Mutual?.Name, r.Hexagrams.Changed?.Name));
    }
}
