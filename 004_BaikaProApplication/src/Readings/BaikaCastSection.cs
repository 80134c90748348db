/*
 * Carries one finished casting as an immutable value: every property is required and init-only, so
 * the builder must set all of them in a single object initializer and cannot change them
 * afterwards.
 */
using System;
using System.Collections.Generic;

namespace BaikaPro.Application.Readings;

/// <summary>時刻・暦日情報と上下卦・動爻の組み立て情報を表すセクション。</summary>
public sealed record BaikaCastSection
{
    public required string MethodLabel { get; init; }
    public required DateTime CastAtJst { get; init; }
    public required string LunarLabel { get; init; }
    public required string YearBranchLabel { get; init; }
    public required string HourBranchLabel { get; init; }
    public required bool IsTimeCast { get; init; }
    public required int YearNo { get; init; }
    public required int MonthNo { get; init; }
    public required int DayNo { get; init; }
    public required int HourNo { get; init; }
    public required int UpperSum { get; init; }
    public required int LowerSum { get; init; }
    public required int UpperNo { get; init; }
    public required int LowerNo { get; init; }
    /// <summary>
    /// Nothing here checks that this number matches MovingLineLabel or lies in any range.
    /// </summary>
    public required int MovingLine { get; init; }
    public required string MovingLineLabel { get; init; }

    public required string UpperFormula { get; init; }
    public required string LowerFormula { get; init; }
    public required string MovingFormula { get; init; }

    /// <summary>
    /// Record equality compares this list by reference, so two sections with the same notes in
    /// different list instances are not equal.
    /// </summary>
    public required IReadOnlyList<string> Notes { get; init; }

    public required string SchoolAxes { get; init; }

    public required string ProfileDisplayName { get; init; }
    public required string RulesetId { get; init; }
    public required string RulesetVersion { get; init; }
}
