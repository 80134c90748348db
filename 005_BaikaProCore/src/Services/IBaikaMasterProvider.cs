/*
 * Exposes the divination reference tables as read-only lists, alongside lookups that resolve one
 * trigram or hexagram by number, name, line string, direction or hour branch. It also has a
 * Version string for the loaded data.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>
/// ベース表データへのアクセス抽象。
/// </summary>
public interface IBaikaMasterProvider
{
    string Version { get; }
    IReadOnlyList<Trigram8> Trigrams { get; }
    IReadOnlyList<Hexagram> Hexagrams { get; }
    IReadOnlyList<WangShuaiRow> WangShuaiRows { get; }
    IReadOnlyList<WanwuEntry> Wanwu { get; }
    IReadOnlyList<TenResponseEntry> TenResponses { get; }

    Trigram8 TrigramByNo(int xiantianNo);
    Trigram8 TrigramByName(string name);
    Trigram8 TrigramByLines(string lines3);
    Trigram8 TrigramByDirection(string direction);
    /// <summary>12直系支番号(1子..12亥)の時盤八卦。</summary>
    Trigram8 TrigramByHourBranch(int branchNo);
    Hexagram HexagramByLines(string lines6);
    Hexagram HexagramByNo(int no);
    /// <summary>
    /// Resolves the hexagram formed by stacking the upper trigram over the lower.
    /// </summary>
    Hexagram HexagramOf(Trigram8 upper, Trigram8 lower);
}
