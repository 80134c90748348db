/*
 * Holds the school (流派) profile that every cast and reading is read under, its presets, and the
 * ranking of the five body/use relations. A profile is a record, so callers derive variants with
 * `with`; the user's own relation order is kept only for the user-defined judgement.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Rulesets;

/// <summary>流派（暦基準と判定序列）の設定一式。</summary>
public sealed record BaikaProfile
{
    /// <summary>
    /// Defaults to the same id as the Standard preset, so a bare new BaikaProfile() carries
    /// "STANDARD"; each preset sets its own id, such as "RISSHUN_LATEZI" or "USER_DEFINED".
    /// </summary>
    public string Id { get; init; } = "STANDARD";

    /// <summary>
    /// DescribeAxes never reads this, so an empty name still yields a full axis description.
    /// </summary>
    public string DisplayName { get; init; } = "";

    /// <summary>
    /// No preset sets this, so every preset profile takes BaikaRulesetVersion.Current.
    /// </summary>
    public string Version { get; init; } = BaikaRulesetVersion.Current;

    /// <summary>
    /// The Standard preset leaves this unset, so it holds the enum's default value. DescribeAxes
    /// prints 立春切替 only for Risshun, and any other value reads as 旧正月切替.
    /// </summary>
    public YearBoundary YearBoundary { get; init; }

    /// <summary>
    /// DescribeAxes prints the 23時 wording only for LateZiNextDay, and every other value reads as
    /// 暦日0時.
    /// </summary>
    public DayBoundary DayBoundary { get; init; }

    /// <summary>
    /// Only NextMonth is described as 閏月は次月, and any other value reads as 閏月は本月と同数.
    /// </summary>
    public LeapMonthMode LeapMonth { get; init; }

    /// <summary>
    /// Only LunarMonth is described as 旧暦の月で旺衰, and any other value reads as 節月で旺衰.
    /// </summary>
    public WangShuaiMonthMode WangShuaiMonth { get; init; }

    /// <summary>
    /// Order takes effect only when this is UserDefined and Order has exactly five entries;
    /// otherwise JudgementTable falls back to StandardOrder. For example, UserDefined with a
    /// four-entry order ranks by the standard order, and DescribeAxes prints 標準序列 because OrderOf
    /// returns the StandardOrder instance itself.
    /// </summary>
    public JudgementProfileKind JudgementProfile { get; init; }

    /// <summary>ユーザー定義の序列（上位から5型）。標準序列のときは null。</summary>
    public IReadOnlyList<TiYongRelation>? Order { get; init; }

    /// <summary>全軸を1行で表す（例: 旧正月切替・暦日0時・閏月は本月と同数・節月で旺衰・標準序列）。</summary>
    public string DescribeAxes() => string.Join("・",
        YearBoundary == YearBoundary.Risshun ? "立春切替" : "旧正月切替",
        DayBoundary == DayBoundary.LateZiNextDay ? "23時から翌日（晩子時）" : "暦日0時",
        LeapMonth == LeapMonthMode.NextMonth ? "閏月は次月" : "閏月は本月と同数",
        WangShuaiMonth == WangShuaiMonthMode.LunarMonth ? "旧暦の月で旺衰" : "節月で旺衰",
        ReferenceEquals(JudgementTable.OrderOf(this), JudgementTable.StandardOrder)
            ? "標準序列"
            : "序列 " + string.Join("＞", JudgementTable.OrderOf(this).Select(FiveElementRules.ToJa)));
}

/// <summary>既定の流派プリセット。</summary>
public static class BaikaProfilePresets
{
    /// <summary>旧正月・暦日0時・本月同数・節月・標準序列。</summary>
    public static BaikaProfile Standard { get; } = new() { Id = "STANDARD", DisplayName = "標準（旧正月・暦日0時・本月同数・節月）" };

    /// <summary>立春で年を、23時（晩子時）で日を切り替える。ほかは標準。</summary>
    public static BaikaProfile RisshunLateZi { get; } = new()
    {
        Id = "RISSHUN_LATEZI",
        DisplayName = "立春・晩子時（立春切替・23時切替）",
        YearBoundary = YearBoundary.Risshun,
        DayBoundary = DayBoundary.LateZiNextDay,
    };

    /// <summary>ユーザー定義流派。指定しない軸は標準のまま。</summary>
    public static BaikaProfile UserDefined(
        YearBoundary yearBoundary = YearBoundary.LunarNewYear,
        DayBoundary dayBoundary = DayBoundary.Midnight,
        LeapMonthMode leapMonthMode = LeapMonthMode.SameAsMonth,
        WangShuaiMonthMode wangShuaiMonthMode = WangShuaiMonthMode.SolarTerm,
        JudgementProfileKind judgementProfile = JudgementProfileKind.Standard,
        IReadOnlyList<TiYongRelation>? order = null) => new()
    {
        Id = "USER_DEFINED",
        DisplayName = "ユーザー定義",
        YearBoundary = yearBoundary,
        DayBoundary = dayBoundary,
        LeapMonth = leapMonthMode,
        WangShuaiMonth = wangShuaiMonthMode,
        JudgementProfile = judgementProfile,
        Order = order,
    };
}

/// <summary>体用5型の吉凶序列。</summary>
public static class JudgementTable
{
    /// <summary>用生体＞比和＞体剋用＞体生用＞用剋体。</summary>
    public static IReadOnlyList<TiYongRelation> StandardOrder { get; } =
    [
        TiYongRelation.YongShengTi, TiYongRelation.BiHe, TiYongRelation.TiKeYong,
        TiYongRelation.TiShengYong, TiYongRelation.YongKeTi,
    ];

    /// <summary>ユーザー定義判定で序列を持つときはその序列、ほかは標準序列。</summary>
    public static IReadOnlyList<TiYongRelation> OrderOf(BaikaProfile profile) =>
        profile.JudgementProfile == JudgementProfileKind.UserDefined && profile.Order is { Count: 5 } order
            ? order
            : StandardOrder;

    /// <summary>序列の順位（1 が最上位）。</summary>
    public static int Rank(BaikaProfile profile, TiYongRelation relation) =>
        OrderOf(profile).ToList().IndexOf(relation) + 1;
}
