/*
 * Carries the appointments, date window and target folder for a calendar export, plus the path,
 * size, event count and message of its result.
 */
namespace BaikaPro.Application.Operations;

/// <summary>
/// 今後数日分の予約一覧を .ics カレンダーファイルに書き出すリクエスト。
/// </summary>
public sealed record IcsExportRequest(
    IReadOnlyList<FortuneKit.Application.Practice.AppointmentDto> Appointments,
    DateOnly FromDate,
    int Days,
    string OutputDirectory);

public sealed record IcsExportResult(
    string OutputPath,
    long BytesWritten,
    int EventCount,
    DateTimeOffset CreatedAt,
    string Message);
