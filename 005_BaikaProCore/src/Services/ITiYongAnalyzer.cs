/*
 * Judges body and use from a hexagram set, moving line and month branch.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>体用成立判定。</summary>
public interface ITiYongAnalyzer
{
    TiYongAnalysis Analyze(HexagramSet set, int movingLine, int monthBranchNo);
}
