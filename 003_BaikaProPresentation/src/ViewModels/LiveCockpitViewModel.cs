/*
 * Drives a live consultation screen. SetContext stores the reading inputs only in a premium
 * edition and fills the summary lines, then rebuilds the theme-filtered sections and the chosen
 * customer's note history. A stopwatch times the session: its elapsed seconds are stored with each
 * new note, and it is reset when the customer changes and after a save. The save, edit, update and
 * delete commands all go through the note store keyed by _customerId, then reload the history and
 * report the outcome in NoteStatus instead of throwing. Notes cannot be saved until SetContext has
 * supplied a non-empty customer id.
 */
using System.Collections.ObjectModel;
using System.Linq;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Rulesets;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BaikaPro.Presentation.Navigation;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// ライブ鑑定コックピット。テーマ選択に応じて鑑定文の見出しを絞り込み、終身卦と流年・流月・日運を並べて表示する（プロプレミアム限定）。
/// 体用・旺衰・互卦・変卦は既存の計算結果から再利用し、鑑定メモの履歴と計時も扱う。
/// </summary>
public sealed partial class LiveCockpitViewModel : ObservableObject
{
    /// <summary>
    /// Written to NoteStatus by every note command and by the history refresh when the edition is
    /// not premium.
    /// </summary>
    public const string PremiumOnlyMessage = "ライブ鑑定コックピットはプロプレミアム版限定の機能です。";

    private readonly BaikaReadingComposer _composer;
    private readonly ICockpitNoteStore _noteStore;
    private readonly FortuneKit.Presentation.Services.IConfirmationDialog? _confirmationDialog;
    /// <summary>
    /// These three stay null outside the premium edition, because SetContext drops them there.
    /// </summary>
    private BaikaReadingDocument? _reading;
    private BaikaReadingDocument? _life;
    private ReadingSubject? _subject;
    private BaikaProfile _profile = BaikaProfilePresets.Standard;
    /// <summary>
    /// Raw reading text that RefreshSections splits into headed sections; it is kept empty outside
    /// premium, which leaves Sections empty.
    /// </summary>
    private string _readingText = "";
    /// <summary>
    /// An empty value means no customer, which blocks saving and loading notes; SetContext compares
    /// it ordinally to detect a customer switch.
    /// </summary>
    private string _customerId = "";
    /// <summary>
    /// Shared by the timer commands and note saving; ElapsedLabel only changes when Tick or a timer
    /// command runs, so the label does not advance by itself.
    /// </summary>
    private readonly System.Diagnostics.Stopwatch _stopwatch = new();

    /// <summary>
    /// Date source for the yearly, monthly and daily lines; it can be replaced through the public
    /// setter to compute them for a fixed date.
    /// </summary>
    public System.Func<System.DateOnly> NowProvider { get; set; } = () => System.DateOnly.FromDateTime(System.DateTime.Now);

    public LiveCockpitViewModel(BaikaReadingComposer composer, ICockpitNoteStore noteStore, FortuneKit.Presentation.Services.IConfirmationDialog? confirmationDialog = null)
    {
        _composer = composer;
        _noteStore = noteStore;
        _confirmationDialog = confirmationDialog;
        // ThemeLabels follows the order of ThemeFilters, so the first filter is both the default
        // theme and the fallback in RefreshSections.
        ThemeLabels = ThemeFilters.Select(t => t.Label).ToList();
        Sections = new ObservableCollection<CockpitReadingSection>();
        NoteHistory = new ObservableCollection<CockpitNoteListItem>();
        // Assigns the backing field directly, so the change hook does not run a section refresh
        // before any reading text exists.
        _selectedTheme = ThemeLabels[0];
    }

    public System.Collections.Generic.IReadOnlyList<string> ThemeLabels { get; }

    public ObservableCollection<CockpitReadingSection> Sections { get; }

    public ObservableCollection<CockpitNoteListItem> NoteHistory { get; }

    [ObservableProperty]
    private bool _hasReading;

    [ObservableProperty]
    private string _customerName = "";

    [ObservableProperty]
    private string _summaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";

    [ObservableProperty]
    private string _castLine = "";

    [ObservableProperty]
    private string _tiYongLine = "";

    [ObservableProperty]
    private string _lifeLine = "";

    [ObservableProperty]
    private string _thisYearLine = "";

    [ObservableProperty]
    private string _thisMonthLine = "";

    [ObservableProperty]
    private string _todayLine = "";

    [ObservableProperty]
    private string _selectedTheme;

    [ObservableProperty]
    private string _noteText = "";

    [ObservableProperty]
    private string _noteStatus = "鑑定メモを入力し、「メモを履歴に保存」で保存できます。";

