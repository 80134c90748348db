/*
 * The framework half of a fortune program's main view model: licence state and activation, the
 * first-run diagnostics, start routing, the practitioner's branding, the PDF settings, the AI chat,
 * the social-post draft and the backup. The constructor only stores its dependencies and creates
 * the chat list; the derived view model calls LoadBranding, RunDiagnostics, RefreshLicense,
 * LoadPdfSettings and RouteToStartScreen itself once its own state exists. Navigation goes through
 * the abstract hooks, so this class never knows the program's screens.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Startup;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Pdf;
using FortuneKit.Presentation.Models;
using FortuneKit.Presentation.Services;
using FortuneKit.Security;

namespace FortuneKit.Presentation.ViewModels;

public abstract partial class FortuneShellViewModelBase : ObservableObject
{
    private readonly RunFirstDiagnosticsUseCase _runDiagnostics;
    private readonly GetStartupRouteUseCase _getStartupRoute;
    private readonly CreateManualActivationRequestUseCase _createManualActivation;
    private readonly GetLicenseStatusUseCase _getLicenseStatus;
    private readonly ActivateLicenseUseCase _activateLicense;
    private readonly AskAiAssistantUseCase _askAiAssistant;
    private readonly CreateBackupUseCase _createBackup;
    private readonly IPractitionerProfileStore _profileStore;
    private readonly GenerateSocialPostUseCase? _generateSocialPost;
    private PractitionerProfile? _profile;
    private bool _isActivated;

    /// <summary>
    /// Only stores the dependencies and creates the chat list; nothing is loaded here, so every
    /// observable property keeps its initial value until the derived class calls the load methods.
    /// </summary>
    protected FortuneShellViewModelBase(RunFirstDiagnosticsUseCase runDiagnostics, GetStartupRouteUseCase getStartupRoute,
        IAppStateStore appState, CreateManualActivationRequestUseCase createManualActivation, GetLicenseStatusUseCase getLicenseStatus,
        ActivateLicenseUseCase activateLicense, ISaveLocationPicker saveLocationPicker, AskAiAssistantUseCase askAiAssistant,
        CreateBackupUseCase createBackup, IPractitionerProfileStore profileStore, GenerateSocialPostUseCase? generateSocialPost)
    {
        _runDiagnostics = runDiagnostics;
        _getStartupRoute = getStartupRoute;
        AppState = appState;
        _createManualActivation = createManualActivation;
        _getLicenseStatus = getLicenseStatus;
        _activateLicense = activateLicense;
        SaveLocationPicker = saveLocationPicker;
        _askAiAssistant = askAiAssistant;
        _createBackup = createBackup;
        _profileStore = profileStore;
        _generateSocialPost = generateSocialPost;
        ChatMessages = new ObservableCollection<ChatBubble>();
    }

    // --- 製品の見せ方（派生側が決める） ---

    public abstract string ProductName { get; }

    /// <summary>ドキュメント内のアプリ用フォルダー名（既定の保存先に使う）。</summary>
    protected abstract string DocumentsFolderName { get; }

    /// <summary>鑑定者プロフィールが未保存のときの既定。</summary>
    protected abstract PractitionerProfile DefaultProfile { get; }

    /// <summary>
    /// Empty by default, and it is also what the default BuildAssistantSystemPrompt returns, so a
    /// derived class that overrides neither sends an empty system prompt.
    /// </summary>
    public virtual string AssistantIntroText => "";

    public virtual string AssistantInputPlaceholder => "";

    /// <summary>未認証でも体験版として使えるか（false なら認証画面に固定）。</summary>
    protected virtual bool AllowTrialUsage => false;

    /// <summary>
    /// Read on every SendChat rather than cached, so activating the licence during a session
    /// enables the assistant at once.
    /// </summary>
    protected virtual bool IsAiEnabledForUser => IsActivated;

    /// <summary>
    /// Passed unchanged to the social-post use case together with SocialPostForbiddenTerms; both
    /// default to empty lists.
    /// </summary>
    protected virtual IReadOnlyList<string> SocialPostHashtagSeeds => [];

    protected virtual IReadOnlyList<string> SocialPostForbiddenTerms => [];

    protected abstract void NavigateToActivation();

    protected abstract void NavigateToDashboard();

    protected abstract void NavigateToDiagnostics();

    /// <summary>認証状態が変わったとき、その場で（同期的に）呼ばれる。</summary>
    protected virtual void OnActivationStateChanged() { }

    protected virtual void OnDesignThemeChanged() { }

    /// <summary>
    /// The question is passed so an override can tailor the prompt to it; the default ignores it.
    /// </summary>
    protected virtual string BuildAssistantSystemPrompt(string question) => AssistantIntroText;

    /// <summary>投稿の話題。鑑定がまだなければ null。</summary>
    protected virtual string? BuildSocialPostTopicSummary() => null;

    // --- ライセンス ---

    /// <summary>認証済みか。変更すると体験版・ロック・製品名を更新し、OnActivationStateChanged を呼ぶ。</summary>
    public bool IsActivated
    {
        get => _isActivated;
        set
        {
            // SetProperty returns false when the value is unchanged, so the dependent
            // notifications and OnActivationStateChanged run only on a real change; applying the
            // same status twice raises nothing.
            if (!SetProperty(ref _isActivated, value)) return;
            OnPropertyChanged(nameof(IsTrial));
            OnPropertyChanged(nameof(IsLocked));
            // Raised because a derived ProductName may depend on activation.
            OnPropertyChanged(nameof(ProductName));
            OnActivationStateChanged();
        }
    }

    /// <summary>未認証で、体験版としての利用が許されている。</summary>
    public bool IsTrial => !IsActivated && AllowTrialUsage;

    /// <summary>未認証で、体験版としての利用も許されていない。</summary>
    public bool IsLocked => !IsActivated && !AllowTrialUsage;

    [ObservableProperty] private string _licenseState = "";
    [ObservableProperty] private string _activationKeyInput = "";
    [ObservableProperty] private string _manualActivationRequestCode = "";
    [ObservableProperty] private string? _statusMessage;

    /// <summary>保存されたライセンスを読み直す。</summary>
    public void RefreshLicense() => ApplyLicense(_getLicenseStatus.Execute());

    [RelayCommand]
    private void ActivateLicense()
    {
        // The null guard covers a binding that writes null despite the declared type; the key is
        // trimmed before it is checked.
        var status = _activateLicense.Execute((ActivationKeyInput ?? "").Trim());
        ApplyLicense(status);
        // Written after ApplyLicense, so IsActivated and LicenseState already reflect the result;
        // a failure appends the status Detail.
        StatusMessage = status.IsActivated
            ? "ライセンス認証が完了しました。"
            : "ライセンス認証できませんでした：" + status.Detail;
    }

    /// <summary>オフライン認証用の申請コードを、このPCについて作る。</summary>
    [RelayCommand]
    private void CreateManualActivationRequest()
    {
        // With an empty key box a fixed key is used, and the machine is identified as machine name
        // and user name joined by "|", for example "DESK|admin".
        var key = string.IsNullOrWhiteSpace(ActivationKeyInput) ? "PRO-LICENSE" : ActivationKeyInput.Trim();
        ManualActivationRequestCode = _createManualActivation
            .Execute(key, Environment.MachineName + "|" + Environment.UserName).RequestCode;
        StatusMessage = "申請コードを作成しました。販売元へお送りください。";
    }

    private void ApplyLicense(LicenseStatus status)
    {
        // Set before IsActivated so that OnActivationStateChanged already sees the new label;
        // unactivated copies read as trial or unlicensed depending on AllowTrialUsage.
        LicenseState = status.IsActivated ? "認証済み" : AllowTrialUsage ? "体験版" : "未認証";
        IsActivated = status.IsActivated;
    }

    // --- 診断と起動画面 ---

    public ObservableCollection<string> DiagnosticsLines { get; } = new();

    [ObservableProperty] private string _recommendedAiMode = "";

    public void RunDiagnostics()
    {
        var report = _runDiagnostics.Execute();
        // Cleared first so repeated runs replace the lines instead of appending to them.
        DiagnosticsLines.Clear();
        foreach (var line in report.Lines) DiagnosticsLines.Add(line);
        RecommendedAiMode = report.RecommendedAiMode;
    }

    /// <summary>初回は診断、認証が必要なら認証画面、それ以外はダッシュボードへ。</summary>
    public void RouteToStartScreen()
    {
        // AllowTrialUsage lets the use case send an unactivated copy to the dashboard instead of
        // the activation screen; an unfinished first run still goes to diagnostics.
        switch (_getStartupRoute.Execute(AllowTrialUsage))
        {
            case StartupRoute.Diagnostics: NavigateToDiagnostics(); break;
            case StartupRoute.Activation: NavigateToActivation(); break;
            default: NavigateToDashboard(); break;
        }
    }

    /// <summary>初回診断を見終えた（次回からは通常の起動画面）。</summary>
    [RelayCommand]
    private void CompleteFirstRun()
    {
        // Loads the current state and changes only the flag, so saved PDF settings are kept;
        // routing again then opens the normal start screen.
        AppState.Save(AppState.Load() with { FirstRunCompleted = true });
        RouteToStartScreen();
    }

    // --- 鑑定者プロフィール ---

    [ObservableProperty] private string _profileBrand = "";
    [ObservableProperty] private string _profilePractitionerName = "";
    [ObservableProperty] private string _profileContact = "";
    [ObservableProperty] private string _profileDisclaimer = "";

    public void LoadBranding()
    {
        // A missing stored profile falls back to DefaultProfile, which is not written to the store
        // until SaveProfile runs.
        _profile = _profileStore.Load() ?? DefaultProfile;
        ProfileBrand = _profile.Brand;
        ProfilePractitionerName = _profile.PractitionerName;
        ProfileContact = _profile.Contact;
        ProfileDisclaimer = _profile.Disclaimer;
    }

    public PractitionerProfile CurrentProfile() => _profile ?? DefaultProfile;

    [RelayCommand]
    private void SaveProfile()
    {
        // The with expression keeps any other members of the current or default profile and
        // replaces only the four edited fields.
        _profile = CurrentProfile() with
        {
            Brand = ProfileBrand, PractitionerName = ProfilePractitionerName,
            Contact = ProfileContact, Disclaimer = ProfileDisclaimer,
        };
        _profileStore.Save(_profile);
        StatusMessage = "鑑定者プロフィールを保存しました。";
    }

    // --- PDF の設定 ---

    protected IAppStateStore AppState { get; }

    protected ISaveLocationPicker SaveLocationPicker { get; }

    [ObservableProperty] private string _pdfSaveFolder = "";
    [ObservableProperty] private bool _askPdfLocationEachTime;
    [ObservableProperty] private string _selectedDesignThemeId = "";
    [ObservableProperty] private string? _pdfStatusMessage;

    /// <summary>PDF の保存先（未設定ならドキュメント内のアプリ用フォルダー）。</summary>
    public string PdfSaveFolderDisplay => string.IsNullOrWhiteSpace(PdfSaveFolder)
        ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), DocumentsFolderName)
        : PdfSaveFolder;

    public IReadOnlyList<ReportDesignThemeInfo> DesignThemeOptions { get; } =
        ReportDesignThemes.All.Select(t => new ReportDesignThemeInfo(t.Id, t.DisplayName)).ToArray();

    /// <summary>
    /// True only while LoadPdfSettings writes the properties, so the change handlers below do not
    /// write the values just read back to the store.
    /// </summary>
    private bool _loadingPdfSettings;

    public void LoadPdfSettings()
    {
        var state = AppState.Load();
        _loadingPdfSettings = true;
        try
        {
            // These generated setters fire the change handlers, which see the flag and skip
            // saving; Resolve maps the stored id, possibly null, to a theme whose Id is selected.
            PdfSaveFolder = state.LastPdfFolder ?? "";
            AskPdfLocationEachTime = state.AskPdfLocationEachTime;
            SelectedDesignThemeId = ReportDesignThemes.Resolve(state.DesignThemeId).Id;
        }
        finally { _loadingPdfSettings = false; }
    }

    partial void OnPdfSaveFolderChanged(string value)
    {
        // Raised even during loading, because the display value is derived from PdfSaveFolder.
        OnPropertyChanged(nameof(PdfSaveFolderDisplay));
        // Each save reloads the state and replaces one member, so settings saved elsewhere in
        // between are not lost.
        if (!_loadingPdfSettings) AppState.Save(AppState.Load() with { LastPdfFolder = value });
    }

    partial void OnAskPdfLocationEachTimeChanged(bool value)
    {
        if (!_loadingPdfSettings) AppState.Save(AppState.Load() with { AskPdfLocationEachTime = value });
    }

    partial void OnSelectedDesignThemeIdChanged(string value)
    {
        // Returning early during loading skips both the save and OnDesignThemeChanged.
        if (_loadingPdfSettings) return;
        AppState.Save(AppState.Load() with { DesignThemeId = value });
        OnDesignThemeChanged();
    }

    [RelayCommand]
    private void ChoosePdfFolder()
    {
        // Opens at the displayed folder, which may be the Documents fallback; cancelling returns
        // null and leaves the setting as it was.
        var folder = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", PdfSaveFolderDisplay);
        if (folder is not null) PdfSaveFolder = folder;
    }

    // --- AI アシスタント ---

    public ObservableCollection<ChatBubble> ChatMessages { get; }

    [ObservableProperty] private string _chatInput = "";

    [RelayCommand]
    private async Task SendChat()
    {
        // A blank or whitespace-only input sends nothing and leaves the input box untouched.
        var question = (ChatInput ?? "").Trim();
        if (question.Length == 0) return;
        // The box is cleared and the user's bubble added before the await, so the question shows
        // while the answer is pending.
        ChatInput = "";
        ChatMessages.Add(new ChatBubble { IsUser = true, Text = question });
        // Without AI access a fixed message is shown as the answer and no request is made.
        var answer = IsAiEnabledForUser
            ? await _askAiAssistant.ExecuteAsync(BuildAssistantSystemPrompt(question), question)
            : "AIアシスタントは製品版の機能です。ライセンス認証でご利用いただけます（設定→ライセンス）。";
        ChatMessages.Add(new ChatBubble { IsUser = false, Text = answer });
    }

    // --- SNS 投稿文 ---

    [ObservableProperty] private string? _socialPostDraftText;
    [ObservableProperty] private string _socialPostStatus = "";

    [RelayCommand]
    private async Task GenerateSocialPost()
    {
        // A configuration without the use case is reported first, before any topic is built.
        if (_generateSocialPost is null)
        {
            SocialPostStatus = "SNS投稿文の作成はこの構成では使えません。";
            return;
        }
        var topic = BuildSocialPostTopicSummary();
        // A null or blank topic means there is nothing to post about yet.
        if (string.IsNullOrWhiteSpace(topic))
        {
            SocialPostStatus = "先に鑑定を実行してください。投稿文は表示中の卦から作ります。";
            return;
        }
        var result = await _generateSocialPost.ExecuteAsync(topic, SocialPostHashtagSeeds, SocialPostForbiddenTerms);
        SocialPostDraftText = result.Text;
        // The generation mode reported by the use case is shown in parentheses.
        SocialPostStatus = "投稿文の下書きを作成しました（" + result.Mode + "）。";
    }

    // --- バックアップ ---

    [RelayCommand]
    private void CreateBackup()
    {
        // Opens at the PDF folder; the use case adds a timestamped file name, for example
        // backup-20240101_093000.bak.
        var folder = SaveLocationPicker.PickFolder("バックアップの保存先を選択", PdfSaveFolderDisplay);
        if (folder is null) return;
        // Any exception from the backup, such as the database file not existing yet, becomes a
        // status message instead of propagating to the command.
        try
        {
            var result = _createBackup.Execute(folder);
            StatusMessage = "バックアップを作成しました：" + result.BackupPath;
        }
        catch (Exception ex)
        {
            StatusMessage = "バックアップを作成できませんでした：" + ex.Message;
        }
    }
}
