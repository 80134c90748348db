/*
 * A partial main-window view model built on FortuneShellViewModelBase. It holds the bound form
 * fields and lists for every screen. The constructor runs in a fixed order: it stores the injected
 * use cases, builds child view models (using null-object stores when optional stores are absent),
 * and assembles the edition's screen list and the master tables. It then runs diagnostics,
 * refreshes the license, applies trial limits, and loads customers, practice data and notes before
 * routing to the start screen. A later activation change reapplies the trial limits, and only a
 * non-trial state reloads the edition-only data.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.Models;
using FortuneKit.Presentation.ViewModels;
using BaikaPro.Text;
using System.Collections.ObjectModel;
using BaikaPro.Rulesets;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Collections.Generic;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Application.Customers;
using FortuneKit.Licensing;
using FortuneKit.Presentation.Services;
using FortuneKit.Application.Practice;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>顧客一覧。</summary>
    public ObservableCollection<CustomerListItem> Customers { get; } = new();
    /// <summary>
    /// Overrides the base class's hashtag seeds, so posts produced through the base's social-post
    /// generation start from these three tags.
    /// </summary>
    protected override IReadOnlyList<string> SocialPostHashtagSeeds { get; } = new[] { "梅花心易", "梅花易数", "占い" };

    /// <summary>
    /// Holds the full edition screen list, built once in the constructor. It is a separate object
    /// from NavItems, which the constructor creates empty.
    /// </summary>
    private IReadOnlyList<NavItem> EditionNavItems { get; set; } = Array.Empty<NavItem>();
    public ObservableCollection<SelectableMember> GroupMembers { get; } = new();
    public ObservableCollection<CustomerAlert> BirthdayAlerts { get; } = new();
    public ObservableCollection<ReadingHistoryRow> ReadingHistory { get; } = new();
    /// <summary>
    /// The new-customer gender default below is one of these three strings, so a selector bound to
    /// both shows a valid initial choice.
    /// </summary>
    public IReadOnlyList<string> GenderOptions { get; } = new[] { "男", "女", "不明" };

    [ObservableProperty] private string _newCustomerDisplayName = "";
    [ObservableProperty] private string _newCustomerKana = "";
    /// <summary>
    /// Birth date and time defaults follow the same yyyy/MM/dd and HH:mm text forms used by the
    /// intake and appointment fields.
    /// </summary>
    [ObservableProperty] private string _newCustomerBirthDateText = "1990/01/01";
    [ObservableProperty] private string _newCustomerBirthTimeText = "12:00";
    [ObservableProperty] private string _newCustomerGenderText = "不明";
    [ObservableProperty] private string _newCustomerMemo = "";
    [ObservableProperty] private string _selectedRuleSetId = "STANDARD";
    [ObservableProperty] private string _readingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
    [ObservableProperty] private string _alertSummary = "顧客の誕生日が近い方を表示します。";
    /// <summary>
    /// Each axis option list and its default come from the same RuleSetAxisLabels table. The
    /// defaults take entry 0 of that table, so they always appear in the matching list.
    /// </summary>
    public IReadOnlyList<string> UserYearOptions { get; } = RuleSetAxisLabels.Labels<YearBoundary>(RuleSetAxisLabels.Year);
    public IReadOnlyList<string> UserDayOptions { get; } = RuleSetAxisLabels.Labels<DayBoundary>(RuleSetAxisLabels.Day);
    public IReadOnlyList<string> UserLeapOptions { get; } = RuleSetAxisLabels.Labels<LeapMonthMode>(RuleSetAxisLabels.Leap);
    public IReadOnlyList<string> UserWangShuaiOptions { get; } = RuleSetAxisLabels.Labels<WangShuaiMonthMode>(RuleSetAxisLabels.WangShuai);
    public IReadOnlyList<string> UserJudgementOptions { get; } = RuleSetAxisLabels.Labels<JudgementProfileKind>(RuleSetAxisLabels.Judgement);
    public IReadOnlyList<string> UserRelationOptions { get; } = RuleSetAxisLabels.RelationLabels;
    [ObservableProperty] private string _userYear = RuleSetAxisLabels.Year[0].Label;
    [ObservableProperty] private string _userDay = RuleSetAxisLabels.Day[0].Label;
    [ObservableProperty] private string _userLeap = RuleSetAxisLabels.Leap[0].Label;
    [ObservableProperty] private string _userWangShuai = RuleSetAxisLabels.WangShuai[0].Label;
    [ObservableProperty] private string _userJudgement = RuleSetAxisLabels.Judgement[0].Label;
    /// <summary>
    /// The five priority slots start as relation labels 0 through 4, so the initial order is the
    /// catalogue order. RelationLabels needs at least five entries, or these initializers throw
    /// IndexOutOfRangeException while the object is being built.
    /// </summary>
    [ObservableProperty] private string _userOrder1 = RuleSetAxisLabels.RelationLabels[0];
    [ObservableProperty] private string _userOrder2 = RuleSetAxisLabels.RelationLabels[1];
    [ObservableProperty] private string _userOrder3 = RuleSetAxisLabels.RelationLabels[2];
    [ObservableProperty] private string _userOrder4 = RuleSetAxisLabels.RelationLabels[3];
    [ObservableProperty] private string _userOrder5 = RuleSetAxisLabels.RelationLabels[4];
    [ObservableProperty] private string _userRuleSetStatus = "5つの軸を選び「ユーザー定義流派を保存」を押してください。";

    [ObservableProperty] private string _groupSummary = "メンバーを2名以上選び「グループ相性を計算」を押してください。";
    [ObservableProperty] private string _compatibilitySvg = "";
    public ObservableCollection<GroupPairRow> GroupPairs { get; } = new();
    public ObservableCollection<AppointmentDto> Appointments { get; } = new();
    public ObservableCollection<MonthlyRevenueDto> MonthlyRevenue { get; } = new();
    [ObservableProperty] private string _newAppointmentName = "";
    /// <summary>
    /// The appointment date comes from the machine's local clock (DateTime.Now), unlike the cast
    /// date and time fields below, which use NowJst().
    /// </summary>
    [ObservableProperty] private string _newAppointmentDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
    /// <summary>
    /// The fee is kept as text, like the other form inputs, so whatever the user types can be held
    /// before any conversion.
    /// </summary>
    [ObservableProperty] private string _newAppointmentFee = "10000";
    [ObservableProperty] private string _newAppointmentTheme = "総合";
    [ObservableProperty] private string _revenueSummaryText = "予約 0 件 / 今月売上 0 円";
    /// <summary>
    /// Each theme key in BaikaTextKeys.Themes is mapped through RationaleLabels.Theme once, at
    /// construction, and the key order is kept.
    /// </summary>
    public IReadOnlyList<string> ReadingThemeOptions { get; } =
        BaikaTextKeys.Themes.Select(BaikaPro.Application.Readings.RationaleLabels.Theme).ToArray();
    public ObservableCollection<FortuneCycleRow> YearlyFortunes { get; } = new();
    public ObservableCollection<FortuneCycleRow> MonthlyFortunes { get; } = new();
    public ObservableCollection<FortuneCycleRow> DailyFortunes { get; } = new();
    /// <summary>
    /// Twelve consecutive years starting three before the current one: if Now.Year is Y, the list
    /// runs from Y-3 to Y+8. The FortuneYear default of Y therefore always lies inside it.
    /// </summary>
    public IReadOnlyList<int> FortuneYearOptions { get; } = Enumerable.Range(DateTime.Now.Year - 3, 12).ToArray();
    public IReadOnlyList<int> FortuneMonthOptions { get; } = Enumerable.Range(1, 12).ToArray();
    [ObservableProperty] private int _fortuneYear = DateTime.Now.Year;
    [ObservableProperty] private int _fortuneMonth = DateTime.Now.Month;
    [ObservableProperty] private string _fortuneStatus = "運勢を表示するには、鑑定実行で生年月日を入力してください。";
    [ObservableProperty] private string _lifeHexagramSummary = "";
    [ObservableProperty] private string _fortuneMonthlySvg = "";
    /// <summary>図書館閲覧ドロワー。</summary>
    public LibraryViewerViewModel LibraryViewer { get; } = new();
    /// <summary>生涯運気曲線のSVG。</summary>
    [ObservableProperty] private string _lifetimeCurveSvg = "";

    // 鑑定入力（生年月日時刻）。
    [ObservableProperty] private string _intakeDisplayName = "山田 太郎";
    /// <summary>
    /// Starts from TrialInputPolicy.DefaultDate, the same policy whose RangeNotice is appended to
    /// TrialNotice. The birth time below starts empty.
    /// </summary>
    [ObservableProperty] private string _intakeBirthDateText = TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
    [ObservableProperty] private string _intakeBirthTimeText = "";
    [ObservableProperty] private string _intakeGenderText = "不明";
    [ObservableProperty] private string _intakeQuestion = "";
    /// <summary>占うとき選択している起卦法。</summary>
    [ObservableProperty] private string _selectedCastMethodLabel = CastMethodCatalog.All[0].Label;
    /// <summary>
    /// With IntakeUseNow on by default, the cast date and time fields are prefilled from NowJst()
    /// at the moment the view model is constructed.
    /// </summary>
    [ObservableProperty] private bool _intakeUseNow = true;
    [ObservableProperty] private string _intakeCastDateText = NowJst().ToString("yyyy/MM/dd");
    [ObservableProperty] private string _intakeCastTimeText = NowJst().ToString("HH:mm");
    [ObservableProperty] private string _castNumbersText = "";
    [ObservableProperty] private string _castText = "";
    [ObservableProperty] private string _castDirectionText = "";
    [ObservableProperty] private string _castDirectionLowerText = "";
    [ObservableProperty] private string _nowCastSummary = "「今この瞬間」ボタンで、現在の時刻から卦を立てます。";
    /// <summary>
    /// This list is observable rather than get-only, so the whole option set can be replaced. The
    /// selected label above starts at the first catalogue entry.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<string> _castMethodOptions = CastMethodCatalog.Labels;
    public IReadOnlyList<string> IntakeGenderOptions { get; } = new[] { "男", "女", "不明" };

    // 体用の類象。
    [ObservableProperty] private IReadOnlyList<WanwuRow> _tiYongWanwuRows = Array.Empty<WanwuRow>();

    // PDFプレビュー。
    public ObservableCollection<byte[]> PreviewPages { get; } = new();
    /// <summary>
    /// A plain field with no change notification, so bindings are not told when the preview kind
    /// changes.
    /// </summary>
    private string _previewKind = "standard";

    // 十応の外応ノート。
    public ObservableCollection<ExternalNoteRow> ExternalNotes { get; } = new();
    public IReadOnlyList<string> ExternalKindOptions { get; } = BaikaTextRepository.ExternalKinds;
    /// <summary>
    /// Defaults to the first external kind, so ExternalKinds must be non-empty when this object is
    /// created. The observation options start empty.
    /// </summary>
    [ObservableProperty] private string _newNoteKind = BaikaTextRepository.ExternalKinds[0];
    [ObservableProperty] private string _newNoteObservation = "";
    [ObservableProperty] private string _newNoteMemo = "";
    [ObservableProperty] private IReadOnlyList<string> _newNoteObservationOptions = Array.Empty<string>();
    [ObservableProperty] private string _externalNoteStatus = "十応の観測を記録すると、鑑定実行で外応の補正に使えます。後日、結果を照合して残せます。";
    [ObservableProperty] private string _externalNoteStats = "";

    // 万物類象の逆引き（卦→物事、物事→卦）。
    [ObservableProperty] private string _wanwuQuery = "";
    [ObservableProperty] private string _wanwuSummary = "卦（震・木・雷など）からも、類象（犬・長男・東など）からも引けます。";
    /// <summary>起卦法の比較（同じ時刻で複数の起卦法の卦を並べる）。</summary>
    public ObservableCollection<CastCompareRow> CastCompareRows { get; } = new();
    [ObservableProperty] private string _castCompareStatus = "「起卦法を比較」を押すと、10種の起卦法を同じ時刻で並べます。";

    // 応期の一覧。
    public ObservableCollection<TimingRow> TimingRows { get; } = new();
    public ObservableCollection<TimingRow> TimingToolRows { get; } = new();
    public IReadOnlyList<string> TimingElementOptions { get; } = ChartLabels.ElementOrder.Select(e => e.ToJa()).ToArray();
    /// <summary>
    /// This default is written as literal text instead of being taken from TimingElementOptions.
    /// </summary>
    [ObservableProperty] private string _timingToolElement = "木";

    // 用語辞典。
    /// <summary>
    /// Rebuilt from GlossaryAll each time GlossaryFilter changes.
    /// </summary>
    [ObservableProperty] private IReadOnlyList<GlossaryRow> _glossaryRows = Array.Empty<GlossaryRow>();
    /// <summary>用語辞典の絞り込み文字列。</summary>
    [ObservableProperty] private string _glossaryFilter = "";
    /// <summary>八卦類象タブの行。</summary>
    [ObservableProperty] private IReadOnlyList<MasterRow> _masterRows = Array.Empty<MasterRow>();

    /// <summary>
    /// Everything up to getRevenue/getMonthlyRevenue is required. The trailing stores default to
    /// null: generateSocialPost goes to the base as given, and the other optional stores are
    /// replaced below by Null* implementations, so the child view models never receive null.
    /// </summary>
    public ShellViewModel(RunFirstDiagnosticsUseCase runDiagnostics, GetStartupRouteUseCase getStartupRoute, IAppStateStore appState, CreateManualActivationRequestUseCase createManualActivation, GetLicenseStatusUseCase getLicenseStatus, ActivateLicenseUseCase activateLicense, ISaveLocationPicker saveLocationPicker, AskAiAssistantUseCase askAiAssistant, CreateBackupUseCase createBackup, IPractitionerProfileStore profileStore, BaikaReadingComposer readingComposer, IBaikaCompatibilityComposer compatibilityComposer, IBaikaMasterProvider master,
        BaikaTextRepository text, BaikaRulesetCatalog rulesetCatalog, ExportPdfReportUseCase exportPdf, IReadingReportPreviewer previewer,
        DeleteCustomerUseCase deleteCustomer, IConfirmationDialog confirmationDialog, PolishReadingTextUseCase polishText,
        InitializeCustomerStoreUseCase initializeCustomerStore, SearchCustomersUseCase searchCustomers, CreateCustomerUseCase createCustomer,
        CreateReadingSessionUseCase createReadingSession, ListReadingSessionsUseCase listReadingSessions,
        InitializePracticeStoreUseCase initializePractice, CreateAppointmentUseCase createAppointment, ListAppointmentsUseCase listAppointments,
        GetRevenueSummaryUseCase getRevenue, GetMonthlyRevenueUseCase getMonthlyRevenue,
        IUserRulesetStore? userRulesetStore = null, GenerateSocialPostUseCase? generateSocialPost = null,
        BaikaPro.Application.Operations.IReportLayoutStore? reportLayoutStore = null,
        BaikaPro.Application.Operations.ICockpitNoteStore? cockpitNoteStore = null,
        BaikaPro.Application.Operations.ICastHistoryStore? castHistoryStore = null,
        BaikaPro.Application.Operations.IMailTemplateStore? mailTemplateStore = null,
        BaikaPro.Application.Operations.IMailReadingPdfExporter? mailReadingPdfExporter = null)
        : base(runDiagnostics, getStartupRoute, appState, createManualActivation, getLicenseStatus, activateLicense, saveLocationPicker, askAiAssistant, createBackup, profileStore, generateSocialPost)
    {
        // These services are kept for later commands. The constructor body itself uses only
        // readingComposer, confirmationDialog, _text and _master directly.
        _readingComposer = readingComposer;
        _compatibilityComposer = compatibilityComposer;
        _master = master;
        _text = text;
        _rulesetCatalog = rulesetCatalog;
        _userRulesetStore = userRulesetStore;
        _exportPdf = exportPdf;
        _previewer = previewer;
        _deleteCustomer = deleteCustomer;
        _confirmationDialog = confirmationDialog;
        _polishText = polishText;
        _initializeCustomerStore = initializeCustomerStore;
        _searchCustomers = searchCustomers;
        _createCustomer = createCustomer;
        _createReadingSession = createReadingSession;
        _listReadingSessions = listReadingSessions;
        _initializePractice = initializePractice;
        _createAppointment = createAppointment;
        _listAppointments = listAppointments;
        _getRevenue = getRevenue;
        _getMonthlyRevenue = getMonthlyRevenue;

        // The practitioner profile is read first and passed straight to LoadUserRuleSetFields.
        // Branding is then loaded before any child view model is created.
        _userProfile = SafeUserProfile();
        LoadUserRuleSetFields(_userProfile);
        LoadBranding();
        ReportStudio = new ReportStudioViewModel(reportLayoutStore ?? new NullReportLayoutStore());
        _castHistoryStore = castHistoryStore ?? new NullCastHistoryStore();
        LiveCockpit = new LiveCockpitViewModel(readingComposer, cockpitNoteStore ?? new NullCockpitNoteStore(), confirmationDialog);
        MailReadingPack = new MailReadingPackViewModel(
            mailTemplateStore ?? new NullMailTemplateStore(),
            mailReadingPdfExporter ?? new NullMailReadingPdfExporter(), profileStore);
        Presentation = new PresentationModeViewModel(readingComposer);

        NavItems = new ObservableCollection<NavItem>();
        // The list order is the menu order. The fixed screens end with PDF output, then
        // PremiumNavItems are inserted, then the practice, notes, tools, settings, dictionary, AI
        // and settings entries follow.
        var edition = new List<NavItem>
        {
            new(AppScreen.Dashboard, "ダッシュボード"),
            new(AppScreen.Customers, "顧客管理"),
            new(AppScreen.Intake, "鑑定実行（今この瞬間）"),
            new(AppScreen.Chart, "三卦と体用"),
            new(AppScreen.Details, "詳細（互変-旺衰-類象）"),
            new(AppScreen.Fortune, "運勢（流年-流月-日運）"),
            new(AppScreen.Comparison, "流派比較"),
            new(AppScreen.Compatibility, "相性鑑定"),
            new(AppScreen.Group, "グループ相性"),
            new(AppScreen.Editor, "鑑定文"),
            new(AppScreen.Pdf, "PDF出力")
        };
        edition.AddRange(PremiumNavItems());
        edition.Add(new(AppScreen.Practice, "実務（予約-売上）"));
        edition.Add(new(AppScreen.Takujitsu, "外応ノート（看板機能）"));
        edition.Add(new(AppScreen.Tools, "実務ツール"));
        edition.Add(new(AppScreen.RuleSetSettings, "流派設定"));
        edition.Add(new(AppScreen.Master, "用語辞典-八卦類象"));
        edition.Add(new(AppScreen.Ai, "AIアシスタント"));
        edition.Add(new(AppScreen.Settings, "設定"));
        EditionNavItems = edition;

        RuleSets = new ObservableCollection<RuleSetViewItem>();
        RuleSetComparisonRows = new ObservableCollection<SchoolCompareRow>();
        // GlossaryRows starts as the whole glossary, so the list is unfiltered at startup.
        // WanwuResults starts as a new collection holding every wanwu row.
        GlossaryAll = MasterCatalog.BuildGlossary(_text);
        GlossaryRows = GlossaryAll;
        TrigramRows = MasterCatalog.BuildTrigramRows(_master);
        WanwuAllRows = MasterCatalog.BuildWanwuRows(_master);
        WangShuaiTableRows = MasterCatalog.BuildWangShuaiTable(_master);
        WanwuResults = new ObservableCollection<WanwuRow>(WanwuAllRows);

        // The license state and trial limits are set before any data load, so the loads that
        // follow run under the current edition. SelectedCustomer is set only after LoadCustomers;
        // with no customers, FirstOrDefault leaves it null.
        RunDiagnostics();
        RefreshLicense();
        ApplyTrialRestrictions();
        LoadPdfSettings();
        LoadCustomers();
        SelectedCustomer = Customers.FirstOrDefault();
        LoadPractice();
        RefreshCustomerAlerts();
        LoadExternalNotes();
        RebuildMasterRows();
        ResetFortuneOptions();
        // The greeting is added as a non-user bubble flagged IsWelcome, before routing, so it is
        // already in ChatMessages on whichever screen opens first.
        ChatMessages.Add(new ChatBubble
        {
            IsUser = false,
            IsWelcome = true,
            Text = "こんにちは。このソフトの使い方や、梅花心易の用語（起卦-本卦-互卦-変卦-体用-旺衰-外応-応期など）についてお答えします。鑑定を実行すると、表示中の卦についてもご質問いただけます。\n例：「PDFの保存先を変えたい」「体用って何？」「互卦の見方は？」"
        });
        // The start screen is chosen first, and the nav selection is synced after it so the
        // highlighted menu item matches the chosen screen.
        RouteToStartScreen();
        SyncNavSelection();
    }

    /// <summary>
    /// Trial mode shows a fixed trial title; otherwise the title comes from
    /// AppEdition.ProductDisplayName.
    /// </summary>
    public override string ProductName => IsTrial ? "梅花心易鑑定ソフト 体験版" : AppEdition.ProductDisplayName;
    protected override string DocumentsFolderName => "BaikaPro";
    protected override PractitionerProfile DefaultProfile => DefaultBranding;
    public override string AssistantIntroText => "アプリの使い方や、梅花心易の用語、表示中の卦についてお答えします。回答はこのPC内のAIが生成し、外部送信はありません。占いの最終的な判断は鑑定結果（計算）が正です。";
    public override string AssistantInputPlaceholder => "質問を入力（例：体用って何？／PDFの保存先を変えたい）";

    /// <summary>
    /// Trial use is permitted, but the AI is enabled only when the base reports the copy as
    /// activated.
    /// </summary>
    protected override bool AllowTrialUsage => true;
    protected override bool IsAiEnabledForUser => base.IsActivated;

    public bool IsTrialEdition => IsTrial;
    /// <summary>
    /// The backup option and intake-name editing are both hidden in trial mode; IsTrialEdition
    /// exposes the base IsTrial flag for bindings.
    /// </summary>
    public bool ShowBackup => !IsTrial;
    public string TrialNotice => "体験版：サンプルの方で、三卦と体用・鑑定文の閲覧のみご利用いただけます。PDF出力・相性鑑定・顧客管理・予約売上・バックアップ・AIアシスタントは製品版の機能です。" + TrialInputPolicy.RangeNotice;
    public bool IsIntakeNameEditable => !IsTrial;

    protected override void NavigateToActivation() => SelectedScreen = AppScreen.Activation;
    /// <summary>
    /// In trial mode, a request for the dashboard lands on the intake screen.
    /// </summary>
    protected override void NavigateToDashboard() => SelectedScreen = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
    protected override void NavigateToDiagnostics() => SelectedScreen = AppScreen.FirstRun;
    protected override void OnActivationStateChanged()
    {
        // Trial limits are reapplied on every activation change. A trial state returns early, so
        // external notes, fortune cycles and the rule-set comparison are rebuilt only for an
        // activated edition.
        ApplyTrialRestrictions();
        if (IsTrial)
        {
            return;
        }
        LoadExternalNotes();
        RefreshFortuneCycles();
        RebuildRuleSetComparison();
    }

    /// <summary>
    /// These get-only collections are assigned once in the constructor, so bindings keep the same
    /// instances for the object's lifetime.
    /// </summary>
    public ObservableCollection<NavItem> NavItems { get; }
    public ObservableCollection<RuleSetViewItem> RuleSets { get; }
    public ObservableCollection<SchoolCompareRow> RuleSetComparisonRows { get; }
}
