/*
 * Starts the desktop app: it sets the calendar, applies edition and skin settings, builds one
 * dependency-injection container, and then either runs a single command-line job or opens the main
 * window. Command-line switches are checked in a fixed order and the first one present wins. Each
 * job runs against the same container, calls Shutdown with an exit code and returns, so only a run
 * with none of these switches reaches the model check and the window. The container is kept in a
 * field so OnExit can dispose it, and TryGetArgValue reads switch values given as "--key value" or
 * "--key=value".
 */
using System.IO;
using System.Windows;
using BaikaPro.Desktop.Cli;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;
using BaikaPro.Pdf;
using BaikaPro.Presentation.ViewModels;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Application.Startup;
using FortuneKit.Data.Customers;
using FortuneKit.Data.Sqlite;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.LocalAi;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;
using FortuneKit.Wpf;
using FortuneKit.Wpf.Services;
using Microsoft.Extensions.DependencyInjection;
using Wpf.Ui.Appearance;

namespace BaikaPro.Desktop;

public partial class App : System.Windows.Application
{
    /// <summary>
    /// Null until OnStartup builds it; OnExit uses a null-conditional dispose, so an exit before
    /// the build does nothing here.
    /// </summary>
    private ServiceProvider? _serviceProvider;

    protected override void OnStartup(StartupEventArgs e)
    {
        // Runs before base.OnStartup and before any service is built, so every later step,
        // including the command-line jobs, works under the calendar it sets.
        FortuneKit.Application.Startup.AppCulture.EnsureGregorianCalendar();

        base.OnStartup(e);

        // Community 版は統合テキストを抑止。
        BaikaPro.Text.Library.PremiumReadingLibrary.Enabled =
            BaikaPro.Presentation.Navigation.AppEdition.IsPremium;
        // Apply must come first because IsActive is read right after it; when the skin is not
        // active, the WPF-UI accent color is left unchanged.
        FortuneKit.Wpf.FortuneSkin.Apply(this);
        if (FortuneKit.Wpf.FortuneSkin.IsActive)
        {
            ApplicationAccentColorManager.Apply(System.Windows.Media.Color.FromRgb(0x0E, 0x6E, 0x5C), Wpf.Ui.Appearance.ApplicationTheme.Light);
        }

        // The container is built before any switch is checked, so command-line jobs and the window
        // resolve the same singletons, each created only when a path first asks for it.
        var services = new ServiceCollection();
        ConfigureServices(services);
        _serviceProvider = services.BuildServiceProvider();

        // Every branch below ends with Shutdown and return. Shutdown does not stop this method, so
        // without the return it would fall through to later switches and finally show the window.
        // Key generation, issuing, batch, verify and the test jobs always exit with 0, whatever
        // happened inside them.
        var keyGenPath = TryGetArgValue(e.Args, "--license-keygen");
        if (keyGenPath is not null)
        {
            BaikaPro.Desktop.Cli.LicenseCli.GenerateKeys(keyGenPath);
            Shutdown(0);
            return;
        }
        // This switch and --license-batch are matched with Contains, an exact, case-sensitive
        // comparison. Unlike TryGetArgValue, they do not match "--LICENSE-ISSUE" or a
        // "--license-issue=x" form. A missing --key, --request or --out reaches IssueToken as
        // null; only the reason gets a default.
        if (e.Args.Contains("--license-issue"))
        {
            BaikaPro.Desktop.Cli.LicenseCli.IssueToken(
                TryGetArgValue(e.Args, "--key"),
                TryGetArgValue(e.Args, "--request"),
                TryGetArgValue(e.Args, "--reason") ?? "purchase",
                TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }
        if (e.Args.Contains("--license-batch"))
        {
            // A missing or non-numeric --count gives 100, so "--count=abc" issues 100. Any value
            // that parses, zero or negative included, is passed through unchanged, and the prefix
            // defaults to BKA.
            var count = int.TryParse(TryGetArgValue(e.Args, "--count"), out var c) ? c : 100;
            BaikaPro.Desktop.Cli.LicenseCli.GenerateBatch(
                TryGetArgValue(e.Args, "--key"), count,
                TryGetArgValue(e.Args, "--out"),
                TryGetArgValue(e.Args, "--prefix") ?? "BKA");
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--license-request") is { } requestOut)
        {
            // The machine string is the machine name and user name joined by a bar, for example
            // "HOST|user". It goes with the fixed id PRO-LICENSE into the request, and only the
            // request code is written to the file.
            var machine = Environment.MachineName + "|" + Environment.UserName;
            var request = _serviceProvider.GetRequiredService<CreateManualActivationRequestUseCase>().Execute("PRO-LICENSE", machine);
            File.WriteAllText(requestOut, request.RequestCode);
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--license-activate") is { } activateKey)
        {
            // Leading and trailing whitespace is removed from the key before activation. The
            // result line is "ACTIVATED: " or "FAILED: " plus the detail. It is printed, also
            // written with a newline when --out is given, and a failed activation exits with 1.
            var status = _serviceProvider.GetRequiredService<ActivateLicenseUseCase>().Execute(activateKey.Trim());
            var text = status.IsActivated ? "ACTIVATED: " + status.Detail : "FAILED: " + status.Detail;
            Console.WriteLine(text);
            if (TryGetArgValue(e.Args, "--out") is { } activateOut)
            {
                File.WriteAllText(activateOut, text + Environment.NewLine);
            }
            Shutdown(status.IsActivated ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--license-verify") is { } tokenPath)
        {
            VerificationCli.VerifyLicenseKey(_serviceProvider, tokenPath, TryGetArgValue(e.Args, "--out"));
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--self-test") is { } selfTestOut)
        {
            VerificationCli.RunSelfTest(_serviceProvider, selfTestOut);
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--chat-test") is { } chatOut)
        {
            // When --q is absent, a fixed Japanese question is sent instead.
            VerificationCli.RunChatTest(_serviceProvider, chatOut, TryGetArgValue(e.Args, "--q") ?? "体用って何ですか？");
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--social-test") is { } socialOut)
        {
            VerificationCli.RunSocialTest(_serviceProvider, socialOut);
            Shutdown(0);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-sample-pdf") is { } pdfOut)
        {
            // --pdf-kind may be null and is passed on as null. --trial is a bare flag checked by
            // exact match, and a false result from the export exits with 1.
            var exported = VerificationCli.ExportSamplePdf(_serviceProvider, pdfOut, TryGetArgValue(e.Args, "--pdf-kind"), trial: e.Args.Contains("--trial"));
            Shutdown(exported ? 0 : 1);
            return;
        }
        // Pro Tools exports
        if (TryGetArgValue(e.Args, "--export-calendar-pdf") is { } calPdfOut)
        {
            // These export handlers get the whole argument array and read their own options from
            // it. Their bool result maps to exit code 0 or 1.
            Shutdown(ProToolsCli.ExportCalendarPdf(_serviceProvider, calPdfOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-takujitsu-pdf") is { } takuPdfOut)
        {
            Shutdown(ProToolsCli.ExportTakujitsuPdf(_serviceProvider, takuPdfOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-techo-pdf") is { } techoPdfOut)
        {
            Shutdown(ProToolsCli.ExportTechoPdf(_serviceProvider, techoPdfOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-diff-pdf") is { } diffPdfOut)
        {
            Shutdown(ProToolsCli.ExportDiffPdf(_serviceProvider, diffPdfOut, e.Args) ? 0 : 1);
            return;
        }

        // --qa-seed takes an output folder and, unlike the exports around it, receives no other
        // arguments.
        if (TryGetArgValue(e.Args, "--qa-seed") is { } qaSeedOut)
        {
            Shutdown(ExpertToolsCli.QaSeed(_serviceProvider, qaSeedOut) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-ruleset-pdf") is { } rsOut)
        {
            Shutdown(ExpertToolsCli.ExportRuleSet(_serviceProvider, rsOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-family-pdf") is { } famOut)
        {
            Shutdown(ExpertToolsCli.ExportFamily(_serviceProvider, famOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-mail-draft") is { } mailOut)
        {
            Shutdown(ExpertToolsCli.ExportMailDraft(_serviceProvider, mailOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-lecturer-kit") is { } lecOut)
        {
            Shutdown(ExpertToolsCli.ExportLecturerKit(_serviceProvider, lecOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-followup") is { } fwOut)
        {
            Shutdown(ExpertToolsCli.ExportFollowUp(_serviceProvider, fwOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-prepsheet") is { } prepOut)
        {
            Shutdown(ExpertToolsCli.ExportPrepSheet(_serviceProvider, prepOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-sns") is { } snsOut)
        {
            Shutdown(ExpertToolsCli.ExportSns(_serviceProvider, snsOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-monthly-pdf") is { } monOut)
        {
            Shutdown(ExpertToolsCli.ExportMonthly(_serviceProvider, monOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-text") is { } txtOut)
        {
            Shutdown(ExpertToolsCli.ExportTextReport(_serviceProvider, txtOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-ics") is { } icsOut)
        {
            Shutdown(ExpertToolsCli.ExportIcs(_serviceProvider, icsOut, e.Args) ? 0 : 1);
            return;
        }
        if (TryGetArgValue(e.Args, "--export-batch") is { } batchOut)
        {
            Shutdown(ExpertToolsCli.ExportBatch(_serviceProvider, batchOut, e.Args) ? 0 : 1);
            return;
        }

        if (TryGetArgValue(e.Args, "--render-ui") is { } renderUiPath)
        {
            // The height defaults to 920 when --render-height is missing or not a number. The tab
            // stays null unless --tab parses as an integer, and the screen defaults to chart.
            var renderHeight = TryGetArgValue(e.Args, "--render-height");
            VerificationCli.RenderUi(
                _serviceProvider,
                renderUiPath,
                TryGetArgValue(e.Args, "--screen") ?? "chart",
                TryGetArgValue(e.Args, "--birth"),
                TryGetArgValue(e.Args, "--name"),
                TryGetArgValue(e.Args, "--ruleset"),
                TryGetArgValue(e.Args, "--cast-at"),
                e.Args.Contains("--trial"),
                renderHeight is not null && double.TryParse(renderHeight, out var rh) ? rh : 920,
                int.TryParse(TryGetArgValue(e.Args, "--tab"), out var rt) ? rt : null);
            Shutdown(0);
            return;
        }

        // スキン適用の後で初回モデル確認。
        ModelDownloadDialog.EnsureModel(BaikaAppPlatform.LocalAi);

        // Reached only when no command-line switch matched.
        var startOpenScreen = TryGetArgValue(e.Args, "--open-screen");
        // ShellViewModel is a singleton, so the screen applied here stays on the one instance that
        // every later resolve of ShellViewModel receives.
        var shell = _serviceProvider.GetRequiredService<ShellViewModel>();
        if (startOpenScreen is not null)
        {
            VerificationCli.ApplyScreen(shell, startOpenScreen);
        }
        var startupWindow = _serviceProvider.GetRequiredService<MainWindow>();
        startupWindow.Show();
        // Started after Show, so the window it is given is already on screen.
        UpdatePrompt.StartBackgroundCheck(startupWindow, "baika-pro");
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Disposing the container disposes the disposable services it created. Instances it did
        // not construct, such as the data options object registered directly, are not disposed by
        // it.
        _serviceProvider?.Dispose();
        base.OnExit(e);
    }

    /// <summary>
    /// Stores, exporters, the engine and the AI host are singletons created on first resolve. Use
    /// cases are transient, so each resolve builds a new one on top of those shared singletons. The
    /// factory lambdas run only when resolved, so their order here does not decide when anything is
    /// created.
    /// </summary>
    private static void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("BaikaPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The license manager is given the license service, a PEM public key written inline, and
        // the path of the stored license token.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(
            sp.GetRequiredService<ILicenseService>(),
            "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAESO4LPcSjWSWPvWjUnDBGazfQF7Zc\nFohz0EH3tnY0DNmDxri8Imhjlho1NaUfj0kV+yJbgOK/MhBWScRGwqsAxQ==\n-----END PUBLIC KEY-----\n",
            BaikaAppPlatform.LicenseTokenPath));
        services.AddSingleton<IBaikaMasterProvider, EmbeddedBaikaMasterProvider>();
        services.AddSingleton<IBaikaEngine>(_ => new BaikaEngine());
        services.AddSingleton<BaikaTextRepository>();
        services.AddSingleton<BaikaReadingComposer>();
        services.AddSingleton<IBaikaCompatibilityComposer, BaikaCompatibilityComposer>();
        services.AddSingleton<IUserRulesetStore>(_ => new JsonUserRulesetStore(BaikaAppPlatform.UserRulesetPath));
        services.AddSingleton<BaikaRulesetCatalog>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(BaikaAppPlatform.ReportLayoutPath));
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(BaikaAppPlatform.CockpitNotesPath));
        services.AddSingleton<ICastHistoryStore>(_ => new JsonCastHistoryStore(BaikaAppPlatform.CastHistoryPath));
        services.AddSingleton<BaikaToolsData>();
        services.AddSingleton<IBaikaCalendarPdfExporter, BaikaCalendarPdfExporter>();
        services.AddSingleton<IBaikaTakujitsuPdfExporter, BaikaTakujitsuPdfExporter>();
        services.AddSingleton<IBaikaTechoPdfExporter, BaikaTechoPdfExporter>();
        services.AddSingleton<IBaikaDiffPdfExporter, BaikaDiffPdfExporter>();
        services.AddSingleton<IBaikaRuleSetPdfExporter, BaikaRuleSetPdfExporter>();
        services.AddSingleton<IFamilyMatrixPdfExporter, FamilyMatrixPdfExporter>();
        services.AddSingleton<ILecturerKitPdfExporter, LecturerKitPdfExporter>();
        services.AddSingleton<IBaikaMonthlyDeepReportPdfExporter, BaikaMonthlyDeepReportPdfExporter>();
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(BaikaAppPlatform.MailTemplatesPath));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IFollowUpLetterPdfExporter, FollowUpLetterPdfExporter>();
        services.AddSingleton<IPrepSheetPdfExporter, PrepSheetPdfExporter>();
        services.AddSingleton<ISnsCardImageExporter, BaikaPro.Desktop.Rendering.SnsCardImageExporter>();
        services.AddSingleton<ITextReportExporter, TextReportExporter>();
        services.AddSingleton<IIcsExporter, IcsExporter>();
        services.AddSingleton<IReadingReportExporter, BaikaPdfReportExporter>();
        // The previewer is the same singleton as the report exporter, reached by a cast. If the
        // registered exporter type stopped implementing IReadingReportPreviewer, this resolve
        // would throw InvalidCastException.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        services.AddSingleton<IConfirmationDialog, WpfConfirmationDialog>();
        services.AddTransient<DeleteCustomerUseCase>();
        // One LlamaServerHost singleton is shared by the text polisher, the chat service and the
        // social-post generator.
        services.AddSingleton<LlamaServerHost>(_ => new LlamaServerHost(BaikaAppPlatform.LocalAi));
        // The polisher gets the host, a fixed Japanese instruction text, and an
        // OfflineTextPolisher built with a fixed notice sentence as its third argument.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(
            sp.GetRequiredService<LlamaServerHost>(),
            "あなたは梅花心易（梅花易数）の鑑定文を整える日本語の編集者です。渡された鑑定文を、意味・事実・占いの判断を一切変えずに、より自然で読みやすい敬体の日本語へ整えてください。卦名（乾為天など）・八卦の名・体・用・本卦・互卦・変卦・動爻・用生体・体剋用・比和・旺相休囚死・外応・応期などの専門用語は、意味を解釈し直さず、そのままの表記で残すこと。卦名・数字・体と用の関係・吉凶の序列を入れ替えたり、別の卦に言い換えたりしないこと。新しい主張・断定・運勢の予言・誇張は決して追加しないこと。同じ内容を繰り返さないこと。セクション見出し【...】と文章の構成はそのまま保つこと。出力は整えた鑑定文の本文のみとし、説明や前置き・箇条書き化は行わないこと。",
            new OfflineTextPolisher("本鑑定は梅花心易上の傾向整理としてお読みください。")));
        // アプリ内AI相談
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(
            sp.GetRequiredService<LlamaServerHost>(),
            "このPCでは軽量AIが利用できないため、AIによる回答はできません。操作方法は「お読みください」ガイド、用語は「用語辞典-八卦類象」画面をご覧ください。"));
        services.AddTransient<AskAiAssistantUseCase>();
        // SNS投稿文生成
        services.AddSingleton<OfflineSocialPostComposer>();
        // The generator receives the offline composer singleton alongside the shared host.
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(),
            sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(BaikaAppPlatform.PractitionerProfilePath, BaikaAppPlatform.DefaultProfile));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(BaikaAppPlatform.AppStatePath));
        services.AddSingleton<ISaveLocationPicker, WpfSaveLocationPicker>();
        // The data options object is created here, while services are being configured, and
        // registered as a ready instance rather than built on first use.
        services.AddSingleton(BaikaAppPlatform.CreateDataOptions());
        // The backup service reads the database path from those options only when it is first
        // requested.
        services.AddSingleton<IApplicationBackupService>(provider => new EncryptedBackupService(
            provider.GetRequiredService<SqliteDataOptions>().DatabasePath,
            BaikaAppPlatform.BackupFormat));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<ICustomerRepository, SqliteCustomerRepository>();
        services.AddSingleton<FortuneKit.Application.Practice.IPracticeRepository, FortuneKit.Data.Practice.SqlitePracticeRepository>();
        services.AddTransient<RunFirstDiagnosticsUseCase>();
        services.AddTransient<CreateManualActivationRequestUseCase>();
        services.AddTransient<GetLicenseStatusUseCase>();
        services.AddTransient<ActivateLicenseUseCase>();
        services.AddTransient<GetStartupRouteUseCase>();
        services.AddTransient<InitializeCustomerStoreUseCase>();
        services.AddTransient<SearchCustomersUseCase>();
        services.AddTransient<CreateCustomerUseCase>();
        services.AddTransient<UpdateCustomerUseCase>();
        services.AddTransient<CreateReadingSessionUseCase>();
        services.AddTransient<ListReadingSessionsUseCase>();
        services.AddTransient<CreateBackupUseCase>();
        services.AddTransient<RestoreBackupUseCase>();
        services.AddTransient<PolishReadingTextUseCase>();
        services.AddTransient<InitializePracticeStoreUseCase>();
        services.AddTransient<CreateAppointmentUseCase>();
        services.AddTransient<ListAppointmentsUseCase>();
        services.AddTransient<GetRevenueSummaryUseCase>();
        services.AddTransient<GetMonthlyRevenueUseCase>();
        // Both are singletons, so OnStartup's resolve of the shell and then of the window never
        // creates a second shell.
        services.AddSingleton<ShellViewModel>();
        services.AddSingleton<MainWindow>();
    }

    /// <summary>
    /// Scans left to right and returns the first match, comparing keys case-insensitively.
    /// {"--count", "5"} gives "5", and "--out=\"a b\"" gives a b with the surrounding quotes
    /// trimmed. The space-separated form returns the next argument as is, even another switch:
    /// {"--out", "--trial"} gives "--trial". A key that is the last argument has no value and is
    /// skipped, so the result is null unless a later "=" form matches.
    /// </summary>
    private static string? TryGetArgValue(string[] args, string key)
    {
        for (var i = 0; i < args.Length; i++)
        {
            if (args[i].Equals(key, StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
            {
                return args[i + 1];
            }
            if (args[i].StartsWith(key + "=", StringComparison.OrdinalIgnoreCase))
            {
                return args[i][(key.Length + 1)..].Trim('"');
            }
        }
        return null;
    }
}
