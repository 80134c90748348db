/*
 * The period part of BaikaReadingComposer: turns a year, month or day reading, judged against the
 * life reading, into a period document. The cast and hexagram sections are built as for a cast;
 * the fortune prose is looked up by the period kind and the relation of the life Ti to the
 * period's Ti.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Readings;

public sealed partial class BaikaReadingComposer
{
    /// <summary>
    /// The subject key is the life key (empty question, the life reading's input) followed by the
    /// kind and the period label, so a period document always starts with its life key.
    /// </summary>
    private BaikaPeriodDocument BuildPeriod(string kind, ReadingSubject subject, BaikaReading life, PeriodReading period, BaikaProfile profile)
    {
        var analysis = period.Reading.Analysis;
        return new BaikaPeriodDocument
        {
            PeriodKind = kind,
            Label = period.Label,
            SubjectKey = BaikaSubjectKey.Build(subject, "", life.Input, profile) + "|" + kind + "|" + period.Label,
            Cast = BuildCast(period.Reading),
            Hexagrams = BuildHexagrams(period.Reading.Hexagrams),
            LifeTiLabel = RationaleLabels.Trigram(period.LifeTi),
            PeriodTiLabel = RationaleLabels.Trigram(analysis.TiYong.TiTrigram),
            RelationLabel = RationaleLabels.Relation(period.LifeTiVsPeriodTi),
            Support = period.Support,
            Drain = period.Drain,
            Control = period.Control,
            Net = period.Net,
            // Five rows in element order (木火土金水); an element the tally lacks counts 0.
            ElementBalance = Enum.GetValues<FiveElement>()
                .Select(e => (RationaleLabels.Element(e), period.ElementBalance.GetValueOrDefault(e)))
                .ToList(),
            FortuneText = text.FindFortune(kind, BaikaTextKeys.Relation(period.LifeTiVsPeriodTi)) ?? "",
            Note = PeriodNoteText,
            PeriodTiYongRelation = analysis.TiYong.Relation,
            PeriodTiWangShuai = analysis.Ti.WangShuai,
            LifeVsPeriodRelation = period.LifeTiVsPeriodTi
        };
    }
}