    [ObservableProperty]
    private CockpitNoteListItem? _selectedNote;

    /// <summary>
    /// Empty when no note is being edited; BeginEditSelectedNote sets it and UpdateSelectedNote
    /// looks it up in NoteHistory.
    /// </summary>
    [ObservableProperty]
    private string _editingEntryId = "";

    [ObservableProperty]
    private bool _isTimerRunning;

    [ObservableProperty]
    private string _elapsedLabel = "00:00";

    /// <summary>顧客切替時に計時・入力中メモを破棄し、サロンの2人目への誤記入を防ぐ。</summary>
    public void SetContext(
        BaikaReadingDocument? reading,
        BaikaReadingDocument? life,
        ReadingSubject? subject,
        string customerId,
        string? readingText,
        BaikaProfile profile)
    {
        // Compares against the previous id before it is overwritten below, so the first call with
        // a non-empty id also counts as a switch; outside premium the stored id is always empty,
        // so every such call resets again.
        if (!string.Equals(_customerId, customerId, System.StringComparison.Ordinal))
        {
            ResetTimer();
            NoteText = "";
            EditingEntryId = "";
            SelectedNote = null;
        }
        // Outside premium every reading input is discarded and HasReading becomes false, so the
        // empty branch below runs; the profile is still stored.
        var isPremium = AppEdition.IsPremium;
        _reading = isPremium ? reading : null;
        _life = isPremium ? life : null;
        _subject = isPremium ? subject : null;
        _profile = profile;
        _customerId = isPremium ? customerId : "";
        _readingText = isPremium ? readingText ?? "" : "";
        HasReading = _reading is not null;

        // RefreshNoteHistory still runs here, so with a customer but no reading the history loads,
        // and otherwise NoteStatus shows the premium or no-customer prompt.
        if (_reading is null)
        {
            SummaryLine = "顧客を選び、鑑定を実行すると要約が表示されます。";
            CustomerName = "";
            CastLine = "";
            TiYongLine = "";
            LifeLine = "";
            ThisYearLine = "";
            ThisMonthLine = "";
            TodayLine = "";
            Sections.Clear();
            RefreshNoteHistory();
            return;
        }

        var r = _reading;
        CustomerName = r.Subject.DisplayName;
        SummaryLine = $"{CustomerName} 様　本卦 {r.Hexagrams.Primary.Name}／互卦 {r.Hexagrams.Mutual.Name}／変卦 {r.Hexagrams.Changed.Name}";
        CastLine = $"{r.Cast.MethodLabel}　{r.Cast.CastAtJst:yyyy年M月d日 H時mm分}（{r.Cast.LunarLabel}）";
        // Signed puts "+" before positive values only, for example 3 gives "+3", -2 gives "-2" and
        // 0 gives "0".
        TiYongLine = $"体 {r.TiYong.TiLabel}・用 {r.TiYong.YongLabel}　{r.TiYong.RelationLabel}　体の旺衰 {r.WangShuai.TiStateLabel}　差引{Signed(r.HuHen.ScoreNet)}（独自指標）";
        if (_life is not null && _subject is not null)
        {
            // 流年・流月・日運は表示時点の日付から求める。
            var today = NowProvider();
            // Year, Month and Day in the snapshot may each be null when the date is outside the
            // calendar data, and each line then shows its own fallback text.
            var snap = BaikaCockpitSnapshotBuilder.Build(_composer, _subject, _life.Reading, today, _profile);
            LifeLine = $"終身卦 {_life.Hexagrams.Primary.Name}　体 {_life.TiYong.TiLabel}";
            ThisYearLine = PeriodLine(snap.Year, "今年の流年卦は暦データの範囲外です。");
            ThisMonthLine = PeriodLine(snap.Month, "今月の流月卦は暦データの範囲外です。");
            // PeriodLine gets an empty fallback here because the null day is already handled by
            // the first branch.
            TodayLine = snap.Day is null
                ? "今日の日運は暦データの範囲外です。"
                : $"{today:M月d日}（{BaikaDayBranch.BranchName(today)}の日）　{PeriodLine(snap.Day, "")}";
        }
        else
        {
            // Reached when either the lifetime reading or the subject is missing.
            LifeLine = "生年月日が未入力のため、終身卦と流年・流月・日運は表示できません。";
            ThisYearLine = "";
            ThisMonthLine = "";
            TodayLine = "";
        }

        // Runs last so the sections and history use the text and id stored above.
        RefreshSections();
        RefreshNoteHistory();
    }

