/*
 * Turns a composed reading and a life reading into display strings and role rows for an in-person
 * explanation screen, with a theme selector choosing which section is shown. SetContext stores the
 * readings only in the premium edition and then calls RefreshSummary, which rebuilds every string
 * from that stored state and blanks them all when there is nothing to show. The year, month and
 * day lines come from one snapshot built from the composer, the subject, the life reading, the
 * date from NowProvider and the stored profile. ReportChapterItem is a separate bindable chapter
 * toggle whose fixed entries cannot be edited and are drawn dimmed.
 */
using System.Collections.ObjectModel;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Rulesets;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>お客様前での説明モードの状態。</summary>
public sealed partial class PresentationModeViewModel : ObservableObject
{
    /// <summary>
    /// Used only to build the yearly, monthly and daily snapshot in RefreshSummary.
    /// </summary>
    private readonly BaikaReadingComposer _composer;
    /// <summary>
    /// Null outside the premium edition or before SetContext, and RefreshSummary treats null as
    /// nothing to show.
    /// </summary>
    private BaikaReadingDocument? _document;
    /// <summary>
    /// Supplies the body trigram and the reading that the year, month and day hexagrams are
    /// compared against. When it is null the fortune section shows only the missing-birthdate
    /// message.
    /// </summary>
    private BaikaReadingDocument? _life;
    private ReadingSubject? _subject;
    /// <summary>
    /// Kept in both editions and starts as the standard preset until SetContext replaces it.
    /// </summary>
    private BaikaProfile _profile = BaikaProfilePresets.Standard;

    public IReadOnlyList<PresentationThemeOption> ThemeOptions { get; } =
    [
        new PresentationThemeOption(PresentationTheme.ThreeHexagrams, "本卦・互卦・変卦"),
        new PresentationThemeOption(PresentationTheme.TiYong, "体用と旺衰"),
        new PresentationThemeOption(PresentationTheme.ThisYear, "今年の流年卦"),
        new PresentationThemeOption(PresentationTheme.ThisMonth, "今月の流月卦と今日の日運"),
    ];

    /// <summary>「今年」「今月」「今日」の基準日（テスト差し替え用）。</summary>
    public Func<DateOnly> NowProvider { get; set; } = () => DateOnly.FromDateTime(DateTime.Now);

    /// <summary>
    /// Set only in SetContext, and true exactly when a reading was kept.
    /// </summary>
    [ObservableProperty] private bool _hasReading;
    [ObservableProperty] private string _customerName = "";
    [ObservableProperty] private string _castLine = "";
    [ObservableProperty] private string _primaryHeadline = "";
    [ObservableProperty] private string _primaryDetail = "";
    [ObservableProperty] private string _mutualLine = "";
    [ObservableProperty] private string _changedLine = "";
    [ObservableProperty] private string _tiYongHeadline = "";
    [ObservableProperty] private string _tiYongDetail = "";
    [ObservableProperty] private string _yearHeadline = "";
    [ObservableProperty] private string _yearDetail = "";
    [ObservableProperty] private string _monthHeadline = "";
    [ObservableProperty] private string _monthDetail = "";
    [ObservableProperty] private string _todayLine = "";

    /// <summary>
    /// Emptied and refilled on every refresh, with one row per role in the reading.
    /// </summary>
    public ObservableCollection<PresentationRoleRow> RoleRows { get; } = [];

    public PresentationModeViewModel(BaikaReadingComposer composer)
    {
        _composer = composer;
    }

    /// <summary>
    /// The four IsTheme flags derive from this value, so they all get change notifications whenever
    /// it changes. That way at most one section is visible at a time.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsThemeThreeHexagrams))]
    [NotifyPropertyChangedFor(nameof(IsThemeTiYong))]
    [NotifyPropertyChangedFor(nameof(IsThemeThisYear))]
    [NotifyPropertyChangedFor(nameof(IsThemeThisMonth))]
    private PresentationTheme _selectedTheme;

    public bool IsThemeThreeHexagrams => SelectedTheme == PresentationTheme.ThreeHexagrams;
    public bool IsThemeTiYong => SelectedTheme == PresentationTheme.TiYong;
    public bool IsThemeThisYear => SelectedTheme == PresentationTheme.ThisYear;
    public bool IsThemeThisMonth => SelectedTheme == PresentationTheme.ThisMonth;

    /// <summary>
    /// The toolkit exposes this as SelectThemeCommand, which the theme buttons can bind with the
    /// theme as their parameter.
    /// </summary>
    [RelayCommand]
    private void SelectTheme(PresentationTheme theme)
    {
        SelectedTheme = theme;
    }

    public void SetContext(
        BaikaReadingDocument reading,
        BaikaReadingDocument life,
        ReadingSubject subject,
        BaikaProfile profile)
    {
        // Free版では鑑定結果を保持しない
        var premium = Navigation.AppEdition.IsPremium;
        _document = premium ? reading : null;
        _life = premium ? life : null;
        _subject = premium ? subject : null;
        // The profile is stored even in the free edition, although the snapshot that uses it is
        // built only in premium.
        _profile = profile;
        HasReading = _document is not null;
        // This derives from the kept reading, so the name stays empty in the free edition.
        CustomerName = _document?.Subject.DisplayName ?? "";
        // The fields must be assigned first, because RefreshSummary reads only them.
        RefreshSummary();
    }

