/*
 * Turns the cast calculator and lunar converter into display rows. BuildCalendar casts every day
 * of one Gregorian month at noon, collects its lunar year, month and day numbers, and adds a fixed
 * two-hour branch table. BuildTakujitsu composes a life reading once, then scans a span of days
 * for those whose branch appears in that reading's support or same-element branch lists, and
 * composes a day reading for each hit. Both rely on the injected master data and on the profile,
 * whose boundary and leap-month settings change both the numbers and the warning texts. Every date
 * passed in is first checked against the converter's supported range.
 */
using System.Globalization;

using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>
/// ばいか新暦（西方旧暦）ツールの表示データを組み立てる（UI非依存で検証可能に）。
/// - 万年暦：月末までの各日の旧暦の年支数・月数・日数、および年支数（時支数）・時間区分表
/// - 宅卦：本卦の体を生ずる五行の地支の日・比和の地支の日の一覧（吉凶の意味づけはしない）
/// </summary>
public sealed class BaikaToolsData
{
    private readonly Readings.BaikaReadingComposer _composer;
    private readonly IBaikaMasterProvider _master;
    /// <summary>
    /// _lunar serves direct lunar lookups for report rows and the month-end search, while _cast
    /// gets its own converter plus the master data for full derivations.
    /// </summary>
    private readonly ILunarConverter _lunar;
    private readonly ICastCalculator _cast;

    public BaikaToolsData(Readings.BaikaReadingComposer composer, IBaikaMasterProvider master)
    {
        _composer = composer;
        _master = master;
        _lunar = new LunarConverter();
        _cast = new CastCalculator(_master, new LunarConverter());
    }

    /// <summary>
    /// Indexed by DayOfWeek, whose Sunday is 0, so the array starts with Sunday.
    /// </summary>
    private static readonly string[] Weekdays = { "日", "月", "火", "水", "木", "金", "土" };

    public static string WeekdayOf(DateOnly d) => Weekdays[(int)d.DayOfWeek];

    private static void RequireInRange(DateOnly d)
    {
        // Both bounds are inclusive, and the message carries the supported span together with the
        // rejected date.
        if (d < LunarConverter.MinDate || d > LunarConverter.MaxDate)
            throw new BaikaCalculationException(
                $"日付が対応範囲外です（{LunarConverter.MinDate:yyyy-MM-dd}〜{LunarConverter.MaxDate:yyyy-MM-dd}）: {d:yyyy-MM-dd}");
    }

    /// <summary>万年暦（月末までの各日の旧暦の年支数・月数・日数＋年支数／時間区分説明）</summary>
    public BaikaCalendarMonth BuildCalendar(int year, int month, BaikaProfile profile)
    {
        // Checked before the DateOnly constructor, so a bad month surfaces as the domain exception
        // instead of ArgumentOutOfRangeException.
        if (month < 1 || month > 12)
            throw new BaikaCalculationException($"月は1〜12です: {month}");
        var first = new DateOnly(year, month, 1);
        RequireInRange(first);
        // The day before the next month's first day is the month end: February 2024 gives
        // 2024-03-01 minus one day, which is 2024-02-29. Both ends are checked, so a month
        // straddling a range limit is rejected whole.
        var last = first.AddMonths(1).AddDays(-1);
        RequireInRange(last);

        var days = new List<BaikaCalendarDay>();
        var warnings = new List<string>();
        BaikaCalendarDay? previous = null;
        // A sorted set reports each leap month once and in ascending order, however many of its
        // days fall in the month.
        var leapMonths = new SortedSet<int>();

        for (var d = first; d <= last; d = d.AddDays(1))
        {
            // 各日の正午を基準にする
            var result = _cast.Derive(CastInput.FromTime(d.ToDateTime(new TimeOnly(12, 0))), profile);
            var deriv = result.Derivation;
            var lunar = result.Lunar;
            if (lunar.IsLeap) leapMonths.Add(lunar.Month);
            var current = new BaikaCalendarDay(
                d, WeekdayOf(d),
                RationaleLabels.Lunar(lunar),
                deriv.YearNo, RationaleLabels.BranchByNo(deriv.YearNo),
                deriv.MonthNo, deriv.DayNo, deriv.UpperSum,
                _master.TrigramByNo(deriv.UpperNo).Name,
                BaikaDayBranch.Ganzhi(d));

            // Changes are only detected between consecutive days of this month, so a switch
            // falling on the 1st itself produces no warning.
            if (previous is not null)
            {
                if (previous.YearNo != current.YearNo)
                    warnings.Add($"{d:M月d日}に年支数が{previous.YearNo}（{previous.YearBranch}）から{current.YearNo}（{current.YearBranch}）へ切り替わります"
                                 + $"（年の切替＝{(profile.YearBoundary == YearBoundary.LunarNewYear ? "旧正月" : "立春")}）。");
                // Reported only when the new month number arrives together with lunar day number
                // 1; a month-number change on any other day adds no warning.
                if (previous.MonthNo != current.MonthNo && current.DayNo == 1)
                    warnings.Add($"{d:M月d日}から旧暦の月が替わり、月数が{previous.MonthNo}から{current.MonthNo}になります。");
            }

            days.Add(current);
            previous = current;
        }

        foreach (var m in leapMonths)
            warnings.Add($"この月には閏{m}月の日が含まれます。月数は{(profile.LeapMonth == LeapMonthMode.SameAsMonth ? "本月と同じ数" : "次の月の数")}で数えています（流派設定）。");
        if (profile.DayBoundary == DayBoundary.LateZiNextDay)
            warnings.Add("日の切替が「23時から翌日」の流派です。23時台に起卦するときは、翌日の日数を使います（表は各日の正午を基準にしています）。");
        // Inserted at position 0 after the loop, so this general note always heads the list ahead
        // of the per-day warnings.
        warnings.Insert(0, "各日の正午を基準にした旧暦の年支数・月数・日数です。年支数は子1・丑2…亥12、時支数も同じ番号です。");

        var hours = new List<BaikaHourRow>();
        for (var b = 1; b <= 12; b++)
        {
            // Branch 1 covers 23:00–0:59, and each later branch starts at 2b−3. So b=2 gives
            // 1:00–2:59 and b=12 gives 21:00–22:59, and the % 24 makes branch 1 end at hour 0.
            int start = b == 1 ? 23 : 2 * b - 3;
            int end = (start + 1) % 24;
            hours.Add(new BaikaHourRow(
                b, RationaleLabels.BranchByNo(b),
                $"{start}時00分〜{end}時59分",
                _master.TrigramByHourBranch(b).Name));
        }

        return new BaikaCalendarMonth(year, month, profile.DescribeAxes(), days, hours, warnings);
    }

