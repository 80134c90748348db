/*
 * Bundles every stage of one cast into an immutable record; its derived members read through to
 * Profile and Analysis on each access, so they always match the stored parts.
 */
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Domain;

/// <summary>
/// 一次完整的梅花易数推演所产出的数值结果。
/// </summary>
public sealed record BaikaReading(
    CastInput Input,
    LunarDateInfo Lunar,
    CastDerivation Derivation,
    HexagramSet Hexagrams,
    TiYongAnalysis Analysis,
    IReadOnlyList<ExternalResponseResult> ExternalResponses,
    TimingHint Timing,
    BaikaProfile Profile)
{
    public string RulesetId => Profile.Id;

    public string RulesetVersion => Profile.Version;

    public TiYong TiYong => Analysis.TiYong;

    /// <summary>吉凶判词的等级数值。</summary>
    public int Rank => JudgementTable.Rank(Profile, Analysis.TiYong.Relation);
}
