/*
 * The port behind the practice use cases, and the use cases themselves. Revenue is summed here
 * from the stored appointments, by the local month of each appointment's date and time.
 */
using System.Globalization;

namespace FortuneKit.Application.Practice;

/// <summary>予約の保存先。</summary>
public interface IPracticeRepository
{
    /// <summary>表がなければ作る（何度呼んでもよい）。</summary>
    Task InitializeAsync(CancellationToken cancellationToken = default);
    Task<AppointmentDto> CreateAppointmentAsync(CreateAppointmentRequest request, CancellationToken cancellationToken = default);
    /// <summary>予約日時の新しい順に最大 limit 件。</summary>
    Task<IReadOnlyList<AppointmentDto>> ListAppointmentsAsync(int limit, CancellationToken cancellationToken = default);
}

/// <summary>予約ストアを初期化する。</summary>
public sealed class InitializePracticeStoreUseCase(IPracticeRepository repository)
{
    public Task ExecuteAsync() => repository.InitializeAsync();
}

/// <summary>予約を登録する。</summary>
public sealed class CreateAppointmentUseCase(IPracticeRepository repository)
{
    public Task<AppointmentDto> ExecuteAsync(CreateAppointmentRequest request) => repository.CreateAppointmentAsync(request);
}

/// <summary>予約一覧を返す。</summary>
public sealed class ListAppointmentsUseCase(IPracticeRepository repository)
{
    public Task<IReadOnlyList<AppointmentDto>> ExecuteAsync(int limit) => repository.ListAppointmentsAsync(limit);
}

/// <summary>今月・通算の件数と売上、今後の予約件数を集計する。</summary>
public sealed class GetRevenueSummaryUseCase(IPracticeRepository repository)
{
    public async Task<RevenueSummaryDto> ExecuteAsync()
    {
        // int.MaxValue as the limit fetches every appointment, so each summary reads the whole
        // store into memory.
        var all = await repository.ListAppointmentsAsync(int.MaxValue);
        var now = DateTimeOffset.Now;
        // ScheduledAt is converted to local time before the month test. An appointment at 23:30
        // UTC on a month's last day therefore counts in the next month at UTC+9.
        var month = all.Where(a => SameMonth(a.ScheduledAt.ToLocalTime(), now)).ToList();
        return new RevenueSummaryDto(
            month.Count, month.Sum(a => (long)a.Fee),
            all.Count, all.Sum(a => (long)a.Fee),
            all.Count(a => a.ScheduledAt > now));
    }

    private static bool SameMonth(DateTimeOffset a, DateTimeOffset b) => a.Year == b.Year && a.Month == b.Month;
}

/// <summary>直近 months か月（今月を含む、古い順）の月別件数と売上。予約のない月は 0 件の行になる。</summary>
public sealed class GetMonthlyRevenueUseCase(IPracticeRepository repository)
{
    public async Task<IReadOnlyList<MonthlyRevenueDto>> ExecuteAsync(int months)
    {
        var all = await repository.ListAppointmentsAsync(int.MaxValue);
        // The key uses the invariant culture, so it matches the month strings built below. A
        // missing key yields an empty group, which gives a 0-count, 0-revenue row.
        var byMonth = all.ToLookup(a => a.ScheduledAt.ToLocalTime().ToString("yyyy/MM", CultureInfo.InvariantCulture));
        // A months value below 1 is treated as 1. For months = 3 in July, first is 1 May, giving
        // May, June and July.
        var first = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1 - Math.Max(months, 1));
        return Enumerable.Range(0, Math.Max(months, 1))
            .Select(i => first.AddMonths(i).ToString("yyyy/MM", CultureInfo.InvariantCulture))
            .Select(m => new MonthlyRevenueDto(m, byMonth[m].Count(), byMonth[m].Sum(a => (long)a.Fee)))
            .ToList();
    }
}
