/*
 * The desktop app's container as App.ConfigureServices builds it, for what ShellViewModel needs,
 * under a temporary BAIKA_PRO_DATA_DIR with BaikaAppPlatform's file names. The WPF dialog and
 * folder picker are replaced by answers the test sets. Disposing stops the AI host, restores the
 * variable and deletes the folder.
 */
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
using Microsoft.Extensions.DependencyInjection;

namespace BaikaPro.Tests.Presentation;

/// <summary>
/// Builds the desktop app's service container and its temporary data folder, and answers its
/// dialogs, so tests can drive ShellViewModel. Field initializers save the current
/// BAIKA_PRO_DATA_DIR and create the folder before the constructor runs. The constructor then
/// points the variable at that folder, registers every service with a file path under it, and
/// builds the provider. ConfirmAnswer and PickedFolder are read whenever the view model asks to
/// confirm or to pick a folder, so a test sets them before it runs the command. Dispose frees the
/// provider first, then restores the variable, releases pooled SQLite connections and deletes the
/// folder.
/// </summary>
public sealed class ShellHost : IDisposable, IConfirmationDialog, ISaveLocationPicker
{
    /// <summary>
    /// PEM public key handed to LicenseManager, so a licence token is accepted only if it verifies
    /// against this key.
    /// </summary>
    public const string EmbeddedPublicKeyPem =
        "-----BEGIN PUBLIC KEY-----\nMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAESO4LPcSjWSWPvWjUnDBGazfQF7Zc\nFohz0EH3tnY0DNmDxri8Imhjlho1NaUfj0kV+yJbgOK/MhBWScRGwqsAxQ==\n-----END PUBLIC KEY-----\n";

    /// <summary>
    /// Field initializers run before the constructor body, so this captures the caller's value
    /// before it is overwritten; Dispose writes it back, and a null here removes the variable
    /// again.
    /// </summary>
    private readonly string? _priorDataDir = Environment.GetEnvironmentVariable("BAIKA_PRO_DATA_DIR");
    private readonly ServiceProvider _provider;

    /// <summary>
    /// Created by a field initializer, so InData can already build paths from it inside the
    /// constructor.
    /// </summary>
    public string Dir { get; } = Directory.CreateTempSubdirectory("baika-shell-").FullName;
    public bool ConfirmAnswer { get; set; } = true;
    public string? PickedFolder { get; set; }
    /// <summary>
    /// Resolved on each access, but the view model is a singleton, so every access returns the one
    /// instance that the first access built.
    /// </summary>
    public ShellViewModel Shell => _provider.GetRequiredService<ShellViewModel>();
    /// <summary>
    /// Use cases are registered as transient, so each call for one of them returns a new instance;
    /// singletons come back shared.
    /// </summary>
    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();
    public string InData(string file) => Path.Combine(Dir, file);

    /// <param name="llamaServer">Server and port; null keeps the app's default path, absent here.</param>
    /// <param name="customers">Wraps the SQLite customer repository; null uses it as it is.</param>
    public ShellHost((string Executable, int Port)? llamaServer = null, Func<ICustomerRepository, ICustomerRepository>? customers = null)
    {
        // Set for the whole life of the host, so code that reads this variable finds the temporary
        // folder rather than a real data directory.
        Environment.SetEnvironmentVariable("BAIKA_PRO_DATA_DIR", Dir);
        var model = InData(Path.Combine("models", "baika-assistant.gguf"));
        // An empty model file is written only when a server is given; otherwise nothing exists at
        // the model path under Dir.
        if (llamaServer is not null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(model)!);
            File.WriteAllText(model, "");
        }
        // Falls back to llama-server.exe beside the test binaries and to port 18089. For example,
        // (exe, 5000) gives that exe, the model path under Dir and port 5000.
        var ai = new LocalAiOptions(llamaServer?.Executable ?? Path.Combine(AppContext.BaseDirectory, "llama", "llama-server.exe"), model, llamaServer?.Port ?? 18089);

