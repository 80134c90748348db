/*
 * Holds one appointment's prep-sheet entry: client, time, topic, status and memo, plus life
 * summary, snapshot, past summaries and recent changes. Only UnmatchedReason may be left out.
 */
namespace BaikaPro.Application.Operations;

public sealed record PrepSheetAppointmentInput(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    string Theme,
    string Status,
    string Memo,
    string? LifeSummary,
    BaikaCockpitSnapshot? Snapshot,
    string? LastReadingSummary,
    string? LastCockpitNoteSummary,
    IReadOnlyList<PrepSheetChange> RecentChanges,
    string? UnmatchedReason = null);
