/*
 * Carries a lunar date, leap flag and branch numbers; BranchYear and EffectiveDate are init-only
 * and keep default values when unset.
 */
namespace BaikaPro.Core.Domain;

/// <summary>
/// 旧暦日と年支・時支の番号。
/// Source は算出元を示す。
/// </summary>
public sealed record LunarDateInfo(
    int Year,
    int Month,
    int Day,
    bool IsLeap,
    int YearBranchNo,
    int HourBranchNo,
    string Source)
{
    public int BranchYear { get; init; }

    public DateOnly EffectiveDate { get; init; }
}
