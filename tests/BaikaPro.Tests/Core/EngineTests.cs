/*
 * BaikaEngine on the embedded master data and calendar: external observations, the life hexagram
 * at noon, the period readings counted against the life 体, and the repeatable compatibility cast.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Tests.Core;

/// <summary>
/// BaikaEngine holds no state that the tests depend on. The Compatibility test checks this by
/// comparing this engine's result with a second, fresh engine.
/// </summary>
public class EngineTests
{
    private static readonly BaikaProfile Standard = BaikaProfilePresets.Standard;
    private readonly BaikaEngine _engine = new();

    [Fact]
    public void Reading_matches_a_known_observation_and_keeps_an_unknown_one_unmatched()
    {
        var master = new EmbeddedBaikaMasterProvider();
        // The known observation is whatever the embedded master lists first. The test therefore
        // hard-codes no observation text and follows the data.
        var known = master.TenResponses[0];
        // Both observations share one Kind and differ only in their text, so any difference in the
        // results comes from text matching. The results are read back by index in the order they
        // were sent.
        var reading = _engine.Reading(new BaikaRequest(CastInput.FromTime(new DateTime(2026, 7, 20, 10, 10, 0)), Standard,
            [new ExternalObservation(known.Kind, known.Observation), new ExternalObservation(known.Kind, "どこにもない観察")]));

        var hit = reading.ExternalResponses[0];
        Assert.True(hit.Recognized);
        Assert.Equal(known.Trigram, hit.Trigram);
        // The expected relation is built from the 体 trigram that this 10:10 cast itself produced.
        // The check holds whichever trigram ends up as 体.
        Assert.Equal(FiveElementRules.Relate(reading.TiYong.TiTrigram.Element, known.Trigram.Element), hit.RelationToTi);
        // 旺衰 is looked up with the month branch number chosen by the reading's own analysis. The
        // expected value and the engine's value therefore use the same month.
        Assert.Equal(new WangShuaiTable(master).Of(known.Trigram.Element, reading.Analysis.MonthBranchNo), hit.WangShuai);

        var miss = reading.ExternalResponses[1];
        // An observation with no match leaves the trigram, the relation and 旺衰 all null instead of
        // giving defaults.
        Assert.False(miss.Recognized);
        Assert.Null(miss.Trigram);
        Assert.Null(miss.RelationToTi);
        Assert.Null(miss.WangShuai);
    }

    [Fact]
    public void Life_hexagram_with_unknown_time_is_the_noon_cast()
    {
        // The flag is false, so the 07:05 clock time is expected to be ignored. The life cast then
        // equals a plain reading at 12:00 on the same date, in both input and hexagrams.
        var life = _engine.LifeHexagram(new DateTime(1990, 1, 1, 7, 5, 0), false, Standard);
        var noon = _engine.Reading(new BaikaRequest(CastInput.FromTime(new DateTime(1990, 1, 1, 12, 0, 0)), Standard));
        Assert.Equal(noon.Input, life.Input);
        Assert.Equal(noon.Hexagrams, life.Hexagrams);
    }

    [Theory]
    [InlineData("year")]
    [InlineData("month")]
    [InlineData("day")]
    public void Period_counts_match_a_hand_count_over_the_six_trigrams(string kind)
    {
        var lunar = new LunarConverter();
        var life = _engine.LifeHexagram(new DateTime(1985, 6, 15, 9, 30, 0), true, Standard);
        // Each kind is paired with the date its cast should start from: the lunar new year of
        // 2026, the start of non-leap lunar month 5, or the day itself. The `!.Value` makes the
        // test fail if the converter returns null.
        var (period, castAt) = kind switch
        {
            "year" => (_engine.YearReading(life, 2026, Standard), lunar.LunarNewYear(2026)!.Value),
            "month" => (_engine.MonthReading(life, 2026, 5, false, Standard), lunar.MonthStart(2026, 5, false)!.Value),
            _ => (_engine.DayReading(life, new DateOnly(2026, 3, 3), Standard), new DateOnly(2026, 3, 3)),
        };
        // Every period reading is expected to be cast at noon on its start date.
        Assert.Equal(castAt.ToDateTime(new TimeOnly(12, 0)), period.Reading.Input.Jst);

        var ti = life.TiYong.TiTrigram.Element;
        int support = 0, drain = 0, control = 0;
        var balance = new Dictionary<FiveElement, int>();
        var h = period.Reading.Hexagrams;
        // Mutual and Changed are dereferenced with `!`, so a period reading must carry both. Six
        // trigrams are counted, which means support + drain + control is always 6.
        foreach (var t in new[] { h.Primary.Upper, h.Primary.Lower, h.Mutual!.Upper, h.Mutual.Lower, h.Changed!.Upper, h.Changed.Lower })
        {
            balance[t.Element] = balance.GetValueOrDefault(t.Element) + 1;
            // The trigrams are classed against the life 体. The same element, or one that produces
            // 体, counts as support. One that controls 体, or that 体 produces, counts as drain.
            // Anything left, which is the element 体 controls, counts as control. With Wood as 体:
            // Wood and Water support, Metal and Fire drain, Earth controls.
            if (t.Element == ti || t.Element.Produces() == ti) support++;
            else if (t.Element.Controls() == ti || ti.Produces() == t.Element) drain++;
            else control++;
        }
        Assert.Equal((support, drain, control), (period.Support, period.Drain, period.Control));
        // ElementBalance may list elements with a count of zero. Only positive counts are
        // compared, and both sides are sorted by element.
        Assert.Equal(balance.OrderBy(x => x.Key), period.ElementBalance.Where(x => x.Value > 0).OrderBy(x => x.Key));
        // The relation is seen from the life 体 toward the period reading's own 体.
        Assert.Equal(FiveElementRules.Relate(ti, period.Reading.TiYong.TiTrigram.Element), period.LifeTiVsPeriodTi);
    }

    [Fact]
    public void Risshun_year_is_cast_at_risshun_and_dates_off_the_calendar_throw()
    {
        var life = _engine.LifeHexagram(new DateTime(1985, 6, 15), false, Standard);
        // RisshunLateZi puts the 2026 year cast at the converter's exact 立春 instant, not at noon
        // on a date.
        var year = _engine.YearReading(life, 2026, BaikaProfilePresets.RisshunLateZi);
        Assert.Equal(new LunarConverter().RisshunAt(2026), year.Reading.Input.Jst);
        // Dates of 1899 and 2150 lie outside what the calendar covers. Both day and month readings
        // report this as BaikaCalculationException.
        Assert.Throws<BaikaCalculationException>(() => _engine.DayReading(life, new DateOnly(1899, 6, 1), Standard));
        Assert.Throws<BaikaCalculationException>(() => _engine.MonthReading(life, 2150, 1, false, Standard));
    }

    [Fact]
    public void Compatibility_joint_cast_is_the_same_twice()
    {
        var a = _engine.LifeHexagram(new DateTime(1990, 1, 1), false, Standard);
        var b = _engine.LifeHexagram(new DateTime(1988, 2, 2), false, Standard);
        var at = new DateTime(2026, 10, 19, 14, 30, 0);
        var first = _engine.Compatibility(a, b, "love", at, Standard);
        // The second result comes from a new engine. The seed must therefore follow only from the
        // two lives, the theme and the time.
        var second = new BaikaEngine().Compatibility(a, b, "love", at, Standard);

        Assert.Equal(first.Seed, second.Seed);
        Assert.Equal(first.Joint.Hexagrams, second.Joint.Hexagrams);
        // Running the joint Input through an ordinary Reading gives the same hexagrams. So the
        // joint cast is a normal reading of the input it derives.
        Assert.Equal(first.Joint.Hexagrams, _engine.Reading(new BaikaRequest(first.Joint.Input, Standard)).Hexagrams);
        // The theme takes part in the seed: "work" and "love" give different seeds at the same
        // time.
        Assert.NotEqual(first.Seed, _engine.Compatibility(a, b, "work", at, Standard).Seed);
        // The relations are directional: AToB looks from A's 体 and BToA from B's 体.
        Assert.Equal(FiveElementRules.Relate(a.TiYong.TiTrigram.Element, b.TiYong.TiTrigram.Element), first.AToB);
        Assert.Equal(FiveElementRules.Relate(b.TiYong.TiTrigram.Element, a.TiYong.TiTrigram.Element), first.BToA);
    }
}
