/*
 * Immutable result records for readings. Each period document carries the period's cast and
 * hexagram sections, the tallied scores, the element balance and the fortune text. A monthly
 * series groups such documents under one subject key and lunar year.
 */
using BaikaPro.Core.Domain;
namespace BaikaPro.Application.Readings;

public sealed record BaikaPeriodDocument
{
    public required string PeriodKind { get; init; }
    public required string Label { get; init; }

    public required string SubjectKey { get; init; }

    public required BaikaCastSection Cast { get; init; }
    public required BaikaHexagramSection Hexagrams { get; init; }

    public required string LifeTiLabel { get; init; }
    public required string PeriodTiLabel { get; init; }
    public required string RelationLabel { get; init; }
    public required int Support { get; init; }
    public required int Drain { get; init; }
    public required int Control { get; init; }
    public required int Net { get; init; }
    /// <summary>
    /// Records compare this list by reference, not by its contents, so equal-looking documents with
    /// separate lists are unequal.
    /// </summary>
    public required IReadOnlyList<(string Element, int Count)> ElementBalance { get; init; }

    public required string FortuneText { get; init; }
    public required string Note { get; init; }

    /// <summary>
    /// These three relations are optional and stay null unless the builder sets them.
    /// </summary>
    public TiYongRelation? PeriodTiYongRelation { get; init; }
    public WangShuai? PeriodTiWangShuai { get; init; }
    public TiYongRelation? LifeVsPeriodRelation { get; init; }
}

/// <summary>
/// Record equality compares Months by reference as well.
/// </summary>
public sealed record BaikaMonthlySeries(
    string SubjectKey, int LunarYear,
    IReadOnlyList<BaikaPeriodDocument> Months);
