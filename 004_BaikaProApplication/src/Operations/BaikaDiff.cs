/*
 * Turns saved reading history entries into a change report. Build keeps the entries cast on or
 * after a given date and orders them by cast time. It runs Compare on each adjacent pair,
 * recording pairs with differences as steps and counting the rest as unchanged. It then compares
 * the first and last kept entries for the overall change. ToEntry flattens a reading document into
 * a history entry so it can take part in these comparisons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations;

public sealed record BaikaDiffChange(string Field, string Before, string After);

public sealed record BaikaDiffStep(
    BaikaCastHistoryEntry Previous,
    BaikaCastHistoryEntry Next,
    IReadOnlyList<BaikaDiffChange> Changes);

public sealed record BaikaDiffReport(
    IReadOnlyList<BaikaCastHistoryEntry> Considered,
    IReadOnlyList<BaikaDiffStep> ChangedSteps,
    int UnchangedPairs,
    BaikaDiffStep? Overall);

public static class BaikaDiffBuilder
{
    /// <summary>
    /// Checks five fields in a fixed order, so the changes always come out in that order; an empty
    /// list means the two entries match on all five.
    /// </summary>
    public static IReadOnlyList<BaikaDiffChange> Compare(BaikaCastHistoryEntry a, BaikaCastHistoryEntry b)
    {
        List<BaikaDiffChange> c = new List<BaikaDiffChange>();
        // The hexagram is compared by number but reported by name.
        if (a.PrimaryNo != b.PrimaryNo)
        {
            c.Add(new BaikaDiffChange("本卦", a.PrimaryName, b.PrimaryName));
        }

        if (a.TiLabel != b.TiLabel)
        {
            c.Add(new BaikaDiffChange("体", a.TiLabel, b.TiLabel));
        }

        if (a.YongLabel != b.YongLabel)
        {
            c.Add(new BaikaDiffChange("用", a.YongLabel, b.YongLabel));
        }

        if (a.Relation != b.Relation)
        {
            c.Add(new BaikaDiffChange("体用の関係", a.Relation, b.Relation));
        }

        if (a.TiWangShuai != b.TiWangShuai)
        {
            c.Add(new BaikaDiffChange("体の旺衰", a.TiWangShuai, b.TiWangShuai));
        }

        return c;
    }

    public static BaikaDiffReport Build(
        IReadOnlyList<BaikaCastHistoryEntry> entries, DateOnly from)
    {
        // Only the date filter shifts the cast time to CastInput.JstOffset, so an entry's day is
        // its calendar day in that offset; the ordering uses the instant itself.
        var considered = entries
            .Where(e => DateOnly.FromDateTime(e.CastAt.ToOffset(CastInput.JstOffset).DateTime) >= from)
            .OrderBy(e => e.CastAt)
            .ToList();

        var changedSteps = new List<BaikaDiffStep>();
        int unchanged = 0;

        // With n kept entries there are n-1 adjacent pairs; for example, four entries give three
        // pairs, split between changed steps and the unchanged count.
        for (int i = 1; i < considered.Count; i++)
        {
            var changes = Compare(considered[i - 1], considered[i]);
            if (changes.Count == 0)
            {
                unchanged++;
            }
            else
            {
                changedSteps.Add(new BaikaDiffStep(considered[i - 1], considered[i], changes));
            }
        }

        // With fewer than two kept entries, no overall step is built.
        BaikaDiffStep? overall = considered.Count >= 2
            ? new BaikaDiffStep(considered[0], considered[^1],
                Compare(considered[0], considered[^1]))
            : null;

        return new BaikaDiffReport(considered, changedSteps, unchanged, overall);
    }

    public static BaikaCastHistoryEntry ToEntry(
        string customerId, BaikaPro.Application.Readings.BaikaReadingDocument doc)
    {
        var reading = doc.Reading;
        string method = doc.Cast.MethodLabel;
        var primary = doc.Hexagrams.Primary;
        // The entry id is built from the customer, cast time, method, question, profile id and
        // hexagram number.
        return new BaikaCastHistoryEntry(
            JsonCastHistoryStore.MakeEntryId(
                customerId, reading.Input.At, method, doc.Question, reading.Profile.Id, primary.No),
            reading.Input.At,
            method,
            doc.Question,
            reading.Profile.Id,
            primary.No,
            primary.Name,
            doc.Hexagrams.Mutual.Name,
            doc.Hexagrams.Changed.Name,
            doc.TiYong.TiLabel,
            doc.TiYong.YongLabel,
            doc.TiYong.RelationLabel,
            doc.WangShuai.TiStateLabel,
            doc.HuHen.ScoreNet,
            doc.Cast.LunarLabel);
    }
}
