/*
 * Builds the data for a family chart from one member list. BuildMembers runs first and pairs each
 * display name with its life hexagram and Ti label. BuildPairs and BuildTimeline then work from
 * the Person kept on each member. Pairs come from the compatibility composer, and timeline cells
 * come from yearly readings based on each member's life reading.
 */
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations;

/// <summary>家族運勢表（関係マトリクス）PDF結果</summary>
public sealed record FamilyMatrixPdfResult(
    string OutputPath, long BytesWritten, int PageCount,
    int PairCount, DateTimeOffset CreatedAt, string Message);

/// <summary>
/// 家族計算出力。メンバー一覧・2人ずつの関係マトリクス・
/// 12年推移（名前×12年）を算出する。
/// </summary>
public static class BaikaFamilyMatrixBuilder
{
    /// <summary>
    /// Each timeline row covers this many consecutive years, from fromYear up to fromYear + 11.
    /// </summary>
    public const int TimelineYears = 12;

    /// <summary>合計点の記号: 80以上◎／65以上○／50以上△／それ未満▲</summary>
    public static string GradeSymbol(int total) =>
        total >= 80 ? "◎" : total >= 65 ? "○" : total >= 50 ? "△" : "▲";

    /// <summary>メンバー: 表示名・生卦・体用・誕生日</summary>
    public static IReadOnlyList<BaikaFamilyMember> BuildMembers(
        BaikaPro.Application.Readings.BaikaReadingComposer composer,
        IReadOnlyList<BaikaPro.Application.Compatibility.BaikaCompatibilityPerson> people,
        BaikaPro.Rulesets.BaikaProfile profile)
        => people.Select(p =>
        {
            var life = composer.ComposeLife(p.ToSubject(), p.BirthJst, p.BirthTimeKnown, profile);
            return new BaikaFamilyMember(p.DisplayName, life.Hexagrams.Primary.Name,
                life.TiYong.TiLabel, DateOnly.FromDateTime(p.BirthJst), p);
        }).ToList();

    /// <summary>2人ずつの関係マトリクス（総合・家族・恋愛・友人スコア）</summary>
    public static IReadOnlyList<BaikaFamilyPair> BuildPairs(
        BaikaPro.Application.Compatibility.IBaikaCompatibilityComposer compat,
        IReadOnlyList<BaikaFamilyMember> members,
        BaikaPro.Rulesets.BaikaProfile profile,
        DateTime atJst)
    {
        var pairs = new List<BaikaFamilyPair>();
        // Starting j at i + 1 yields each unordered pair once and no self-pairs, so 4 members give
        // 6 pairs.
        for (var i = 0; i < members.Count; i++)
            for (var j = i + 1; j < members.Count; j++)
            {
                var doc = compat.Compose(new BaikaPro.Application.Compatibility.BaikaCompatibilityRequest(
                    members[i].Person, members[j].Person, atJst, profile));
                // First throws if the document has no score with that theme id, and the exception
                // ends the whole build.
                int Score(string id) => doc.Scores.First(s => s.ThemeId == id).Score;
                pairs.Add(new BaikaFamilyPair(i, j, members[i].DisplayName, members[j].DisplayName,
                    doc.PersonALifeHexagram, doc.PersonBLifeHexagram,
                    doc.PersonATiLabel, doc.PersonBTiLabel,
                    doc.AToBLabel, doc.BToALabel, doc.RelationText,
                    Score("overall"), Score("family"), Score("love"), Score("friend")));
            }
        return pairs;
    }

    /// <summary>12年推移（名前×12年）</summary>
    public static IReadOnlyList<BaikaFamilyTimelineRow> BuildTimeline(
        BaikaPro.Application.Readings.BaikaReadingComposer composer,
        IReadOnlyList<BaikaFamilyMember> members,
        BaikaPro.Rulesets.BaikaProfile profile,
        int fromYear)
    {
        var rows = new List<BaikaFamilyTimelineRow>();
        foreach (var m in members)
        {
            var subject = m.Person.ToSubject();
            // The life reading is composed again here, and its Reading is the base for every year
            // in the row.
            var life = composer.ComposeLife(subject, m.Person.BirthJst, m.Person.BirthTimeKnown, profile);
            var cells = new List<BaikaFamilyTimelineCell>();
            for (var y = fromYear; y < fromYear + TimelineYears; y++)
            {
                // 年から推定年齢
                var age = y - m.BirthDate.Year;
                // Years before birth or past age 100 get an empty cell with a null net and a null
                // relation.
                if (age < 0 || age > 100) { cells.Add(new BaikaFamilyTimelineCell(y, null, null, "")); continue; }
                try
                {
                    var period = composer.ComposeYear(subject, life.Reading, y, profile);
                    cells.Add(new BaikaFamilyTimelineCell(y, period.Net, period.LifeVsPeriodRelation,
                        BaikaSignedText.RelationShort(period.LifeVsPeriodRelation)));
                }
                catch { cells.Add(new BaikaFamilyTimelineCell(y, null, null, "")); }
            }
            rows.Add(new BaikaFamilyTimelineRow(m.DisplayName, cells));
        }
        return rows;
    }
}
