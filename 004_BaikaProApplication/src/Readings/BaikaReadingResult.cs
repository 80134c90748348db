/*
 * Immutable records that a reading builds once and display code then reads. The body/function and
 * seasonal-strength sections share one row record, so each trigram role has the same five text
 * fields in both.
 */
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Readings;

/// <summary>
/// Every property is required, so an object initializer that leaves one out fails to compile, and
/// init accessors fix the values after construction.
/// </summary>
public sealed record BaikaTiYongSection
{
    public required string TiLabel { get; init; }
    public required string YongLabel { get; init; }
    public required string TiPositionLabel { get; init; }
    public required string RelationLabel { get; init; }
    public required string RelationMeaning { get; init; }
    public required string RankPosition { get; init; }
    /// <summary>
    /// Generated record equality compares this list by reference, not element by element.
    /// </summary>
    public required IReadOnlyList<BaikaRoleRow> Roles { get; init; }
}

public sealed record BaikaRoleRow(
    string RoleLabel,
    string TrigramLabel,
    string RelationLabel,
    string WangShuaiLabel,
    string Text);

public sealed record BaikaHuHenSection
{
    public required string MutualTiText { get; init; }
    public required string MutualYongText { get; init; }
    public required string ChangedText { get; init; }
    /// <summary>
    /// These scores are plain integers with no range check here.
    /// </summary>
    public required int ScoreSupport { get; init; }
    public required int ScoreDrain { get; init; }
    public required int ScoreControl { get; init; }
    public required int ScoreNet { get; init; }
    public required string ScoreNote { get; init; }
}

public sealed record BaikaWangShuaiSection
{
    public required string MonthBranchLabel { get; init; }
    public required string BasisLabel { get; init; }
    public required string TiStateLabel { get; init; }
    public required string TiStateText { get; init; }
    public required IReadOnlyList<BaikaRoleRow> Rows { get; init; }
}

/// <summary>
/// Positional record, so all three strings take part in value equality.
/// </summary>
public sealed record BaikaThemeSection(
    string ThemeId,
    string Label,
    string Text);