    /// <summary>
    /// 宅卦（運気日の一覧）。from から days 日の各日の地支を見て、
    /// 本卦の体を生ずる五行の地支の日と、比和の地支の日を抽出する（吉凶の意味づけはしない）。
    /// </summary>
    public BaikaTakujitsuReport BuildTakujitsu(
        BaikaToolsSubject subject, DateOnly from, int days, BaikaProfile profile)
    {
        // Limits a report to at most 366 days; the first and the last day of the span must both
        // lie within the converter's range.
        if (days < 1 || days > 366)
            throw new BaikaCalculationException($"日数は1〜366です: {days}");
        RequireInRange(from);
        RequireInRange(from.AddDays(days - 1));

        // The life reading is composed once, and its timing supplies the branch lists that every
        // day is tested against.
        var composed = _composer.ComposeLife(subject.Subject, subject.BirthJst,
            subject.BirthTimeKnown, profile);
        var timing = composed.Reading.Timing;

        var entries = new List<BaikaTakujitsuDay>();
        int supportN = 0, sameN = 0, failed = 0;
        for (int i = 0; i < days; i++)
        {
            var d = from.AddDays(i);
            var name = BaikaDayBranch.BranchName(d);
            string kind;
            // Support is tested first, so a branch in both lists counts only as a support day.
            // Days in neither list are skipped before any day reading is composed, and they never
            // count as failures.
            if (timing.SupportBranches.Contains(name))
            {
                kind = "体を生ずる五行の日";
                supportN++;
            }
            else if (timing.SameBranches.Contains(name)) { kind = "比和の日"; sameN++; }
            else continue;

            // An exception from the day reading or the lunar lookup drops that day from entries.
            // The day still stays in supportN or sameN, because the counter was already
            // incremented.
            try
            {
                var point = _composer.ComposeDay(subject.Subject, composed.Reading, d, profile);
                var lunar = _lunar.ToLunar(d.ToDateTime(new TimeOnly(12, 0)),
                    profile.DayBoundary, profile.YearBoundary);
                entries.Add(new BaikaTakujitsuDay(
                    d, WeekdayOf(d), RationaleLabels.Lunar(lunar),
                    BaikaDayBranch.Ganzhi(d), name,
                    FiveElementRules.ToJa(TimingAdvisor.BranchElement(BaikaDayBranch.BranchIndex(d))),
                    kind, point.RelationLabel, point.Net));
            }
            catch { failed++; } // 算出できない日は飛ばして件数だけ数える。
        }

        // Empty when every matching day was computed, so the report carries a note only after a
        // failure.
        var note = failed > 0 ? $"暦データ範囲外などで{failed}日分の日運を算出できませんでした。" : "";
        return new BaikaTakujitsuReport(
            composed.Hexagrams.Primary.Name, composed.TiYong.TiLabel,
            FiveElementRules.ToJa(timing.SameElement),
            FiveElementRules.ToJa(timing.SupportElement),
            string.Join("・", timing.SupportBranches),
            string.Join("・", timing.SameBranches),
            from, days, supportN, sameN,
            entries, profile.DescribeAxes(), note);
    }

    /// <summary>
    /// start から、旧暦の同じ月（lunarYear 年 lunarMonth 月、閏月でない）が続く最後の日を探す。
    /// 各日の正午を基準に、年境界設定で旧暦を判定する。
    /// </summary>
    private DateOnly LastDayOfLunarMonth(DateOnly start, BaikaProfile profile, int lunarYear, int lunarMonth)
    {
        // 最大31日先までで打ち切る。
        var cursor = start;
        // Returns the last day whose successor still has the same lunar year and month and is not
        // leap. The result is therefore never more than 31 days after start, and it stops at
        // MaxDate.
        for (int i = 0; i < 31; i++)
        {
            var next = cursor.AddDays(1);
            if (next > LunarConverter.MaxDate) return cursor; // 暦の上限まで来たらそこまで
            // Uses the zi-start day boundary whatever the profile says; only the year boundary
            // comes from the profile.
            var nextInfo = _lunar.ToLunar(next.ToDateTime(new TimeOnly(12, 0)),
                DayBoundary.LateZiNextDay, profile.YearBoundary);
            if (nextInfo.Year != lunarYear || nextInfo.Month != lunarMonth || nextInfo.IsLeap)
                return cursor;
            cursor = next;
        }
        return cursor;
    }

    /// <summary>YYYY/M/D 表記。</summary>
    public static string Gregorian(DateOnly d) =>
        d.ToString("yyyy/M/d", CultureInfo.InvariantCulture);
}
