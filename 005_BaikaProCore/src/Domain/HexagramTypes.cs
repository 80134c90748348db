/*
 * Records for trigrams, for hexagrams built from an upper and a lower trigram, and for the set of
 * hexagrams derived from one cast. Only the primary hexagram in the set is required.
 */
namespace BaikaPro.Core.Domain;

/// <summary>八卦。</summary>
public sealed record Trigram8(
    string Name,       // 日本語
    string Reading,    // 読み
    int XiantianNo,    // 先天次序
    FiveElement Element,
    string Lines3,     // 3 爻
    string Nature,
    string Direction,
    string Branches);

/// <summary>六十四卦。</summary>
public sealed record Hexagram(
    int No,
    string Name,
    string Reading,
    string Lines6,
    string Keyword,
    Trigram8 Upper,
    Trigram8 Lower);

/// <summary>本卦・互卦・之卦。</summary>
public sealed record HexagramSet(
    Hexagram Primary,
    Hexagram? Mutual,
    Hexagram? Changed,
    Hexagram? Opposite,
    Hexagram? Inverted,
    Hexagram? ChangedMutual)
{
    /// <summary>
    /// Requires Mutual to be set, because reading this with a null Mutual throws; it is true when
    /// the mutual hexagram has the primary's number.
    /// </summary>
    public bool IsPureMutual => Mutual!.No == Primary.No;
}

/// <summary>上下卦の体用割り振り。</summary>
public enum TrigramRoleKind { Ti, Yong, TiHu, YongHu, ChangedTi, ChangedYong }
