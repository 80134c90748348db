/*
 * Finds, for one customer or a list of them, the yearly reading changes and birthdays that fall in
 * a date window, each with two lines of note wording. DetectAll calls Detect for each customer.
 * Detect clamps the month count and calls DetectRange. DetectRange composes the life reading once,
 * then walks every calendar year the window touches. Events are sorted by date, so the same input
 * always gives the same list.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;
using FortuneKit.Domain;

namespace BaikaPro.Application.Operations;

/// <summary>
/// フォロー — お客様に近づく流年卦の切替と誕生日を求める。
/// 完全決定的: 同じ命主と期間には常に同じイベント列を返す。
/// </summary>
/// <remarks>
/// 分類:
/// - <see cref="FollowUpEvent.Kind"/>「流年卦の切替」 — 旧正月（既定）または立春で流年卦が変わる日。
///   文面には新しい年の卦と、終身卦の体との関係を添える。
/// - <see cref="FollowUpEvent.Kind"/>「誕生日」 — その年の誕生月日（その月に無い日は月末へ寄せる）。1900〜2100年・0〜100歳の範囲のみ。
/// </remarks>
public static class BaikaFollowUpDetector
{
    /// <summary>フォロー候補の既定流派。</summary>
    public static BaikaProfile DefaultProfile => BaikaProfilePresets.Standard;

    /// <summary>与えた期間（fromExclusive より後・toInclusive まで）に近づく流年の切替と
    /// 誕生日を時系列（同日は種別の序数順）で返す。</summary>
    public static IReadOnlyList<FollowUpEvent> DetectRange(
        BaikaReadingComposer composer,
        string customerId,
        string customerName,
        DateOnly birthDate,
        TimeOnly? birthTime,
        Gender gender,
        DateOnly fromExclusive,
        DateOnly toInclusive,
        BaikaProfile? profile = null)
    {
        var p = profile ?? DefaultProfile;
        var events = new List<FollowUpEvent>();
        var lunar = new LunarConverter();

        // 終身卦・体用（流年の解説・文面へ差し込む文脈）はお客様ごとに一度だけ作る
        var subject = new ReadingSubject(customerName, customerId, birthDate, gender);
        // An unknown birth time falls back to noon, and the flag passed alongside tells the
        // composer whether a time was really given.
        var birthJst = birthDate.ToDateTime(birthTime ?? new TimeOnly(12, 0));
        BaikaReadingDocument document;
        try
        {
            document = composer.ComposeLife(subject, birthJst, birthTime is not null, p);
        }
        catch
        {
            // If the life reading cannot be composed, this customer yields no events, and
            // DetectAll still goes on with the other customers.
            return events; // 算出不能（極めて稀）— 安全側に空
        }

        // Walks every calendar year the window touches: a window from 2024-12-15 to 2025-03-15
        // checks both 2024 and 2025.
        for (var year = fromExclusive.Year; year <= toInclusive.Year; year++)
        {
            // A failure here skips only this year's change; the birthday check below still runs
            // for the same year.
            try
            {
                var newYear = p.YearBoundary == YearBoundary.LunarNewYear
                    ? lunar.LunarNewYear(year)
                    : DateOnly.FromDateTime(lunar.RisshunAt(year));
                // Keeps the same window rule as birthdays: the day must come after the start day
                // and be no later than the end day.
                if (newYear is { } ny && ny > fromExclusive && ny <= toInclusive)
                {
                    var period = composer.ComposeYear(subject, document.Reading, year, p);
                    events.Add(new FollowUpEvent(customerId, customerName, ny, "流年卦の切替",
                        $"{year}年の流年卦に切り替わります　{period.Hexagrams.Primary.Name}",
                        $"終身卦の体（{document.TiYong.TiLabel}）との関係：{period.RelationLabel}　年の切替＝{(p.YearBoundary == YearBoundary.LunarNewYear ? "旧正月" : "立春")}"));
                }
            }
            catch { /* その年の切替日を決めかねた場合は飛ばす */ }

            if (year is >= 1900 and <= 2100)
            {
                // A day missing from the month moves to that month's last day: a Feb 29 birthday
                // in 2025 gives Feb 28.
                var day = Math.Min(birthDate.Day, DateTime.DaysInMonth(year, birthDate.Month));
                var date = new DateOnly(year, birthDate.Month, day);
                var nenrei = year - birthDate.Year;
                // Ages run from 0 to 100 inclusive, so years before the birth year are dropped.
                if (date > fromExclusive && date <= toInclusive && nenrei >= 0 && nenrei <= 100)
                    events.Add(new FollowUpEvent(customerId, customerName, date, "誕生日",
                        $"{nenrei}歳の誕生日",
                        $"終身卦 {document.Hexagrams.Primary.Name}（体 {document.TiYong.TiLabel}）"));
            }
        }

        // Comparing the kind text by ordinal breaks same-day ties without depending on culture.
        return events
            .OrderBy(e => e.Date)
            .ThenBy(e => e.Kind, StringComparer.Ordinal)
            .ToList();
    }

    /// <summary>便宜入口: today から months か月（1〜3に丸める）先までの期間（内部で範囲抽出に落とす）。</summary>
    public static IReadOnlyList<FollowUpEvent> Detect(
        BaikaReadingComposer composer,
        string customerId,
        string customerName,
        DateOnly birthDate,
        TimeOnly? birthTime,
        Gender gender,
        DateOnly today,
        int months,
        BaikaProfile? profile = null) =>
        DetectRange(composer, customerId, customerName, birthDate, birthTime, gender,
            today, today.AddMonths(Math.Clamp(months, 1, 3)), profile);

    /// <summary>お客様一覧（タプル列）から合併して日付・お客様名の順に並べる。</summary>
    public static IReadOnlyList<FollowUpEvent> DetectAll(
        BaikaReadingComposer composer,
        IEnumerable<(string CustomerId, string CustomerName, DateOnly BirthDate, TimeOnly? BirthTime, Gender Gender)> customers,
        DateOnly today,
        int months,
        BaikaProfile? profile = null)
    {
        var all = new List<FollowUpEvent>();
        foreach (var c in customers)
            all.AddRange(Detect(composer, c.CustomerId, c.CustomerName, c.BirthDate, c.BirthTime,
                c.Gender, today, months, profile));
        // OrderBy is stable, so one customer's same-day events keep their kind order after sorting
        // by date and name.
        return all
            .OrderBy(e => e.Date)
            .ThenBy(e => e.CustomerName, StringComparer.Ordinal)
            .ToList();
    }
}
