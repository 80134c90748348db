/*
 * Immutable positional records carry reading results to views. They store values as given, with
 * value equality and no validation, so the builder must keep related fields consistent, such as
 * Net beside Support, Drain and Control.
 */
namespace BaikaPro.Presentation.Models;

public sealed record RationaleStep(string Stage, string Basis);

/// <summary>
/// MarkedLine is not checked against the length of Lines.
/// </summary>
public sealed record HexagramCardModel(
    string Role,
    int No,
    string Name,
    string Reading,
    string Keyword,
    string Brief,
    IReadOnlyList<bool> Lines,
    int MarkedLine,
    string UpperLabel,
    string LowerLabel,
    string UpperRole,
    string LowerRole,
    bool UpperIsTi);

public sealed record SchoolCompareRow(
    string MethodName,
    string LunarLabel,
    string PrimaryName,
    string MutualName,
    string ChangedName,
    string MovingLine,
    string TiYongLabel,
    string RelationLabel,
    string TiWangShuai,
    string DifferenceMemo,
    bool IsBaseline);

public sealed record FortuneCycleRow(
    string Label,
    string HexagramName,
    string RelationLabel,
    int Support,
    int Drain,
    int Control,
    int Net,
    bool IsCurrent,
    string Text);
