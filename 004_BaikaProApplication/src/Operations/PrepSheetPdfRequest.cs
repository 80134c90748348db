/*
 * Bundles one day's appointments, an output folder and an optional profile, trial flag and theme
 * for building one prep-sheet PDF.
 */
namespace BaikaPro.Application.Operations;

using FortuneKit.Application.Operations;

public sealed record PrepSheetPdfRequest(
    DateOnly TargetDate,
    IReadOnlyList<PrepSheetAppointmentInput> Appointments,
    string OutputDirectory,
    PractitionerProfile? Profile = null,
    bool IsTrial = false,
    string? DesignThemeId = null);
