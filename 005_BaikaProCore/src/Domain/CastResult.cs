namespace BaikaPro.Core.Domain;

/// <summary>卦の結果。</summary>
public sealed record CastResult(
    CastInput Input,
    LunarDateInfo Lunar,
    CastDerivation Derivation,
    HexagramSet Hexagrams,
    int WangShuaiMonthBranchNo);
