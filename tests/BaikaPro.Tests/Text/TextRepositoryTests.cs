/*
 * BaikaTextRepository against the keys its callers build: enum names through ToString() as
 * BaikaTextKeys does, the theme, role, stage and period ids, the trigram names and the ten kinds.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Text;

namespace BaikaPro.Tests.Text;

/// <summary>
/// Checks that BaikaTextRepository has non-blank text for every key its callers build, and null for
/// keys it does not know. Keys come from enum names through ToString, from fixed lists of themes,
/// roles, stages and periods, from the eight trigram names and from the repository's own list of
/// kinds. One test gathers every missing key, then asserts the list is empty; the other probes keys
/// that belong to some other table or lie outside the range.
/// </summary>
public class TextRepositoryTests
{
    /// <summary>
    /// Shared by both tests, which only read from it.
    /// </summary>
    private static readonly BaikaTextRepository Text = new();
    /// <summary>
    /// Relation keys are the enum member names, the same strings callers pass.
    /// </summary>
    private static readonly string[] Relations = Enum.GetValues<TiYongRelation>().Select(r => r.ToString()).ToArray();

    [Fact]
    public void Every_key_the_callers_build_finds_a_text()
    {
        var missing = new List<string>();
        // Missing keys are collected rather than failing at the first one, so one run lists every
        // gap; null and whitespace both count as missing.
        void Need(string? text, string key) { if (string.IsNullOrWhiteSpace(text)) missing.Add(key); }

        // Hexagram numbers run from 1 to 64 inclusive; 65 is checked to give null in the other
        // test.
        for (var no = 1; no <= 64; no++) Need(Text.FindHexagramBrief(no), $"hexagram {no}");
        foreach (var t in new[] { "乾", "兌", "離", "震", "巽", "坎", "艮", "坤" })
            foreach (var role in new[] { "ti", "yong", "hu", "bian" }) Need(Text.FindTrigramRole(t, role), $"role {t} {role}");
        foreach (var w in Enum.GetValues<WangShuai>()) Need(Text.FindWangShuai(w.ToString()), $"wangshuai {w}");
        foreach (var e in Enum.GetValues<FiveElement>()) Need(Text.FindTiming(e.ToString()), $"timing {e}");
        foreach (var kind in BaikaTextRepository.ExternalKinds) Need(Text.FindExternalKind(kind), $"kind {kind}");
        // "Unrecognized" must have an external-relation text, although FindRelation returns null
        // for it below.
        Need(Text.FindExternalRelation("Unrecognized"), "external Unrecognized");
        foreach (var r in Relations)
        {
            // For each relation: six theme texts, two stage texts, a yearly fortune, an external
            // text and a relation text.
            foreach (var theme in new[] { "general", "love", "work", "people", "money", "health" })
                Need(Text.FindTiYongTheme(r, theme), $"theme {r} {theme}");
            foreach (var stage in new[] { "mutual", "changed" }) Need(Text.FindHuHen(stage, r), $"huhen {stage} {r}");
            Need(Text.FindFortune("year", r), $"fortune {r}");
            Need(Text.FindExternalRelation(r), $"external {r}");
            Need(Text.FindRelation(r), $"relation {r}");
        }

        Assert.Empty(missing);
        // The ten kinds are compared in order, so reordering the list fails this test.
        Assert.Equal(["方応", "日応", "刻応", "外応", "天時応", "地理応", "人事応", "動物応", "静物応", "言語応"], BaikaTextRepository.ExternalKinds);
        Assert.Contains(Text.Glossary, g => g.Term == "体" && g.Meaning.Length > 0);
    }

    [Fact]
    public void An_unknown_key_gives_null()
    {
        Assert.Null(Text.FindHexagramBrief(65));
        Assert.Null(Text.FindTrigramRole("乾", "TiHu"));
        Assert.Null(Text.FindTiYongTheme("YongShengTi", "decision"));
        // "bian" is a role key for trigrams, but the stage keys here are "mutual" and "changed".
        Assert.Null(Text.FindHuHen("bian", "BiHe"));
        Assert.Null(Text.FindFortune("week", "BiHe"));
        // Lookups use the enum member name, so a kanji label finds nothing.
        Assert.Null(Text.FindWangShuai("旺"));
        Assert.Null(Text.FindExternalKind("*"));
        // This key is an external kind, found only through FindExternalKind, not an external
        // relation.
        Assert.Null(Text.FindExternalRelation("方応"));
        Assert.Null(Text.FindRelation("Unrecognized"));
    }
}
