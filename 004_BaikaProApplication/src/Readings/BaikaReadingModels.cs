/*
 * Immutable records that collect every part of a finished reading into one document object. Each
 * is filled through object initializers or constructor arguments and can then change only by
 * copying it with a with expression.
 */
using BaikaPro.Core.Domain;
using BaikaPro.Text;

namespace BaikaPro.Application.Readings;

/// <summary>
/// Every property here except DeepReadings is required, so the compiler rejects an initializer that
/// leaves any of them unset.
/// </summary>
public sealed record BaikaReadingDocument
{
    public required ReadingSubject Subject { get; init; }

    public required string Question { get; init; }

    public required string SubjectKey { get; init; }

    public required BaikaReading Reading { get; init; }

    public required BaikaCastSection Cast { get; init; }

    public required BaikaHexagramSection Hexagrams { get; init; }

    public required BaikaTiYongSection TiYong { get; init; }

    public required BaikaHuHenSection HuHen { get; init; }

    public required BaikaWangShuaiSection WangShuai { get; init; }

    public required IReadOnlyList<BaikaThemeSection> Themes { get; init; }

    public required BaikaExternalSection External { get; init; }

    public required BaikaTimingSection Timing { get; init; }

    public required string Disclaimer { get; init; }

    public required string AiSummary { get; init; }

    /// <summary>
    /// This is the only optional member. When omitted it defaults to an empty list rather than
    /// null. Record equality compares list properties by reference, so separate lists with equal
    /// contents make two documents unequal.
    /// </summary>
    public IReadOnlyList<BaikaDeepReadingGroup> DeepReadings { get; init; } = [];
}

public sealed record BaikaExternalSection
{
    public required IReadOnlyList<BaikaExternalRow> Rows { get; init; }

    public required string Note { get; init; }
}

/// <summary>
/// All six positional parameters are strings, so arguments passed in the wrong order still compile.
/// Callers must follow the declared order.
/// </summary>
public sealed record BaikaExternalRow(
    string Kind,
    string Observation,
    string TrigramLabel,
    string RelationLabel,
    string WangShuaiLabel,
    string Text);

/// <summary>
/// Every member is a required string, so each one needs a value even when a hint does not apply.
/// </summary>
public sealed record BaikaTimingSection
{
    public required string SupportElementLabel { get; init; }

    public required string SameElementLabel { get; init; }

    public required string SupportBranchesLabel { get; init; }

    public required string SameBranchesLabel { get; init; }

    public required string NumberHintsLabel { get; init; }

    public required string Text { get; init; }

    public required string Note { get; init; }
}
