/*
 * Immutable positional records that only carry data, with no logic of their own;
 * BaikaCalendarMonth groups day and hour rows into a single result.
 */
using BaikaPro.Core;
using BaikaPro.Text;

namespace BaikaPro.Application.Operations;

public sealed record BaikaCalendarDay(
    DateOnly Date,
    string Weekday,
    string LunarLabel,
    int YearNo,
    string YearBranch,
    int MonthNo,
    int DayNo,
    int UpperSum,
    string UpperTrigram,
    string DayGanzhi);

public sealed record BaikaHourRow(
    int HourNo,
    string Branch,
    string Range,
    string Trigram);

/// <summary>
/// Record equality compares Days, Hours and Notes by list reference, not by their contents.
/// </summary>
public sealed record BaikaCalendarMonth(
    int Year,
    int Month,
    string Axes,
    IReadOnlyList<BaikaCalendarDay> Days,
    IReadOnlyList<BaikaHourRow> Hours,
    IReadOnlyList<string> Notes);

/// <summary>
/// DayNet is stored exactly as given, with no range check.
/// </summary>
public sealed record BaikaTakujitsuDay(
    DateOnly Date,
    string Weekday,
    string LunarLabel,
    string DayGanzhi,
    string DayBranch,
    string Element,
    string Kind,
    string DayRelation,
    int DayNet);