    /// <summary>
    /// Returns the given fallback text when d is null; otherwise it formats the hexagram names, the
    /// relation to the lifetime body, the support and drain figures and the signed net.
    /// </summary>
    private static string PeriodLine(BaikaPeriodDocument? d, string unavailable)
        => d is null ? unavailable : $"{d.Label}　{d.Hexagrams.Primary.Name}（互 {d.Hexagrams.Mutual.Name}・変 {d.Hexagrams.Changed.Name}）　終身体との関係 {d.RelationLabel}　生助{d.Support}・剋泄{d.Drain}・差引{Signed(d.Net)}";

    [RelayCommand]
    private void SelectTheme(string theme) => SelectedTheme = theme;

    /// <summary>
    /// Runs on every SelectedTheme change, including from SelectTheme and BeginEditSelectedNote, so
    /// the visible sections always follow the theme.
    /// </summary>
    partial void OnSelectedThemeChanged(string value) => RefreshSections();

    private void RefreshSections()
    {
        Sections.Clear();
        if (!AppEdition.IsPremium || string.IsNullOrWhiteSpace(_readingText))
        {
            return;
        }
        // An unknown label gives the default tuple, whose Keys is null, so the first filter's keys
        // are used instead.
        var keys = ThemeFilters.FirstOrDefault(t => t.Label == SelectedTheme).Keys ?? ThemeFilters[0].Keys;
        foreach (var (heading, body) in ReadingTextSections.Split(_readingText))
        {
            // Keys are ordinal substrings of the heading, and sections with a blank body are
            // skipped. Because the loop runs over sections, one that matches several keys is added
            // once, in text order.
            if (!string.IsNullOrWhiteSpace(body) && keys.Any(k => heading.Contains(k, System.StringComparison.Ordinal)))
            {
                Sections.Add(new CockpitReadingSection(heading, body));
            }
        }
    }

