/*
 * Converts Japan-time instants into lunar calendar data: the lunar date, new-year and month-start
 * dates, the start of spring, and hour and solar-term month branch numbers.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

/// <summary>
/// 日本時刻の天文暦による変換。
/// </summary>
public interface ILunarConverter
{
    /// <summary>
    /// The caller must choose the day boundary; the year boundary defaults to the lunar new year.
    /// </summary>
    LunarDateInfo ToLunar(DateTime jst, DayBoundary dayBoundary,
        YearBoundary yearBoundary = YearBoundary.LunarNewYear);
    /// <summary>旧正月の日本側日付(JST)。解決できれば null ではない。</summary>
    DateOnly? LunarNewYear(int lunarYear);
    DateTime RisshunAt(int year);
    DateOnly? MonthStart(int lunarYear, int month, bool isLeap);
    /// <summary>子刻切替後の時刻から時支番号(1子..12亥)。</summary>
    int HourBranchNo(DateTime jst);
    /// <summary>正規節月規則で判定した月支番号。</summary>
    int SetsuMonthBranch(DateTime jst);
}
