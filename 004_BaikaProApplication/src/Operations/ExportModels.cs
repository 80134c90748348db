/*
 * Declares the option enums that export requests use: batch kind, lecturer kit level, card colour,
 * size and template, and text report format. Every member has an explicit number, so reordering
 * members keeps the stored or serialised values the same.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core;
using BaikaPro.Core.Domain;

namespace BaikaPro.Application.Operations;

public enum PremiumBatchKind
{
    Techo = 0,
    Diff = 1,
    Monthly = 2
}

public enum LecturerKitLevel
{
    Beginner = 0,
    Intermediate = 1
}

public enum SnsCardColorThemeKind
{
    White = 0,
    Sumi = 1,
    Kinari = 2
}

public enum SnsCardSizeKind
{
    Square = 0,
    Portrait = 1
}

/// <summary>
/// Numbering starts at 1, so default(SnsCardTemplateKind) is 0, which matches no named member.
/// </summary>
public enum SnsCardTemplateKind
{
    TodayCast = 1,
    TiYong = 2,
    TrigramImage = 3
}

public enum TextReportFormat
{
    Txt = 0,
    Rtf = 1
}