    private void RefreshSummary()
    {
        RoleRows.Clear();
        if (!Navigation.AppEdition.IsPremium || _document is null)
        {
            // Chained assignment writes the same empty string to every property in the chain.
            CastLine = PrimaryHeadline = PrimaryDetail = MutualLine = ChangedLine = "";
            TiYongHeadline = TiYongDetail = YearHeadline = YearDetail = "";
            MonthHeadline = MonthDetail = TodayLine = "";
            return;
        }

        var document = _document;
        var hex = document.Hexagrams;

        CastLine =
            $"{document.Cast.MethodLabel}　{document.Cast.CastAtJst:yyyy年M月d日 H時mm分}" +
            $"（{document.Cast.LunarLabel}）";

        PrimaryHeadline = $"本卦　{hex.Primary.Name}（{hex.Primary.Reading}）";
        PrimaryDetail =
            $"上卦{hex.Primary.UpperLabel}・下卦{hex.Primary.LowerLabel}／" +
            $"{document.Cast.MovingLineLabel}が動く／{hex.Primary.Keyword}";
        MutualLine = $"互卦　{hex.Mutual.Name}（{hex.Mutual.Keyword}）";
        ChangedLine = $"変卦　{hex.Changed.Name}（{hex.Changed.Keyword}）";

        TiYongHeadline =
            $"体 {document.TiYong.TiLabel}　用 {document.TiYong.YongLabel}　{document.TiYong.RelationLabel}";
        TiYongDetail =
            $"{document.TiYong.RelationMeaning}。体は{document.WangShuai.TiStateLabel}" +
            $"（{document.WangShuai.MonthBranchLabel}）。";
        // The third column joins the role's relation label and its seasonal strength label.
        foreach (var role in document.TiYong.Roles)
        {
            RoleRows.Add(new PresentationRoleRow(
                role.RoleLabel, role.TrigramLabel, $"{role.RelationLabel}・{role.WangShuaiLabel}"));
        }

        // 生年月日が未入力（流年卦が作れない）の場合は、その旨を明示する
        if (_life is null || _subject is null)
        {
            YearHeadline = "生年月日が未入力のため、流年卦は表示できません。";
            // The month and day lines also depend on the life reading, so they are cleared as
            // well.
            YearDetail = MonthHeadline = MonthDetail = TodayLine = "";
            return;
        }

        // This single date feeds both the snapshot and the TodayLine label, so the two always
        // agree.
        var today = NowProvider();
        // Year, Month and Day may each come back null independently, and each gets its own
        // out-of-range message.
        var cockpit = BaikaCockpitSnapshotBuilder.Build(_composer, _subject, _life.Reading, today, _profile);
        YearHeadline = cockpit.Year is null
            ? "今年の流年卦は暦データの範囲外です。"
            : $"{cockpit.Year.Label}の流年卦　{cockpit.Year.Hexagrams.Primary.Name}";
        YearDetail = cockpit.Year is null
            ? ""
            : $"終身卦の体（{_life.TiYong.TiLabel}）との関係：{cockpit.Year.RelationLabel}。" +
              $"生助{cockpit.Year.Support}・剋泄{cockpit.Year.Drain}・差引{BaikaSignedText.Signed(cockpit.Year.Net)}（独自指標）。";

        MonthHeadline = cockpit.Month is null
            ? "今月の流月卦は暦データの範囲外です。"
            : $"{cockpit.Month.Label}の流月卦　{cockpit.Month.Hexagrams.Primary.Name}";
        MonthDetail = cockpit.Month is null
            ? ""
            : $"終身卦の体との関係：{cockpit.Month.RelationLabel}。差引{BaikaSignedText.Signed(cockpit.Month.Net)}（独自指標）。";

        TodayLine = cockpit.Day is null
            ? "今日の日運は暦データの範囲外です。"
            : $"{today:M月d日}の日運卦　{cockpit.Day.Hexagrams.Primary.Name}　終身体との関係 {cockpit.Day.RelationLabel}　差引{BaikaSignedText.Signed(cockpit.Day.Net)}";
    }
}

public sealed partial class ReportChapterItem : ObservableObject
{
    /// <summary>
    /// The backing field is written directly, so construction raises no IsEnabled change
    /// notification.
    /// </summary>
    public ReportChapterItem(string key, string displayName, string description, bool isEnabled, bool isFixed = false)
    {
        Key = key;
        DisplayName = displayName;
        Description = description;
        _isEnabled = isEnabled;
        IsFixed = isFixed;
    }

    public string Key { get; }
    public string DisplayName { get; }
    public string Description { get; }
    public bool IsFixed { get; }
    /// <summary>
    /// IsFixed is get-only, so these derived values never change and need no notifications.
    /// </summary>
    public bool CanEdit => !IsFixed;
    public double RowOpacity => IsFixed ? 0.6 : 1.0;

    /// <summary>
    /// This is the only value that changes after construction, for example when the user toggles
    /// the chapter.
    /// </summary>
    [ObservableProperty] private bool _isEnabled;
}
