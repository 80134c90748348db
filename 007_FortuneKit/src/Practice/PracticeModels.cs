/*
 * Requests and rows of the practice store: appointments with their fee, and the revenue figures
 * summed from them.
 */
namespace FortuneKit.Application.Practice;

/// <summary>予約の登録。CustomerName は顧客台帳と結ばない自由記入の名前。</summary>
public sealed record CreateAppointmentRequest(
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>保存された予約1件（Fee は円）。</summary>
public sealed record AppointmentDto(
    string AppointmentId,
    string CustomerName,
    DateTimeOffset ScheduledAt,
    int Fee,
    string Theme,
    string Status,
    string Memo);

/// <summary>売上の集計（今月・通算・今後の予約件数）。月は予約日時の現地時刻で数える。</summary>
public sealed record RevenueSummaryDto(
    int MonthCount,
    long MonthRevenue,
    int TotalCount,
    long TotalRevenue,
    int UpcomingCount);

/// <summary>月別売上の1行（Month は yyyy/MM）。</summary>
public sealed record MonthlyRevenueDto(string Month, int Count, long Revenue);
