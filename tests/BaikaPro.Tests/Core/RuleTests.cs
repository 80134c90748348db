/*
 * Rules of 005 that need no master data: the five-element relations of 体 and 用, and the judgement
 * order a profile is ranked by.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Tests.Core;

public class RuleTests
{
    /// <summary>
    /// The rows cover every relation seen from Wood, plus two from other elements. Wood and Water
    /// give YongShengTi because Water produces Wood. Wood and Fire give TiShengYong because Wood
    /// produces Fire. Earth and Metal give TiShengYong. Fire and Water give YongKeTi because Water
    /// controls Fire.
    /// </summary>
    [Theory]
    [InlineData(FiveElement.Wood, FiveElement.Wood, TiYongRelation.BiHe)]
    [InlineData(FiveElement.Wood, FiveElement.Water, TiYongRelation.YongShengTi)]
    [InlineData(FiveElement.Wood, FiveElement.Fire, TiYongRelation.TiShengYong)]
    [InlineData(FiveElement.Wood, FiveElement.Earth, TiYongRelation.TiKeYong)]
    [InlineData(FiveElement.Wood, FiveElement.Metal, TiYongRelation.YongKeTi)]
    [InlineData(FiveElement.Earth, FiveElement.Metal, TiYongRelation.TiShengYong)]
    [InlineData(FiveElement.Fire, FiveElement.Water, TiYongRelation.YongKeTi)]
    public void Relate_names_the_relation_seen_from_ti(FiveElement ti, FiveElement yong, TiYongRelation expected)
        => Assert.Equal(expected, FiveElementRules.Relate(ti, yong));

    [Fact]
    public void Judgement_order_is_standard_unless_a_user_order_is_set()
    {
        Assert.Equal(JudgementTable.StandardOrder, JudgementTable.OrderOf(BaikaProfilePresets.Standard));
        // Ranks start at 1. The standard order puts YongShengTi first and YongKeTi fifth, which is
        // last of the five relations.
        Assert.Equal(1, JudgementTable.Rank(BaikaProfilePresets.Standard, TiYongRelation.YongShengTi));
        Assert.Equal(5, JudgementTable.Rank(BaikaProfilePresets.Standard, TiYongRelation.YongKeTi));

        var order = new[] { TiYongRelation.BiHe, TiYongRelation.YongShengTi, TiYongRelation.TiShengYong, TiYongRelation.TiKeYong, TiYongRelation.YongKeTi };
        // The custom order counts only together with JudgementProfileKind.UserDefined. In this
        // order BiHe moves to rank 1.
        var user = BaikaProfilePresets.UserDefined(judgementProfile: JudgementProfileKind.UserDefined, order: order);
        Assert.Equal(order, JudgementTable.OrderOf(user));
        Assert.Equal(1, JudgementTable.Rank(user, TiYongRelation.BiHe));
        // An order given under the standard judgement is not used.
        var ignored = BaikaProfilePresets.UserDefined(order: order);
        Assert.Equal(JudgementTable.StandardOrder, JudgementTable.OrderOf(ignored));
    }
}