    private void RefreshNoteHistory()
    {
        NoteHistory.Clear();
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "顧客を選ぶと、その方の鑑定メモ履歴を表示します。";
            return;
        }
        try
        {
            // Newest first by SavedAt. Each item keeps the fields that editing needs plus a
            // display string with local time, theme and elapsed time.
            foreach (var entry in _noteStore.Load(_customerId).OrderByDescending(e => e.SavedAt))
            {
                NoteHistory.Add(new CockpitNoteListItem(
                    entry.EntryId,
                    entry.SavedAt,
                    entry.Theme,
                    entry.ElapsedSeconds,
                    entry.Text,
                    $"{entry.SavedAt.ToLocalTime():yyyy/MM/dd HH:mm}（{entry.Theme}・{FormatElapsed(entry.ElapsedSeconds)}）\n{entry.Text}"));
            }
            NoteStatus = NoteHistory.Count == 0
                ? "この方の鑑定メモ履歴はまだありません。"
                : $"この方の鑑定メモ履歴 {NoteHistory.Count} 件。";
        }
        catch
        {
            // Any store failure leaves the history empty, since it was cleared above, and only
            // changes the status.
            NoteStatus = "鑑定メモ履歴を読み込めませんでした。";
        }
    }

    [RelayCommand]
    private void StartTimer()
    {
        // Pressing start again while running does nothing; after a stop, the stopwatch resumes
        // from the time already counted.
        if (!AppEdition.IsPremium || _stopwatch.IsRunning)
        {
            return;
        }
        _stopwatch.Start();
        IsTimerRunning = true;
        Tick();
    }

    [RelayCommand]
    private void StopTimer()
    {
        // Stopping keeps the time already counted, and Tick shows the final value.
        _stopwatch.Stop();
        IsTimerRunning = false;
        Tick();
    }

    [RelayCommand]
    private void ResetTimer()
    {
        _stopwatch.Reset();
        IsTimerRunning = false;
        ElapsedLabel = FormatElapsed(0);
    }

    /// <summary>経過表示を更新する。</summary>
    public void Tick()
    {
        // Does nothing after a reset or before the first start, so the label stays "00:00" until
        // timing begins.
        if (_stopwatch.IsRunning || _stopwatch.Elapsed > System.TimeSpan.Zero)
        {
            ElapsedLabel = FormatElapsed((int)_stopwatch.Elapsed.TotalSeconds);
        }
    }

    [RelayCommand]
    private void SaveNoteToHistory()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId))
        {
            NoteStatus = "メモを保存する顧客が選択されていません。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "保存するメモを入力してください。";
            return;
        }
        try
        {
            // The id is "N-" followed by the Guid's 32 hex digits without hyphens; the elapsed
            // seconds are truncated.
            var entry = new CockpitNoteEntry(System.DateTimeOffset.Now, SelectedTheme, (int)_stopwatch.Elapsed.TotalSeconds, NoteText.Trim(), $"N-{System.Guid.NewGuid():N}");
            _noteStore.Append(_customerId, entry);
            NoteText = "";
            // Clearing edit mode means a save made while editing appends a new entry rather than
            // changing the old one.
            EditingEntryId = "";
            ResetTimer();
            RefreshNoteHistory();
            // Set after the refresh because the refresh overwrites NoteStatus.
            NoteStatus = $"{CustomerName} 様の鑑定メモを履歴に保存しました（{System.DateTime.Now:HH:mm}）。";
        }
        catch (System.Exception ex)
        {
            NoteStatus = "メモの保存に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void BeginEditSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "編集するメモを履歴から選択してください。";
            return;
        }
        EditingEntryId = SelectedNote.EntryId;
        // Setting the theme also re-filters the visible sections through the change hook.
        SelectedTheme = SelectedNote.Theme;
        NoteText = SelectedNote.Text;
        NoteStatus = "選択したメモを編集中です。修正後に「変更を保存」を押してください。";
    }

    [RelayCommand]
    private void UpdateSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (string.IsNullOrWhiteSpace(_customerId) || string.IsNullOrWhiteSpace(EditingEntryId))
        {
            NoteStatus = "先に履歴から編集するメモを選択してください。";
            return;
        }
        if (string.IsNullOrWhiteSpace(NoteText))
        {
            NoteStatus = "メモ本文を空にはできません。";
            return;
        }
        // Looked up in the loaded history so the update keeps the original SavedAt and
        // ElapsedSeconds; only the theme and text change.
        var selected = NoteHistory.FirstOrDefault(x => x.EntryId == EditingEntryId);
        if (selected is null)
        {
            NoteStatus = "更新対象のメモが見つかりません。履歴を再読み込みしてください。";
            return;
        }
        try
        {
            _noteStore.Update(_customerId, new CockpitNoteEntry(selected.SavedAt, SelectedTheme, selected.ElapsedSeconds, NoteText.Trim(), selected.EntryId));
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "鑑定メモの変更を保存しました。";
        }
        catch (System.Exception ex)
        {
            NoteStatus = "メモの更新に失敗しました: " + ex.Message;
        }
    }

    [RelayCommand]
    private void DeleteSelectedNote()
    {
        if (!AppEdition.IsPremium)
        {
            NoteStatus = PremiumOnlyMessage;
            return;
        }
        if (SelectedNote is null)
        {
            NoteStatus = "削除するメモを履歴から選択してください。";
            return;
        }
        // With no dialog supplied the note is deleted without asking; a declined confirmation
        // leaves the status unchanged.
        if (_confirmationDialog is not null
            && !_confirmationDialog.Confirm("鑑定メモの削除", "選択した鑑定メモを削除します。元に戻せません。"))
        {
            return;
        }
        try
        {
            // Uses the selected note's id, not EditingEntryId, and still clears the editor even if
            // it held a different note.
            _noteStore.Delete(_customerId, SelectedNote.EntryId);
            NoteText = "";
            EditingEntryId = "";
            RefreshNoteHistory();
            NoteStatus = "選択した鑑定メモを削除しました。";
        }
        catch (System.Exception ex)
        {
            NoteStatus = "メモの削除に失敗しました: " + ex.Message;
        }
    }

    private static string Signed(int v) => v > 0 ? $"+{v}" : v.ToString();

    private static string FormatElapsed(int totalSeconds)
    {
        // Negative input is treated as zero. For example 125 gives "02:05", and 3725 gives
        // "1:02:05" because the hours part is non-zero.
        var span = System.TimeSpan.FromSeconds(System.Math.Max(0, totalSeconds));
        return span.Hours > 0 ? span.ToString(@"h\:mm\:ss") : span.ToString(@"mm\:ss");
    }

    /// <summary>鑑定文の見出しを部分一致で拾うテーマ別の見出し候補。</summary>
    private static readonly (string Label, string[] Keys)[] ThemeFilters =
    [
        ("総合", ["本卦・互卦・変卦", "テーマ別：総合", "総合所見"]),
        ("体用・互変", ["体用判定", "互変の読み"]),
        ("旺衰・応期", ["旺衰の読み", "応期の目安"]),
        ("恋愛・対人", ["テーマ別：恋愛", "テーマ別：対人"]),
        ("仕事・金運", ["テーマ別：仕事", "テーマ別：金運"]),
        ("健康", ["テーマ別：健康"]),
        ("外応", ["外応の読み", "十応の深読み"]),
        ("深読み", BaikaDeepReadingHeadings.Personal.ToArray()),
    ];
}
