/*
 * Puts the master's month-branch rows into an array indexed 0 (子) to 11 (亥), so Of can find a row
 * by index and report which of its five element slots the given element matches.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>
/// 月支旺相休囚死表。
/// 行インデックスは月支（0=子...11=亥）。
/// </summary>
public sealed class WangShuaiTable : IWangShuaiTable
{
    private readonly WangShuaiRow[] _rows;

    public WangShuaiTable(IBaikaMasterProvider master)
    {
        Dictionary<string, WangShuaiRow> byBranch =
            master.WangShuaiRows.ToDictionary(r => r.MonthBranch, StringComparer.Ordinal);
        // A branch name missing from the master rows throws KeyNotFoundException here.
        _rows = EmbeddedBaikaMasterProvider.BranchNames.Select(b => byBranch[b]).ToArray();
    }

    /// <summary>月支（0=子...11=亥）の旺相休囚死における、対象五行の状態。</summary>
    public WangShuai Of(FiveElement element, int monthBranchNo)
    {
        if (monthBranchNo < 0 || monthBranchNo > 11)
        {
            throw new BaikaCalculationException("月支は0(子)〜11(亥)です: " + monthBranchNo);
        }
        WangShuaiRow r = _rows[monthBranchNo];
        // Slots are tested in the order Wang, Xiang, Xiu, Qiu, and any element that matches none
        // of them falls through to Si without checking r.Si.
        if (element == r.Wang)
        {
            return WangShuai.Wang;
        }
        if (element == r.Xiang)
        {
            return WangShuai.Xiang;
        }
        if (element == r.Xiu)
        {
            return WangShuai.Xiu;
        }
        if (element == r.Qiu)
        {
            return WangShuai.Qiu;
        }
        return WangShuai.Si;
    }
}
