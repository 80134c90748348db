/*
 * The screens' jobs, driven through ShellViewModel as the desktop app builds it: intake and chart,
 * cycles, rule sets, customers, compatibility, practice, the omen journal, tools, PDF, the local AI
 * with and without the llama-server stand-in, and the licence and trial limits. Most tests set
 * IsActivated, the hook the program's own self-test uses, and the sample intake of that self-test.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Presentation.ViewModels;
using BaikaPro.Rulesets;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Licensing;

namespace BaikaPro.Tests.Presentation;

/// <summary>
/// Drives ShellViewModel, built the way the desktop app builds it, screen by screen and asserts on
/// its bound properties. Every test class is in the "shell" collection with parallel runs disabled,
/// because each ShellHost rewrites the process-wide data directory variable. xUnit creates a new
/// ShellTests instance for each test, so each test gets its own host, database and view model.
/// Prepared fills in a fixed intake so the hexagram names are known, and Create adds a customer
/// through the command and returns the selected one. Tests that need a different container build
/// their own ShellHost inside a using.
/// </summary>
[CollectionDefinition("shell", DisableParallelization = true)]
public sealed class ShellCollection;

[Collection("shell")]
public sealed class ShellTests : IDisposable
{
    /// <summary>
    /// A fresh instance per test means every test starts from an empty database and a trial-state
    /// view model.
    /// </summary>
    private readonly ShellHost _host = new();

    public void Dispose() => _host.Dispose();

    /// <summary>The self-test's sample intake, cast at 2026/10/19 14:30 JST (乾為天 → 天沢履).</summary>
    private static ShellViewModel Prepared(ShellHost host)
    {
        var shell = host.Shell;
        // Activation comes before the intake fields; the trial test shows trial mode refusing some
        // birth dates, and that would stop the chart from updating.
        shell.IsActivated = true;
        shell.IntakeDisplayName = "サンプル 花子";
        shell.IntakeGenderText = "女";
        shell.IntakeBirthDateText = "1990/01/01";
        shell.IntakeBirthTimeText = "12:00";
        // With "now" off, the cast uses the date and time fields instead of the clock, so the
        // primary and changed hexagrams are fixed.
        shell.IntakeUseNow = false;
        shell.IntakeQuestion = "仕事の進め方について";
        shell.IntakeCastDateText = "2026/10/19";
        shell.IntakeCastTimeText = "14:30";
        // The chart is recomputed explicitly, so Presenter reflects every field above before the
        // view model is returned.
        shell.RecomputeChart();
        return shell;
    }

    private static CustomerListItem Create(ShellViewModel shell, string name, string birth)
    {
        shell.NewCustomerDisplayName = name;
        shell.NewCustomerBirthDateText = birth;
        shell.NewCustomerBirthTimeText = "12:00";
        shell.NewCustomerGenderText = "女";
        shell.CreateCustomerCommand.Execute(null);
        // Relies on the create command selecting the new customer; the returned item is the same
        // object that appears in Customers.
        return shell.SelectedCustomer!;
    }

    [Fact]
    public async Task Intake_ReadingAndCastNow_ShowTheChart()
    {
        var shell = Prepared(_host);
        Assert.Equal("乾為天", shell.Presenter!.Hexagrams.Primary.Name);
        Assert.Equal("天沢履", shell.Presenter.Hexagrams.Changed.Name);

        // Running the reading switches to the chart screen and fills the preview, which starts
        // with the cast rationale heading.
        await shell.ExecuteReadingCommand.ExecuteAsync(null);
        Assert.Equal(AppScreen.Chart, shell.SelectedScreen);
        Assert.StartsWith("【起卦の根拠】", shell.PreviewText);
        // The length check only shows that both SVG builders produced markup from this presenter.
        Assert.True(BaikaChartSvgBuilder.ThreeHexagramSvg(shell.Presenter!).Length > 200);
        Assert.True(BaikaChartSvgBuilder.TiYongElementSvg(shell.Presenter!).Length > 200);

        // A non-default method is chosen first, so the next assertion shows that casting now
        // switches back to the first catalog method and turns IntakeUseNow on.
        shell.SelectedCastMethodLabel = CastMethodCatalog.All[2].Label;
        shell.CastNowCommand.Execute(null);
        Assert.Equal(CastMethodCatalog.All[0].Label, shell.SelectedCastMethodLabel);
        Assert.True(shell.IntakeUseNow);
        Assert.Equal(3, shell.Presenter!.HexagramCards.Count);
        Assert.True(shell.Presenter.RationaleSteps.Count >= 10);
    }

    /// <summary>A repository whose session save really waits before it writes.</summary>
    private sealed class SlowSessionSaves(ICustomerRepository inner) : ICustomerRepository
    {
        public Task InitializeAsync(CancellationToken c = default) => inner.InitializeAsync(c);
        public Task<IReadOnlyList<CustomerListItemDto>> SearchAsync(CustomerSearchQuery q, CancellationToken c = default) => inner.SearchAsync(q, c);
        public Task<CustomerListItemDto> CreateAsync(CreateCustomerRequest r, CancellationToken c = default) => inner.CreateAsync(r, c);
        public Task UpdateAsync(string id, CreateCustomerRequest r, CancellationToken c = default) => inner.UpdateAsync(id, r, c);
        public Task DeleteAsync(string id, CancellationToken c = default) => inner.DeleteAsync(id, c);
        public Task<IReadOnlyList<ReadingSessionDto>> ListReadingSessionsAsync(string id, int limit, CancellationToken c = default) => inner.ListReadingSessionsAsync(id, limit, c);
        public async Task<ReadingSessionDto> CreateReadingSessionAsync(CreateReadingSessionRequest r, CancellationToken c = default)
        {
            // Under UiThread the rest of the save is queued behind whatever the UI thread is
            // running, so a caller that blocked on this task would never let it run.
            await Task.Yield();
            return await inner.CreateReadingSessionAsync(r, c);
        }
    }

    /// <summary>One thread that runs what is posted to it in order, as the WPF dispatcher does.</summary>
    private sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> _queue = new();
        /// <summary>
        /// The thread installs this context on itself, so awaits inside posted work resume on the
        /// same thread. It runs queued actions one at a time, in the order they were posted.
        /// </summary>
        public UiThread() => new Thread(() => { SetSynchronizationContext(this); foreach (var run in _queue.GetConsumingEnumerable()) run(); }) { IsBackground = true }.Start();
        public override void Post(SendOrPostCallback d, object? state) => _queue.Add(() => d(state));
    }

    [Fact]
    public void CastNow_WithACustomer_SavesTheSessionWithoutBlockingTheUiThread()
    {
        // This test uses its own host, so its repository can be wrapped with the delayed session
        // save.
        using var host = new ShellHost(customers: inner => new SlowSessionSaves(inner));
        var shell = Prepared(host);
        var hanako = Create(shell, "山田 花子", "1985/03/04");
        var ui = new UiThread();
        using var idle = new ManualResetEventSlim();

        // The command runs on the UI thread, and the signal is queued behind it. The signal fires
        // only after CastNow has returned control to the queue; if CastNow waited on the save,
        // whose continuation sits in the same queue, the wait below would time out.
        ui.Post(_ => { shell.CastNowCommand.Execute(null); ui.Post(_ => idle.Set(), null); }, null);

        Assert.True(idle.Wait(TimeSpan.FromSeconds(30)), "the UI thread stays blocked");
        Assert.Equal("今この瞬間の卦を立てました。", shell.StatusMessage);
        // Setting the customer to null and back makes the history reload from the repository;
        // exactly one saved session shows the delayed save still completed.
        shell.SelectedCustomer = null;
        shell.SelectedCustomer = hanako;
        Assert.Single(shell.ReadingHistory);
    }

    [Fact]
    public void FillSample_CastsWithTheNumberMethodsSample()
    {
        var shell = Prepared(_host);
        // Choosing the manual method switches the intake to numeric input, which the fill-sample
        // command below uses.
        var manual = CastMethodCatalog.All.Single(e => e.Method == CastMethod.Manual);
        shell.SelectedCastMethodLabel = manual.Label;
        Assert.True(shell.UsesNumbersInput);

        shell.FillCastSampleCommand.Execute(null);

        Assert.Equal("1 8 3", shell.CastNumbersText);
        // 先天数 1 (乾) over 8 (坤), moving line 3.
        Assert.Equal("天地否", shell.Presenter!.Hexagrams.Primary.Name);
        Assert.Equal(3, shell.Presenter.Cast.MovingLine);
    }

    [Fact]
    public async Task Customers_CreateRefuseDelete_AndReadingHistory()
    {
        var shell = Prepared(_host);
        // A whitespace-only name is refused with a status message, and no customer row is added.
        shell.NewCustomerDisplayName = "  ";
        shell.CreateCustomerCommand.Execute(null);
        Assert.Equal("氏名を入力してください。", shell.StatusMessage);
        Assert.Empty(shell.Customers);

        var hanako = Create(shell, "山田 花子", "1985/03/04");
        // The new customer goes first in the list and becomes the chart's subject, birth date
        // included.
        Assert.Same(hanako, shell.Customers[0]);
        Assert.Equal("山田 花子", shell.Presenter!.Document.Subject.DisplayName);
        Assert.Equal(new DateOnly(1985, 3, 4), shell.Presenter.Document.Subject.BirthDate);
        Assert.Contains("まだありません", shell.ReadingHistoryStatus);

        await shell.ExecuteReadingCommand.ExecuteAsync(null);
        shell.SelectedCustomer = null;
        shell.SelectedCustomer = hanako;
        // The history theme is the cast method label and the question joined by a full-width
        // colon.
        Assert.Equal("時間起卦：仕事の進め方について", Assert.Single(shell.ReadingHistory).Theme);

        // With a "no" answer, the delete is abandoned; with "yes", the list, the group members and
        // the database all lose the row.
        _host.ConfirmAnswer = false;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Single(shell.Customers);
        _host.ConfirmAnswer = true;
        shell.DeleteSelectedCustomerCommand.Execute(null);
        Assert.Empty(shell.Customers);
        Assert.Empty(shell.GroupMembers);
        // An unfiltered search through the use case checks the database itself, not only the bound
        // list.
        Assert.Empty(await _host.Get<SearchCustomersUseCase>().ExecuteAsync(new CustomerSearchQuery("", 100, 0)));

        // The birth date is today plus three days, moved back thirty years, so the coming birthday
        // is the 30th and falls inside the alert list.
        Create(shell, "誕生 三日後", DateOnly.FromDateTime(DateTime.Today.AddDays(3)).AddYears(-30).ToString("yyyy/MM/dd"));
        shell.RefreshCustomerAlertsCommand.Execute(null);
        Assert.Equal("30歳の誕生日", Assert.Single(shell.BirthdayAlerts).Detail);
    }

    [Fact]
    public async Task Compatibility_OfTwoCustomers_AndOfAGroup()
    {
        var shell = Prepared(_host);
        var a = Create(shell, "相性 一郎", "1980/05/05");
        var b = Create(shell, "相性 二郎", "1983/08/08");
        Create(shell, "相性 三郎", "1991/11/11");
        shell.SelectedCustomer = a;
        // Customer A is the selected customer and B the partner; the third customer only takes
        // part in the group step.
        shell.SelectedCompatibilityCustomerB = b;

        shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.Equal(AppScreen.Compatibility, shell.SelectedScreen);
        Assert.NotNull(shell.LastCompatibility);
        Assert.StartsWith("<svg", shell.CompatibilitySvg);
        // A fixed folder under Dir is used, and it does not exist yet. GetFiles would throw if the
        // export had not created it.
        shell.PdfSaveFolder = Path.Combine(_host.Dir, "pdf");
        await shell.ExportPdfReportCommand.ExecuteAsync("compatibility");
        Assert.Single(Directory.GetFiles(shell.PdfSaveFolder, "*.pdf"));

        // Choosing the same person as both partners is refused with a status message.
        shell.SelectedCompatibilityCustomerB = a;
        shell.ExecuteCompatibilityCommand.Execute(null);
        Assert.Equal("相性鑑定には異なる2名を選んでください。", shell.StatusMessage);

        // The three customers make three group members, so selecting them all gives 3 × 2 / 2 = 3
        // pairs.
        foreach (var member in shell.GroupMembers) member.IsSelected = true;
        shell.ComputeGroupCompatibilityCommand.Execute(null);
        Assert.Equal(3, shell.GroupPairs.Count);
        Assert.StartsWith("3名・3組", shell.GroupSummary);
    }

    [Fact]
    public void RuleSets_ComparisonRows_AndSavingTheUserRuleSet()
    {
        var shell = Prepared(_host);
        // Six built-in rule sets are compared, and the first row is the baseline, with the same
        // primary hexagram as the chart.
        Assert.Equal(6, shell.RuleSetComparisonRows.Count);
        Assert.True(shell.RuleSetComparisonRows[0].IsBaseline);
        Assert.Equal("乾為天", shell.RuleSetComparisonRows[0].PrimaryName);

        shell.SelectedRuleSetId = "USER_DEFINED";
        shell.UserYear = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Year, YearBoundary.Risshun);
        shell.UserJudgement = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Judgement, JudgementProfileKind.UserDefined);
        // Repeating the first order slot makes the order invalid, and the save is refused.
        shell.UserOrder3 = shell.UserOrder1;
        shell.SaveUserRuleSetCommand.Execute(null);
        Assert.Equal("序列には、体用5型を重複なく1つずつ選んでください。", shell.UserRuleSetStatus);

        // This save succeeds without the order being corrected, so the order is checked only when
        // the judgement profile is user-defined.
        shell.UserJudgement = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Judgement, JudgementProfileKind.Standard);
        shell.SaveUserRuleSetCommand.Execute(null);
        Assert.Equal("ユーザー定義流派を保存しました。", shell.UserRuleSetStatus);
        // The saved rule set reaches both the store and the catalog, and the comparison grows from
        // six rows to seven.
        Assert.Equal(YearBoundary.Risshun, _host.Get<IUserRulesetStore>().Load()!.YearBoundary);
        Assert.Equal(YearBoundary.Risshun, _host.Get<BaikaRulesetCatalog>().GetRequired("USER_DEFINED").YearBoundary);
        Assert.Equal(7, shell.RuleSetComparisonRows.Count);
    }

    [Fact]
    public void FortuneCycles_TwelveMonthsAndTheMonthlySvg()
    {
        var shell = Prepared(_host);
        Assert.Equal(12, shell.MonthlyFortunes.Count);
        Assert.Equal(12, shell.YearlyFortunes.Count);
        Assert.StartsWith("<svg", shell.FortuneMonthlySvg);
        // One daily row per day of the shown month: for example, month 2 of a leap year gives 29.
        Assert.Equal(DateTime.DaysInMonth(shell.FortuneYear, shell.FortuneMonth), shell.DailyFortunes.Count);
        Assert.Equal("", shell.LifetimeCurveSvg);
    }

    [Fact]
    public void Practice_AppointmentAndRevenue()
    {
        var shell = Prepared(_host);
        shell.NewAppointmentName = "予約 花子";
        // A future date and time, so the appointment counts both in the overall total and among
        // the upcoming ones.
        shell.NewAppointmentDate = "2030/05/01 10:00";
        shell.NewAppointmentFee = "5000";
        shell.AddAppointmentCommand.Execute(null);

        Assert.Equal("予約 花子", Assert.Single(shell.Appointments).CustomerName);
        Assert.Contains("通算 1 件", shell.RevenueSummaryText);
        Assert.Contains("今後の予約 1 件", shell.RevenueSummaryText);

        // Text that cannot be parsed as a date is refused, and the list still holds one
        // appointment.
        shell.NewAppointmentDate = "来週";
        shell.AddAppointmentCommand.Execute(null);
        Assert.Single(shell.Appointments);
    }

    [Fact]
    public void ExternalNotes_AddUseAndRemove()
    {
        var shell = Prepared(_host);
        // The notes file is read straight from disk, so the test checks what was saved, not only
        // the bound rows.
        var notesFile = _host.InData("external-notes.json");
        shell.NewNoteKind = shell.ExternalKindOptions[0];
        var observation = shell.NewNoteObservationOptions[0];
        shell.NewNoteObservation = observation;
        shell.AddExternalNoteCommand.Execute(null);

        var row = Assert.Single(shell.ExternalNotes);
        // The new note's summary starts with the current chart's primary hexagram.
        Assert.StartsWith("本卦乾為天", row.ReadingSummary);
        string[] Saved() => JsonDocument.Parse(File.ReadAllText(notesFile)).RootElement.EnumerateArray()
            .Select(n => n.GetProperty("Observation").GetString()!).ToArray();
        Assert.Equal([observation], Saved());
        Assert.Contains("記録 1 件", shell.ExternalNoteStats);

        // Ticking UseInReading copies the note into the current document's external rows at once;
        // removing the note takes it out of the document and the file.
        row.UseInReading = true;
        Assert.Equal(observation, Assert.Single(shell.LastDocument!.External.Rows).Observation);

        shell.RemoveExternalNoteCommand.Execute(row);
        Assert.Empty(shell.ExternalNotes);
        Assert.Empty(shell.LastDocument!.External.Rows);
        Assert.Empty(Saved());
    }

    [Fact]
    public void Tools_CastMethodComparison_WanwuSearch_GlossaryFilter()
    {
        var shell = Prepared(_host);
        shell.CompareCastMethodsCommand.Execute(null);
        // One comparison row per catalog method; the first uses the time method, so it matches the
        // chart.
        Assert.Equal(CastMethodCatalog.All.Count, shell.CastCompareRows.Count);
        Assert.Equal("乾為天", shell.CastCompareRows[0].PrimaryName);

        // Setting the query filters right away, and every result belongs to the searched trigram.
        shell.WanwuQuery = "震";
        Assert.NotEmpty(shell.WanwuResults);
        Assert.All(shell.WanwuResults, r => Assert.Equal("震", r.Trigram));
        shell.WanwuQuery = "存在しない類象";
        Assert.Empty(shell.WanwuResults);
        Assert.Contains("見つかりませんでした", shell.WanwuSummary);

        var all = shell.GlossaryRows.Count;
        shell.GlossaryFilter = "互卦";
        // The range check shows that the filter narrows the list without emptying it; a row
        // matches on its term or its meaning.
        Assert.InRange(shell.GlossaryRows.Count, 1, all - 1);
        Assert.All(shell.GlossaryRows, g => Assert.Contains("互卦", g.Term + g.Meaning));
    }

    [Fact]
    public async Task Pdf_ExportAndPreview()
    {
        var shell = Prepared(_host);
        var folder = Path.Combine(_host.Dir, "pdf");
        // With asking turned on and PickedFolder still null, the picker returns no folder, so the
        // export is cancelled.
        shell.AskPdfLocationEachTime = true;
        await shell.ExportPdfReportCommand.ExecuteAsync("standard");
        Assert.StartsWith("PDF作成をキャンセルしました", shell.PdfStatusMessage);

        await shell.ExecuteReadingCommand.ExecuteAsync(null);
        _host.PickedFolder = folder;
        await shell.ExportPdfReportCommand.ExecuteAsync("standard");
        var pdf = Assert.Single(Directory.GetFiles(folder, "*.pdf"));
        // The file must start with the "%PDF" header bytes.
        Assert.Equal("%PDF"u8.ToArray(), File.ReadAllBytes(pdf)[..4]);

        await shell.RefreshPreviewCommand.ExecuteAsync("summary");
        Assert.NotEmpty(shell.PreviewPages);
        // Preview pages are PNG images; these four bytes are the start of the PNG signature.
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, shell.PreviewPages[0][..4]);
        Assert.StartsWith($"全{shell.PreviewPages.Count}ページ", shell.PreviewStatus);
    }

    [Fact]
    public async Task LocalAi_Offline_PolishChatAndSocialPost()
    {
        var shell = Prepared(_host);
        // The default host has no model file and no server, so polishing falls back to offline and
        // appends the host's closing sentence.
        await shell.PolishReadingTextCommand.ExecuteAsync(null);
        Assert.Contains("オフライン", shell.StatusMessage);
        Assert.EndsWith("本鑑定は梅花心易上の傾向整理としてお読みください。", shell.ReadingEditorText!.TrimEnd());

        Assert.True(shell.ChatMessages[0].IsWelcome);
        shell.ChatInput = "体用って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        Assert.Equal("このPCでは軽量AIが利用できないため、AIによる回答はできません。", shell.ChatMessages[^1].Text);

        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        Assert.Contains("AIを使わずに", shell.SocialPostStatus);
        Assert.Contains("乾為天", shell.SocialPostDraftText);
        // The draft keeps the chart but must leave out the client's name and question.
        Assert.DoesNotContain("花子", shell.SocialPostDraftText);
        Assert.DoesNotContain("仕事の進め方", shell.SocialPostDraftText);

        // Turning activation off makes the next chat message return the product-only notice
        // instead of an answer.
        shell.IsActivated = false;
        shell.ChatInput = "体用って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        Assert.StartsWith("AIアシスタントは製品版の機能です", shell.ChatMessages[^1].Text);
    }

    [Fact]
    public void Licence_ATokenNotSignedByTheMaker_IsRefused()
    {
        // Without activation, a new shell opens on the first-run screen and has already run
        // diagnostics.
        var shell = _host.Shell;
        Assert.Equal(AppScreen.FirstRun, shell.SelectedScreen);
        Assert.NotEmpty(shell.DiagnosticsLines);
        using var testKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // The token is signed with a newly generated P-256 key, not the key whose public half is
        // embedded in the host, so verification fails.
        shell.ActivationKeyInput = new LicenseService().IssueToken("PRO-LICENSE", [], testKey, "purchase").Compact;

        shell.ActivateLicenseCommand.Execute(null);

        Assert.False(shell.IsActivated);
        Assert.True(shell.IsTrial);
        Assert.Equal("体験版", shell.LicenseState);
        Assert.StartsWith("ライセンス認証できませんでした", shell.StatusMessage);
        // A refused token is never written to the token file.
        Assert.False(File.Exists(_host.InData("license.token")));

        shell.CreateManualActivationRequestCommand.Execute(null);
        Assert.NotEmpty(shell.ManualActivationRequestCode);
    }

    [Fact]
    public void Settings_ProfileAndBackup()
    {
        var shell = Prepared(_host);
        shell.ProfileBrand = "梅の庵";
        shell.SaveProfileCommand.Execute(null);
        Assert.Equal("梅の庵", _host.Get<IPractitionerProfileStore>().Load()!.Brand);

        // The backup goes to the folder the picker returns, and exactly one file must appear
        // there.
        _host.PickedFolder = Path.Combine(_host.Dir, "backup");
        shell.CreateBackupCommand.Execute(null);
        Assert.StartsWith("バックアップを作成しました", shell.StatusMessage);
        Assert.Single(Directory.GetFiles(_host.PickedFolder));
    }

    [Fact]
    public void Trial_OneRuleSetOneMethod_AndTheBirthDateWindow()
    {
        // An unactivated shell offers one rule set, one cast method and a reduced navigation list.
        var shell = _host.Shell;
        Assert.True(shell.IsTrial);
        Assert.Equal("梅花心易鑑定ソフト 体験版", shell.ProductName);
        Assert.Equal("STANDARD", Assert.Single(shell.RuleSets).RuleSetId);
        Assert.Equal(CastMethodCatalog.All[0].Label, Assert.Single(shell.CastMethodOptions));
        Assert.True(shell.NavItems.Count < 18);

        var before = shell.Presenter;
        Assert.NotNull(before);
        // One day past the window's end is refused: the presenter stays the same instance, and the
        // status explains why. The end date itself is accepted, so the bound is inclusive.
        shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.AddDays(1).ToString("yyyy/MM/dd");
        Assert.Same(before, shell.Presenter);
        Assert.Equal(TrialInputPolicy.OutOfRangeMessage, shell.StatusMessage);
        shell.IntakeBirthDateText = TrialInputPolicy.WindowEnd.ToString("yyyy/MM/dd");
        Assert.Equal(TrialInputPolicy.WindowEnd, shell.Presenter!.Document.Subject.BirthDate);

        // Trial mode also refuses new customers and leaves the cycle and comparison lists empty.
        shell.NewCustomerDisplayName = "体験 花子";
        shell.CreateCustomerCommand.Execute(null);
        Assert.Empty(shell.Customers);
        Assert.Empty(shell.MonthlyFortunes);
        Assert.Empty(shell.RuleSetComparisonRows);
    }

    [Fact]
    public void PremiumScreens_AreRedirectedToTheDashboard()
    {
        var shell = _host.Shell;
        shell.IsActivated = true;
        // Each pass starts from Tools, so landing on Dashboard shows a redirect rather than the
        // screen staying where it was.
        foreach (var screen in AppScreenPolicy.PremiumOnlyScreens)
        {
            shell.SelectedScreen = AppScreen.Tools;
            shell.NavigateCommand.Execute(screen);
            Assert.Equal(AppScreen.Dashboard, shell.SelectedScreen);
        }
        Assert.DoesNotContain(shell.NavItems, n => AppScreenPolicy.PremiumOnlyScreens.Contains(n.Screen));
        // Exactly 20 screens are not premium-only, so adding a screen to the enum or the policy
        // changes this count.
        Assert.Equal(20, Enum.GetValues<AppScreen>().Length - AppScreenPolicy.PremiumOnlyScreens.Count);
    }
}

[Collection("shell")]
public sealed class ShellLocalAiServerTests
{
    [Fact]
    public async Task WithTheStandIn_ChatAndSocialPostComeFromTheServer()
    {
        // Binds to port 0 to get a free port from the system, then releases it so the server can
        // use it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The server executable sits in the test output folder, and its file name depends on the
        // OS.
        var standIn = Path.Combine(AppContext.BaseDirectory, OperatingSystem.IsWindows() ? "llama-server.exe" : "llama-server");
        using var host = new ShellHost((standIn, port));
        var shell = host.Shell;
        // Chat and social posts are product features, so the shell must be activated.
        shell.IsActivated = true;
        shell.IntakeQuestion = "転職について";

        shell.ChatInput = "体用って何？";
        await shell.SendChatCommand.ExecuteAsync(null);
        // The reply repeats the question behind the server's prefix, which shows the answer came
        // from the server and not the offline fallback.
        Assert.Equal("[llama-server stand-in] 体用って何？", shell.ChatMessages[^1].Text);

        await shell.GenerateSocialPostCommand.ExecuteAsync(null);
        Assert.StartsWith("[llama-server stand-in]", shell.SocialPostDraftText);
        Assert.Contains("ローカルAI", shell.SocialPostStatus);
    }
}