        var services = new ServiceCollection();
        services.AddSingleton<IEnvironmentProbe>(_ => new SystemEnvironmentProbe("BaikaPro"));
        services.AddSingleton<IDiagnosticsService, DiagnosticsService>();
        services.AddSingleton<ILicenseService, LicenseService>();
        // The token file lives under Dir; the licence test checks that a refused token never
        // creates it.
        services.AddSingleton<ILicenseManager>(sp => new LicenseManager(sp.GetRequiredService<ILicenseService>(), EmbeddedPublicKeyPem, InData("license.token")));
        services.AddSingleton<IBaikaMasterProvider, EmbeddedBaikaMasterProvider>();
        services.AddSingleton<IBaikaEngine>(_ => new BaikaEngine());
        services.AddSingleton<BaikaTextRepository>();
        services.AddSingleton<BaikaReadingComposer>();
        services.AddSingleton<IBaikaCompatibilityComposer, BaikaCompatibilityComposer>();
        services.AddSingleton<IUserRulesetStore>(_ => new JsonUserRulesetStore(InData("user-ruleset.json")));
        services.AddSingleton<BaikaRulesetCatalog>();
        services.AddSingleton<IReportLayoutStore>(_ => new JsonReportLayoutStore(InData("report-layout.json")));
        services.AddSingleton<ICockpitNoteStore>(_ => new JsonCockpitNoteStore(InData("cockpit-notes.json")));
        services.AddSingleton<ICastHistoryStore>(_ => new JsonCastHistoryStore(InData("cast-history.json")));
        services.AddSingleton<IMailTemplateStore>(_ => new JsonMailTemplateStore(InData("mail-templates.json")));
        services.AddSingleton<IMailReadingPdfExporter, MailReadingPdfExporter>();
        services.AddSingleton<IReadingReportExporter, BaikaPdfReportExporter>();
        // Hands out the exporter singleton itself, cast to the previewer interface, so both
        // interfaces share one object; the cast throws if the exporter does not implement it.
        services.AddSingleton<IReadingReportPreviewer>(sp => (IReadingReportPreviewer)sp.GetRequiredService<IReadingReportExporter>());
        services.AddTransient<ExportPdfReportUseCase>();
        // The host is registered as the dialog instance, so every confirmation returns
        // ConfirmAnswer.
        services.AddSingleton<IConfirmationDialog>(this);
        services.AddTransient<DeleteCustomerUseCase>();
        // One server host is shared by the polisher, the chat and the social post generator below.
        services.AddSingleton(_ => new LlamaServerHost(ai));
        // The offline polisher's closing sentence is the text the offline test expects at the end
        // of the polished reading.
        services.AddSingleton<ILocalTextPolisher>(sp => new LlamaServerTextPolisher(sp.GetRequiredService<LlamaServerHost>(),
            "鑑定文を整えてください。", new OfflineTextPolisher("本鑑定は梅花心易上の傾向整理としてお読みください。")));
        // This refusal text is what the offline chat test compares verbatim.
        services.AddSingleton<ILocalAiChat>(sp => new LocalAiChatService(sp.GetRequiredService<LlamaServerHost>(),
            "このPCでは軽量AIが利用できないため、AIによる回答はできません。"));
        services.AddTransient<AskAiAssistantUseCase>();
        services.AddSingleton<OfflineSocialPostComposer>();
        services.AddSingleton<ISocialPostGenerator>(sp => new LlamaServerSocialPostGenerator(
            sp.GetRequiredService<LlamaServerHost>(), sp.GetRequiredService<OfflineSocialPostComposer>()));
        services.AddTransient<GenerateSocialPostUseCase>();
        services.AddSingleton<IPractitionerProfileStore>(_ => new JsonPractitionerProfileStore(InData("practitioner-profile.json"),
            new PractitionerProfile("梅花心易プロ鑑定", "", "", "#1F2A30", "梅", "本鑑定は伝統技法に基づく参考情報です。")));
        services.AddSingleton<IAppStateStore>(_ => new JsonAppStateStore(InData("app-state.json")));
        // The picker is also this host, so folder choices return PickedFolder and a null there
        // reads as no choice.
        services.AddSingleton<ISaveLocationPicker>(this);
        services.AddSingleton(new SqliteDataOptions { DatabasePath = InData("baikapro.db") });
        services.AddSingleton<IApplicationBackupService>(sp => new EncryptedBackupService(
            sp.GetRequiredService<SqliteDataOptions>().DatabasePath, new BackupFormat("BAIKA_BACKUP_V1", "BaikaPro/Backup/V1")));
        services.AddSingleton<ISqliteConnectionFactory, SqliteConnectionFactory>();
        services.AddSingleton<SqliteCustomerRepository>();
        // With no wrapper, the identity function registers the SQLite repository itself as
        // ICustomerRepository; a wrapper receives that same singleton and decides what the app
        // sees.
        services.AddSingleton(sp => (customers ?? (r => r))(sp.GetRequiredService<SqliteCustomerRepository>()));
        services.AddSingleton<IPracticeRepository, global::FortuneKit.Data.Practice.SqlitePracticeRepository>();
        // Each use case is registered by its concrete type; if the view model needs a type missing
        // here, resolving Shell throws.
        foreach (var useCase in new[]
        {
            typeof(RunFirstDiagnosticsUseCase), typeof(CreateManualActivationRequestUseCase), typeof(GetLicenseStatusUseCase),
            typeof(ActivateLicenseUseCase), typeof(GetStartupRouteUseCase), typeof(InitializeCustomerStoreUseCase),
            typeof(SearchCustomersUseCase), typeof(CreateCustomerUseCase), typeof(CreateReadingSessionUseCase),
            typeof(ListReadingSessionsUseCase), typeof(CreateBackupUseCase), typeof(PolishReadingTextUseCase),
            typeof(InitializePracticeStoreUseCase), typeof(CreateAppointmentUseCase), typeof(ListAppointmentsUseCase),
            typeof(GetRevenueSummaryUseCase), typeof(GetMonthlyRevenueUseCase),
        })
        {
            services.AddTransient(useCase);
        }
        services.AddSingleton<ShellViewModel>();
        _provider = services.BuildServiceProvider();
    }

    bool IConfirmationDialog.Confirm(string title, string message) => ConfirmAnswer;

    string? ISaveLocationPicker.PickFolder(string title, string initialFolder) => PickedFolder;

    public void Dispose()
    {
        // Provider first, so the services it owns are disposed while the folder still exists.
        _provider.Dispose();
        Environment.SetEnvironmentVariable("BAIKA_PRO_DATA_DIR", _priorDataDir);
        // Pooled SQLite connections can keep the database file open, which can make the recursive
        // delete below fail.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(Dir, true);
    }
}
