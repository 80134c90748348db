/*
 * Declares the engine contract. A reading from a request or from a birth date feeds the year,
 * month and day readings, and two readings feed a compatibility check for a theme. Every call
 * takes a profile.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Core.Services;

/// <summary>
/// Period and compatibility calls take BaikaReading values returned by an earlier Reading or
/// LifeHexagram call.
/// </summary>
public interface IBaikaEngine
{
    /// <summary>要求に対する鑑定結果を返す。</summary>
    BaikaReading Reading(BaikaRequest request);

    /// <summary>命卦：生年月日から求める。</summary>
    BaikaReading LifeHexagram(DateTime birthJst, bool birthTimeKnown, BaikaProfile profile);

    /// <summary>年の卦。</summary>
    PeriodReading YearReading(BaikaReading life, int year, BaikaProfile profile);

    /// <summary>月の卦（旧暦の年・月・閏月）。</summary>
    PeriodReading MonthReading(BaikaReading life, int lunarYear, int lunarMonth, bool isLeap, BaikaProfile profile);

    /// <summary>日の卦。</summary>
    PeriodReading DayReading(BaikaReading life, DateOnly day, BaikaProfile profile);

    /// <summary>二人の相性をテーマ別に見る。</summary>
    BaikaCompatibility Compatibility(BaikaReading a, BaikaReading b, string theme, DateTime atJst, BaikaProfile profile);
}
