/*
 * Holds result records for period tracking: one lunar year with its year document, monthly entries
 * and note, and one point on a lifetime curve keyed by age and year.
 */
using System.Collections.Generic;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Rulesets;

namespace BaikaPro.Application.Operations;

public sealed record BaikaTechoYear(
    int LunarYear,
    string LifeHexagram,
    string LifeTi,
    string Axes,
    BaikaPeriodDocument YearDoc,
    IReadOnlyList<BaikaTechoMonth> Months,
    string Note);

public sealed record BaikaCurvePoint(
    int Age,
    int Year,
    int Net,
    TiYongRelation? Relation,
    string RelationLabel,
    string HexagramName,
    string StateLabel);
