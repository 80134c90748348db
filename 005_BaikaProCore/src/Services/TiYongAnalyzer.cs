/*
 * Uses the moving line to pick the body (ti) and use (yong) trigrams of the primary hexagram, then
 * takes the same-side trigrams of the mutual and changed hexagrams. Each trigram is tagged with
 * its relation to the primary ti element and with its month-branch state from IWangShuaiTable.
 * Four of these roles are tallied into three counters, and everything is returned, with the month
 * branch, as one TiYongAnalysis.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>
/// 体用・互卦・五行生克・旺相休囚死の一次処理。本クラスは吉凶判断を出さない。
/// </summary>
public sealed class TiYongAnalyzer : ITiYongAnalyzer
{
    private readonly IWangShuaiTable _wangShuai;

    public TiYongAnalyzer(IWangShuaiTable wangShuai)
    {
        _wangShuai = wangShuai;
    }

    /// <summary>動爻1-3は上卦が体／動爻4-6は下卦が体。</summary>
    public static bool TiIsUpper(int movingLine)
    {
        // Any value outside 1..6 throws; e.g. 2 makes the upper trigram ti and 5 makes the lower
        // one ti.
        if (movingLine < 1 || movingLine > 6)
        {
            throw new BaikaCalculationException("動爻は1〜6です: " + movingLine);
        }
        return movingLine <= 3;
    }

    public TiYongAnalysis Analyze(HexagramSet set, int movingLine, int monthBranchNo)
    {
        bool tiIsUpper = TiIsUpper(movingLine);
        Hexagram primary = set.Primary;
        Trigram8 ti = tiIsUpper ? primary.Upper : primary.Lower;
        Trigram8 yong = tiIsUpper ? primary.Lower : primary.Upper;
        // The side chosen for the primary also decides ti and yong in the mutual and changed
        // hexagrams.
        Trigram8 mutualTi = tiIsUpper ? set.Mutual.Upper : set.Mutual.Lower;
        Trigram8 mutualYong = tiIsUpper ? set.Mutual.Lower : set.Mutual.Upper;
        Trigram8 changedTi = tiIsUpper ? set.Changed.Upper : set.Changed.Lower;
        Trigram8 changedYong = tiIsUpper ? set.Changed.Lower : set.Changed.Upper;

        // Every role's relation is measured against the primary ti element, including the mutual
        // and changed trigrams.
        TrigramRole Role(TrigramRoleKind kind, Trigram8 t) => new(kind, t,
            FiveElementRules.Relate(ti.Element, t.Element),
            _wangShuai.Of(t.Element, monthBranchNo));

        TrigramRole yongRole = Role(TrigramRoleKind.Yong, yong);
        TrigramRole mutualTiRole = Role(TrigramRoleKind.TiHu, mutualTi);
        TrigramRole mutualYongRole = Role(TrigramRoleKind.YongHu, mutualYong);
        TrigramRole changedYongRole = Role(TrigramRoleKind.ChangedYong, changedYong);

        int supportCount = 0;
        int drainCount = 0;
        int controlCount = 0;
        // Only yong, the two mutual roles and the changed yong are counted, and any relation not
        // named in the cases counts as control, so the three totals always sum to 4.
        foreach (TrigramRole role in new[] { yongRole, mutualTiRole, mutualYongRole, changedYongRole })
        {
            switch (role.RelationToTi)
            {
                case TiYongRelation.BiHe:
                case TiYongRelation.YongShengTi:
                    supportCount++;
                    break;
                case TiYongRelation.TiShengYong:
                case TiYongRelation.YongKeTi:
                    drainCount++;
                    break;
                default:
                    controlCount++;
                    break;
            }
        }

        return new TiYongAnalysis(
            new TiYong(ti, yong, tiIsUpper, FiveElementRules.Relate(ti.Element, yong.Element)),
            Role(TrigramRoleKind.Ti, ti),
            yongRole,
            mutualTiRole,
            mutualYongRole,
            Role(TrigramRoleKind.ChangedTi, changedTi),
            changedYongRole,
            supportCount,
            drainCount,
            controlCount,
            monthBranchNo);
    }
}
