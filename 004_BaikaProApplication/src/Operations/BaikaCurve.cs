/*
 * Builds a lifetime fortune curve and condenses it into age blocks. Compute asks the composer for
 * one year reading per age, and Blocks groups those points by the ranges from
 * BaikaLifetimeReport.BlockAges to report each block's average, best and worst year and dominant
 * relation.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

/// <summary>
/// One block of the 10-block lifetime curve: block average, max/min year and
/// the dominant relation within the block.
/// </summary>
public sealed record BaikaCurveBlock(
    int BlockNumber, int StartAge, int EndAge, int Count,
    double AverageNet,
    int MaxNet, int MaxAge, int MinNet, int MinAge,
    TiYongRelation? Dominant, int DominantCount);

public static class BaikaLifetimeCurve
{
    /// <summary>
    /// Returns up to 101 points in age order. A year whose composition throws is dropped, so ages
    /// can be missing.
    /// </summary>
    public static IReadOnlyList<BaikaCurvePoint> Compute(
        BaikaReadingComposer composer, ReadingSubject subject, BaikaReading life,
        int birthYear, BaikaProfile profile)
    {
        var points = new List<BaikaCurvePoint>();
        for (var age = 0; age <= BaikaLifetimeReport.MaxAge; age++)
        {
            var year = birthYear + age;
            try
            {
                var doc = composer.ComposeYear(subject, life, year, profile);
                // A null relation or strength becomes an empty string in the text fields, while
                // Relation itself stays null.
                points.Add(new BaikaCurvePoint(
                    age, year, doc.Net, doc.LifeVsPeriodRelation,
                    (doc.LifeVsPeriodRelation is { } r ? FiveElementRules.ToJa(r) : null) ?? "",
                    doc.Hexagrams.Primary.Name,
                    (doc.PeriodTiWangShuai is { } w ? FiveElementRules.ToJa(w) : null) ?? ""));
            }
            catch { }
        }
        return points;
    }

    public static IReadOnlyList<BaikaCurveBlock> Blocks(
        IReadOnlyList<BaikaCurvePoint> points)
    {
        var blocks = new List<BaikaCurveBlock>();
        for (var block = 0; block < BaikaLifetimeReport.BlockCount; block++)
        {
            var (start, end) = BaikaLifetimeReport.BlockAges(block);
            var p = points.Where(x => x.Age >= start && x.Age <= end).ToList();
            // Empty blocks are skipped, so the result can hold fewer than ten entries while
            // BlockNumber still follows the block index.
            if (p.Count == 0) continue;
            // Ties on Net go to the youngest age, for both the best and the worst year.
            var max = p.OrderByDescending(x => x.Net).ThenBy(x => x.Age).First();
            var min = p.OrderBy(x => x.Net).ThenBy(x => x.Age).First();
            var groups = p.Where(x => x.Relation is not null)
                          .GroupBy(x => x.Relation!.Value).ToList();
            TiYongRelation? dominant = null;
            var dominantCount = 0;
            // Strict greater-than keeps the earlier relation in StandardOrder on a tie: with three
            // points each for two relations, the first listed wins. Points without a relation
            // still count toward Count and the average.
            foreach (var rel in JudgementTable.StandardOrder)
            {
                var g = groups.FirstOrDefault(x => x.Key == rel);
                if (g is not null && g.Count() > dominantCount)
                {
                    dominant = rel;
                    dominantCount = g.Count();
                }
            }
            blocks.Add(new BaikaCurveBlock(
                block + 1, start, end, p.Count,
                p.Average(x => x.Net), max.Net, max.Age, min.Net, min.Age,
                dominant, dominantCount));
        }
        return blocks;
    }
}
