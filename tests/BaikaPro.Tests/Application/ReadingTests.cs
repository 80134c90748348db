/*
 * The reading jobs of 004 through the composer joined as the app joins it (BaikaEngine,
 * BaikaTextRepository, BaikaReadingComposer): casts checked against a hand derivation, the life
 * reading, the period readings against it, and the compatibility scores.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using BaikaPro.Text;

namespace BaikaPro.Tests.Application;

/// <summary>The composers as App.xaml.cs registers them.</summary>
internal static class App
{
    /// <summary>
    /// These are shared statics: the engine and text repository feed Composer, and the
    /// compatibility test hands all three to its own composer.
    /// </summary>
    public static readonly BaikaEngine Engine = new();
    public static readonly BaikaTextRepository Text = new();
    public static readonly BaikaReadingComposer Composer = new(Engine, Text);
    public static readonly BaikaProfile Standard = BaikaProfilePresets.Standard;
    /// <summary>
    /// This is customer C-1, born 1985-06-15, the same name and date the operations tests use for
    /// matching.
    /// </summary>
    public static readonly ReadingSubject Subject = new("山田花子", "C-1", new DateOnly(1985, 6, 15));
}

public class ReadingTests
{
    [Theory]
    // 2026-07-20 10:10 = 旧暦6月7日 午年(7) 巳刻(6): 上 20→震, 下 26→兌, 動爻 2 (下卦が用).
    [InlineData("time", "雷沢帰妹", "水火既済", "震為雷", "震木", "兌金", "用剋体")]
    // 3 と 8: 上 3→離, 下 8→坤, 動爻 11→5 (上卦が用).
    [InlineData("number", "火地晋", "水山蹇", "天地否", "坤土", "離火", "用生体")]
    public void Compose_gives_the_hand_derived_hexagrams_and_every_section_text(
        string method, string primary, string mutual, string changed, string ti, string yong, string relation)
    {
        var at = new DateTime(2026, 7, 20, 10, 10, 0);
        // Both methods share one instant. The number cast uses Number2 with 3 and 8 at the JST
        // offset, while the time cast goes through FromTime.
        var input = method == "time" ? CastInput.FromTime(at)
            : new CastInput(CastMethod.Number2, new DateTimeOffset(at, CastInput.JstOffset), [3, 8]);
        var doc = App.Composer.Compose(new BaikaReadingRequest(App.Subject, "転職", input, App.Standard));

        Assert.Equal((primary, mutual, changed), (doc.Hexagrams.Primary.Name, doc.Hexagrams.Mutual.Name, doc.Hexagrams.Changed.Name));
        Assert.Equal((ti, yong, relation), (doc.TiYong.TiLabel, doc.TiYong.YongLabel, doc.TiYong.RelationLabel));
        // Six roles are expected.
        Assert.Equal(6, doc.TiYong.Roles.Count);
        // Every prose lookup finds its text: the keys the composer builds are the repository's keys.
        Assert.All(doc.TiYong.Roles, r => Assert.NotEmpty(r.Text));
        Assert.All(doc.Themes, t => Assert.NotEmpty(t.Text));
        Assert.All(new[] { doc.Hexagrams.Primary.Brief, doc.HuHen.MutualTiText, doc.HuHen.MutualYongText, doc.HuHen.ChangedText,
            doc.WangShuai.TiStateText, doc.Timing.Text }, Assert.NotEmpty);
        // A key rebuilt from an identical request must match, so the key depends only on the
        // request's fields.
        Assert.Equal(doc.SubjectKey, new BaikaReadingRequest(App.Subject, "転職", input, App.Standard).SubjectKey);
    }

    [Fact]
    public void Deep_reading_paths_look_up_each_changed_role_by_its_own_relation()
    {
        // 火地晋 moving 5 → 天地否: the changed 体 坤 is 比和 with 体 坤, the changed 用 乾 is 体生用.
        var input = new CastInput(CastMethod.Number2, new DateTimeOffset(new DateTime(2026, 7, 20, 10, 10, 0), CastInput.JstOffset), [3, 8]);
        var reading = App.Composer.Compose(new BaikaReadingRequest(App.Subject, "転職", input, App.Standard)).Reading;

        // Contains is used, not Equal, so other path entries may appear as well.
        var keys = BaikaDeepReadingSelector.HuHenPathEntries(reading).Select(e => e.Key).ToList();
        Assert.Contains("hp-chti-bihe", keys);
        Assert.Contains("hp-chyong-tishengyong", keys);
    }

    [Fact]
    public void Life_with_unknown_time_is_cast_at_noon_and_the_periods_count_against_its_ti()
    {
        var life = App.Composer.ComposeLife(App.Subject, new DateTime(1985, 6, 15, 9, 30, 0), false, App.Standard);
        // The unknown-time flag keeps the date and replaces 09:30 with 12:00.
        Assert.Equal(new DateTime(1985, 6, 15, 12, 0, 0), life.Cast.CastAtJst);
        Assert.Equal("", life.Question);
        // The life key uses an empty question and the life reading's own input. Each period key
        // must start with it.
        var lifeKey = BaikaSubjectKey.Build(App.Subject, "", life.Reading.Input, App.Standard);

        var periods = new[]
        {
            App.Composer.ComposeYear(App.Subject, life.Reading, 2026, App.Standard),
            App.Composer.ComposeMonth(App.Subject, life.Reading, 2026, 5, false, App.Standard),
            App.Composer.ComposeDay(App.Subject, life.Reading, new DateOnly(2026, 3, 3), App.Standard),
        };
        // The kinds follow the array order.
        Assert.Equal(["year", "month", "day"], periods.Select(p => p.PeriodKind));
        Assert.All(periods, p =>
        {
            Assert.StartsWith(lifeKey, p.SubjectKey);
            Assert.Equal(life.TiYong.TiLabel, p.LifeTiLabel);
            Assert.Equal(RationaleLabels.Relation(p.LifeVsPeriodRelation!.Value), p.RelationLabel);
            // Net must be Support minus Drain for every period.
            Assert.Equal(p.Support - p.Drain, p.Net);
            // 本卦・互卦・変卦の6経卦を五行で数える。
            Assert.Equal(6, p.ElementBalance.Sum(b => b.Count));
            Assert.NotEmpty(p.FortuneText);
        });

        var series = App.Composer.ComposeMonthlySeries(App.Subject, life.Reading, 2026, App.Standard);
        // The series key equals the life key exactly, whereas period keys only start with it.
        Assert.Equal(lifeKey, series.SubjectKey);
        // There are twelve labels, one per 旧暦 month 1 to 12 of 2026.
        Assert.Equal(Enumerable.Range(1, 12).Select(m => $"旧暦2026年{m}月"), series.Months.Select(m => m.Label));
    }

    [Fact]
    public void Compatibility_scores_each_theme_within_0_to_100_and_repeats()
    {
        var composer = new BaikaCompatibilityComposer(App.Engine, App.Composer, App.Text);
        var request = new BaikaCompatibilityRequest(
            new BaikaCompatibilityPerson("A", null, new DateTime(1985, 6, 15, 9, 30, 0), true),
            new BaikaCompatibilityPerson("B", null, new DateTime(1990, 2, 1, 0, 0, 0), false),
            new DateTime(2026, 7, 20, 10, 0, 0), App.Standard);

        var first = composer.Compose(request);
        // Composing the same request twice must give equal scores, so the result is fixed by its
        // inputs.
        var again = composer.Compose(request);

        // Scores follow the order of BaikaCompatibilityThemes.All.
        Assert.Equal(BaikaCompatibilityThemes.All, first.Scores.Select(s => s.ThemeId));
        Assert.All(first.Scores, s => Assert.InRange(s.Score, 0, 100));
        Assert.Equal(first.Scores, again.Scores);
        // The first score's joint hexagram must be the primary of the joint reading stored under
        // "overall".
        Assert.Equal(first.Scores[0].JointHexagramName, first.JointReadings["overall"].Hexagrams.Primary.Name);
        Assert.NotEmpty(first.RelationText);
    }
}
