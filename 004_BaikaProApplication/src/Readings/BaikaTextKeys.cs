/*
 * Shared string keys for text lookup: themes, trigram roles, stages, periods and
 * external-observation markers, plus helpers that turn domain enums into keys.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Readings;

public static class BaikaTextKeys
{
    public const string ThemeGeneral = "general";
    public const string ThemeLove = "love";
    public const string ThemeWork = "work";
    public const string ThemePeople = "people";
    public const string ThemeMoney = "money";
    public const string ThemeHealth = "health";

    /// <summary>
    /// Lists the six theme keys in this fixed order.
    /// </summary>
    public static readonly IReadOnlyList<string> Themes =
    [
        ThemeGeneral, ThemeLove, ThemeWork, ThemePeople, ThemeMoney, ThemeHealth,
    ];

    public const string RoleTi = "ti";
    public const string RoleYong = "yong";
    public const string RoleHu = "hu";
    public const string RoleBian = "bian";

    public const string StageMutual = "mutual";
    public const string StageChanged = "changed";

    public const string PeriodYear = "year";
    public const string PeriodMonth = "month";
    public const string PeriodDay = "day";

    public const string ExternalAnyKind = "*";
    public const string ExternalUnrecognized = "Unrecognized";

    /// <summary>
    /// Enum ToString yields the member name, so renaming an enum member changes the key it
    /// produces.
    /// </summary>
    public static string Relation(TiYongRelation r) => r.ToString();
    public static string Element(FiveElement e) => e.ToString();
    public static string State(WangShuai w) => w.ToString();

    /// <summary>
    /// Both mutual trigrams share "hu" and both changed trigrams share "bian". Any other value,
    /// including an undefined cast integer, throws.
    /// </summary>
    public static string Role(TrigramRoleKind kind) => kind switch
    {
        TrigramRoleKind.Ti => RoleTi,
        TrigramRoleKind.Yong => RoleYong,
        TrigramRoleKind.TiHu or TrigramRoleKind.YongHu => RoleHu,
        TrigramRoleKind.ChangedTi or TrigramRoleKind.ChangedYong => RoleBian,
        _ => throw new ArgumentOutOfRangeException(nameof(kind)),
    };
}
