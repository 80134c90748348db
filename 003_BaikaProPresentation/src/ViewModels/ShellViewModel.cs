/*
 * Holds the state and collaborators behind the main shell view model: reading and compatibility
 * composers, rule sets, customer, appointment, revenue and PDF export use cases, and the
 * navigation selection. It also keeps caches of the last reading, the yearly fortune and the
 * preview and editor text. Fields marked [ObservableProperty] become public properties through the
 * CommunityToolkit source generator, and those properties raise change notifications that bindings
 * can observe.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>体験版でサンプルへ切替可能な名義。</summary>
    public const string TrialSampleName = "体験 太郎";

    /// <summary>
    /// Like the other readonly collaborators below, it can only be assigned in a constructor or
    /// initializer, so it stays fixed for the lifetime of the view model.
    /// </summary>
    private readonly BaikaReadingComposer _readingComposer;
    private readonly IBaikaCompatibilityComposer _compatibilityComposer;
    private readonly IBaikaMasterProvider _master;
    private readonly BaikaTextRepository _text;
    private readonly BaikaRulesetCatalog _rulesetCatalog;
    private readonly IUserRulesetStore _userRulesetStore;
    private readonly ExportPdfReportUseCase _exportPdf;
    private readonly IReadingReportPreviewer _previewer;
    private readonly DeleteCustomerUseCase _deleteCustomer;
    private readonly IConfirmationDialog _confirmationDialog;
    private readonly PolishReadingTextUseCase _polishText;
    /// <summary>
    /// Not readonly, unlike the services around it, so the profile can be replaced after
    /// construction.
    /// </summary>
    private BaikaProfile _userProfile;
    /// <summary>
    /// Generates a SelectedScreen property, so the shell starts on the Dashboard screen until
    /// something assigns another value.
    /// </summary>
    [ObservableProperty] private AppScreen _selectedScreen = AppScreen.Dashboard;
    [ObservableProperty] private NavItem _selectedNavItem;
    private bool _isSyncingNav;
    private readonly InitializeCustomerStoreUseCase _initializeCustomerStore;
    private readonly SearchCustomersUseCase _searchCustomers;
    private readonly CreateCustomerUseCase _createCustomer;
    private readonly CreateReadingSessionUseCase _createReadingSession;
    private readonly ListReadingSessionsUseCase _listReadingSessions;
    private readonly InitializePracticeStoreUseCase _initializePractice;
    private readonly CreateAppointmentUseCase _createAppointment;
    private readonly ListAppointmentsUseCase _listAppointments;
    private readonly GetRevenueSummaryUseCase _getRevenue;
    private readonly GetMonthlyRevenueUseCase _getMonthlyRevenue;

    /// <summary>体験版の顧客作成上限。</summary>
    public const int TrialCustomerLimit = 0;

    /// <summary>
    /// Generates SelectedCustomer; together with SelectedCompatibilityCustomerB it holds the two
    /// parties of a compatibility reading.
    /// </summary>
    [ObservableProperty] private CustomerListItem? _selectedCustomer;
    [ObservableProperty] private CustomerListItem? _selectedCompatibilityCustomerB;
    [ObservableProperty] private BaikaCompatibilityDocument? _lastCompatibility;

    // 今年の運勢（年運・統合年月リスト）の直近キャッシュ。
    private BaikaReadingDocument _lifeDocument;
    private ReadingSubject _lifeSubject;
    private string _lifeProfileKey;
    private string _lifeKey;

    /// <summary>当日の方法別キャスト履歴の保存先。</summary>
    private readonly ICastHistoryStore _castHistoryStore;

    /// <summary>
    /// The last composed document and the request that produced it are kept side by side.
    /// </summary>
    private BaikaReadingDocument _lastDocument;
    private BaikaReadingRequest _lastRequest;

    private string _defaultNarrative;
    private string _readingSubjectKey;
    private bool _suppressRecompute;
    /// <summary>
    /// Generates CastIncludeHourBranch, which stays false unless it is set.
    /// </summary>
    [ObservableProperty] private bool _castIncludeHourBranch;

    /// <summary>体験版が鑑定文の末尾に足す可視の案内。</summary>
    private const string TrialTextFooterNotice =
        "\n\n----\n※体験版では、三卦と体用・鑑定文の閲覧までをお試しいただけます。PDF鑑定書・相性鑑定・顧客管理・流派比較・実務は製品版の機能です。";
    /// <summary>
    /// These generated properties (Presenter, PreviewText, ReadingEditorText, IsPreviewBusy,
    /// PreviewStatus) carry the chart and the live preview state, and their change notifications
    /// can reach the UI.
    /// </summary>
    [ObservableProperty] private ChartPresenter? _presenter;
    [ObservableProperty] private string? _previewText;
    [ObservableProperty] private string? _readingEditorText;
    [ObservableProperty] private bool _isPreviewBusy;
    [ObservableProperty] private string? _previewStatus;

    private bool _externalNotesLoaded;
    private bool _suppressNoteSave;
}
