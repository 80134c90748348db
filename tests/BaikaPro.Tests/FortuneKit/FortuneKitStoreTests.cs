/*
 * FortuneKit's stores against real files in a temporary folder: customers and reading sessions and
 * appointments on SQLite (the schema made by the Initialize use cases), and the JSON app state and
 * practitioner profile.
 */
using System.Globalization;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Practice;
using FortuneKit.Data.Sqlite;
using FortuneKit.Domain;

namespace BaikaPro.Tests.FortuneKit;

public sealed class FortuneKitStoreTests : IDisposable
{
    /// <summary>
    /// The folder is not created here; the stores create the parts they need. This is why Dispose
    /// checks that it exists.
    /// </summary>
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "fk-tests-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Each call builds a new factory on the same path, so every repository in one test shares one
    /// database file under "data".
    /// </summary>
    private SqliteConnectionFactory Db() => new(new SqliteDataOptions { DatabasePath = Path.Combine(_dir, "data", "app.db") });

    [Fact]
    public async Task Customers_are_created_searched_and_deleted_with_their_sessions()
    {
        var repo = new SqliteCustomerRepository(Db());
        // The schema has to exist before any use case writes to it.
        await new InitializeCustomerStoreUseCase(repo).ExecuteAsync();
        var create = new CreateCustomerUseCase(repo);
        var hanako = await create.ExecuteAsync(new CreateCustomerRequest("梅田 花子", "うめだ はなこ", new DateOnly(1990, 1, 2), new TimeOnly(7, 30), Gender.Female, "", "メモ"));
        var taro = await create.ExecuteAsync(new CreateCustomerRequest("松本 太郎", "まつもと たろう", new DateOnly(1985, 5, 6), null, Gender.Male, "", ""));
        var record = new CreateReadingSessionUseCase(repo);
        // Two sessions are recorded in this order. The later theme is the one search reports as
        // LastReadingTheme, and it is first in the session list.
        await record.ExecuteAsync(new CreateReadingSessionRequest(hanako.CustomerId, "STANDARD", "時間起卦", "", "", "", "", ""));
        await record.ExecuteAsync(new CreateReadingSessionRequest(hanako.CustomerId, "STANDARD", "時間起卦：転職", "", "", "", "", ""));

        var search = new SearchCustomersUseCase(repo);
        // Empty search text with a limit of 100 and an offset of 0 returns every customer.
        var all = await search.ExecuteAsync(new CustomerSearchQuery("", 100, 0));
        Assert.Equal(2, all.Count);
        var h = Assert.Single(all, c => c.CustomerId == hanako.CustomerId);
        Assert.Equal(("時間起卦：転職", new TimeOnly(7, 30), Gender.Female), (h.LastReadingTheme, h.BirthTime, h.Gender));
        // A customer with no sessions has a null LastReadingTheme.
        Assert.Null(Assert.Single(all, c => c.CustomerId == taro.CustomerId).LastReadingTheme);
        // Searching on the kana reading finds only the matching customer.
        Assert.Equal(taro.CustomerId, Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("まつもと", 100, 0))).CustomerId);
        var sessions = await new ListReadingSessionsUseCase(repo).ExecuteAsync(hanako.CustomerId, 50);
        Assert.Equal(["時間起卦：転職", "時間起卦"], sessions.Select(s => s.Theme));

        // Deleting a customer also removes that customer's sessions, so the list for the deleted
        // id comes back empty.
        await new DeleteCustomerUseCase(repo).ExecuteAsync(hanako.CustomerId);
        Assert.Equal(taro.CustomerId, Assert.Single(await search.ExecuteAsync(new CustomerSearchQuery("", 100, 0))).CustomerId);
        Assert.Empty(await new ListReadingSessionsUseCase(repo).ExecuteAsync(hanako.CustomerId, 50));
    }

    [Fact]
    public async Task Appointments_are_listed_and_summed_into_revenue()
    {
        var repo = new SqlitePracticeRepository(Db());
        await new InitializePracticeStoreUseCase(repo).ExecuteAsync();
        // This is the first day of the current month in local time. The three appointments fall on
        // that day, 10 days earlier in the previous month, and one day into the next month.
        var monthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
        var create = new CreateAppointmentUseCase(repo);
        var thisMonth = await create.ExecuteAsync(new CreateAppointmentRequest("梅田 花子", new DateTimeOffset(monthStart), 10000, "総合鑑定", "予約", "a,b;c"));
        await create.ExecuteAsync(new CreateAppointmentRequest("松本 太郎", new DateTimeOffset(monthStart.AddDays(-10)), 5000, "相性相談", "予約", ""));
        await create.ExecuteAsync(new CreateAppointmentRequest("竹内 一郎", new DateTimeOffset(monthStart.AddMonths(1).AddDays(1)), 8000, "年運鑑定", "予約", ""));

        var list = await new ListAppointmentsUseCase(repo).ExecuteAsync(50);
        // Appointments are listed newest first: next month, then this month, then the previous
        // month. The created record equals the listed one, so every field round-trips.
        Assert.Equal(["竹内 一郎", "梅田 花子", "松本 太郎"], list.Select(a => a.CustomerName));
        Assert.Equal(thisMonth, list[1]);
        // The argument caps how many appointments are listed.
        Assert.Equal(2, (await new ListAppointmentsUseCase(repo).ExecuteAsync(2)).Count);

        var summary = await new GetRevenueSummaryUseCase(repo).ExecuteAsync();
        // 10000 is the current month's appointment alone. 23000 is 10000 + 5000 + 8000 over all
        // three appointments.
        Assert.Equal(new RevenueSummaryDto(1, 10000, 3, 23000, 1), summary);
        // Two months back from now gives the previous month (5000) and the current month (10000),
        // oldest first, labelled yyyy/MM in the invariant culture. The appointment next month
        // falls outside this window.
        var months = await new GetMonthlyRevenueUseCase(repo).ExecuteAsync(2);
        Assert.Equal(
            [new MonthlyRevenueDto(monthStart.AddMonths(-1).ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 5000),
             new MonthlyRevenueDto(monthStart.ToString("yyyy/MM", CultureInfo.InvariantCulture), 1, 10000)],
            months);
    }

    [Fact]
    public void App_state_and_profile_survive_a_new_store_and_default_when_missing()
    {
        string statePath = Path.Combine(_dir, "state", "app-state.json"), profilePath = Path.Combine(_dir, "profile.json");
        var fallback = new PractitionerProfile("梅花心易プロ鑑定", "", "", "#1F2A30", "梅", "参考情報です。");
        // When nothing is stored yet, the state store returns a default AppStateData and the
        // profile store returns the fallback it was given.
        Assert.Equal(new AppStateData(), new JsonAppStateStore(statePath).Load());
        Assert.Equal(fallback, new JsonPractitionerProfileStore(profilePath, fallback).Load());

        var state = new JsonAppStateStore(statePath);
        state.Save(new AppStateData(null, true, "koubai", true));
        // SetLastPdfFolder changes only the folder and keeps the other saved fields. A new store
        // instance reads the result, so it comes from the file.
        state.SetLastPdfFolder("/tmp/pdf");
        Assert.Equal(new AppStateData("/tmp/pdf", true, "koubai", true), new JsonAppStateStore(statePath).Load());
        var edited = fallback with { PractitionerName = "梅田 花子", Contact = "090-0000-0000" };
        new JsonPractitionerProfileStore(profilePath, fallback).Save(edited);
        Assert.Equal(edited, new JsonPractitionerProfileStore(profilePath, fallback).Load());
    }

    [Fact]
    public void EnsureGregorianCalendar_replaces_a_japanese_era_calendar()
    {
        // Both cultures are saved first because the test changes the process-wide
        // DefaultThreadCurrentCulture, and the finally block puts them back.
        var (current, defaultCulture) = (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture);
        try
        {
            // The clone is writable. With JapaneseCalendar set, "yyyy" would format an era year
            // instead of 2024.
            var ja = (CultureInfo)new CultureInfo("ja-JP").Clone();
            ja.DateTimeFormat.Calendar = new JapaneseCalendar();
            CultureInfo.CurrentCulture = ja;
            AppCulture.EnsureGregorianCalendar();
            // After the call, the current culture prints the Gregorian year, and the default
            // thread culture also uses GregorianCalendar.
            Assert.Equal("2024", new DateTime(2024, 4, 1).ToString("yyyy", CultureInfo.CurrentCulture));
            Assert.IsType<GregorianCalendar>(CultureInfo.DefaultThreadCurrentCulture!.DateTimeFormat.Calendar);
        }
        finally
        {
            (CultureInfo.CurrentCulture, CultureInfo.DefaultThreadCurrentCulture) = (current, defaultCulture);
        }
    }
}
