/*
 * Turns the intake fields into a reading request, made of the subject, the trimmed question, a
 * cast input for the selected casting method, the selected profile and the observations marked for
 * use. It passes that request to _readingComposer and applies the resulting document to the
 * preview, the editor and LastDocument, whose setter refreshes the presenter, the library viewer
 * and the cockpit. The _suppressRecompute flag makes RecomputeChart a no-op while several fields
 * are changed together, and the caller runs one recompute afterwards. Explicit readings are saved
 * only when the subject belongs to the selected customer, and trial editions get a narrative
 * without deep readings plus a footer.
 */
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Customers;
using FortuneKit.Application.Operations;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>一生鑑定書の出力要求を作る（プロプレミアム版限定・生年月日が必要）。</summary>
    private ReportExportRequest? BuildLifetimeRequest(string outputDirectory, out string? error)
    {
        error = null;
        // The checks run in a fixed order (edition, then subject, then birth date), and each
        // failure returns null with its own message in error.
        if (!AppEdition.IsPremium)
        {
            error = "一生鑑定書はプロプレミアム版限定の機能です。プロプレミアム版でご利用いただけます。";
            return null;
        }
        if (!TryBuildSubject(out var subject, out var subjectError))
        {
            error = subjectError;
            return null;
        }
        // This pattern both unwraps the nullable birth date and rejects a subject that has none.
        if (subject.BirthDate is not DateOnly birthDate)
        {
            error = "一生鑑定書は生年月日が必要です。鑑定実行で生年月日を入力してください。";
            return null;
        }
        // An unparsable or blank birth time is not an error. It becomes null, so the builder below
        // gets a noon DateTime and false for the known-time flag. For example, an empty time field
        // gives 12:00 with hasTime false.
        TimeOnly? birthTime = TimeOnly.TryParse(IntakeBirthTimeText, out var parsedTime) ? parsedTime : null;
        try
        {
            return BaikaLifetimeRequestBuilder.Build(
                _readingComposer, _text, _master, subject,
                birthDate.ToDateTime(birthTime ?? new TimeOnly(12, 0)), birthTime.HasValue,
                CurrentSelectedProfile(), outputDirectory, IsTrial, CurrentProfile(), SelectedDesignThemeId);
        }
        catch (Exception ex)
        {
            // Any exception from the builder becomes a user-facing message with the exception text
            // appended, and no request is returned.
            error = "一生鑑定書を作成できませんでした: " + ex.Message;
            return null;
        }
    }

    /// <summary>生年月日の案内文（体験版では取得期間の制約を表示。製品版は空）。</summary>
    public string IntakeBirthNotice =>
        IsTrial ? FortuneKit.Licensing.TrialInputPolicy.RangeNotice : "";

    /// <summary>画面の根拠説明（現在選んでいる筮法の説明）。</summary>
    public string CastMethodHint =>
        CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Hint;

    /// <summary>現在の筮法が数値を入力するかどうか（画面で数値欄を出すかの判定）。</summary>
    public bool UsesNumbersInput => CastMethodCatalog.UsesNumbers(
        CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method);

    /// <summary>現在の筮法が文（漢字〇文字）を入力するかどうか。</summary>
    public bool UsesTextInput => CastMethodCatalog.UsesText(
        CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method);

    /// <summary>現在の筮法が方位を入力するかどうか。</summary>
    public bool UsesDirectionInput => CastMethodCatalog.UsesDirection(
        CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method);

    /// <summary>時支を加える入力チェックを出すかどうか（対応する筮法のみ）。</summary>
    public bool UsesHourBranchOption =>
        CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method is CastMethod.Number2 or CastMethod.Number3;

    /// <summary>起卦時刻欄は「今」オンのとき触れない（今は押した瞬間に固定する）。</summary>
    public bool IsCastMomentEditable => !IntakeUseNow;

    /// <summary>いまのJSTを画面表示用の日時に。</summary>
    private static DateTime NowJst()
    {
        // The offset is taken from CastInput.JstOffset. Reading .DateTime afterwards drops the
        // offset and keeps the JST wall-clock time, whatever the machine's own time zone is.
        return DateTimeOffset.UtcNow.ToOffset(CastInput.JstOffset).DateTime;
    }

    /// <summary>
    /// 筮法に合った例を欄に入れて再計算する。
    /// 数値欄には例の数値を入れ、文入力・方位入力の筮法ではその欄に例を入れる。
    /// </summary>
    [RelayCommand]
    private void FillCastSample()
    {
        var entry = CastMethodCatalog.OfLabel(SelectedCastMethodLabel);
        // While the flag is set, RecomputeChart returns at once. The three field writes therefore
        // never produce a chart from half-updated inputs, and the finally block clears the flag
        // even if an assignment throws.
        _suppressRecompute = true;
        try
        {
            // The numbers field is always overwritten, even for methods that don't use numbers.
            // The single SampleText goes to the text field for Characters and to the direction
            // field for Direction.
            CastNumbersText = entry.SampleNumbers;
            if (entry.Method == CastMethod.Characters)
                CastText = entry.SampleText;
            if (entry.Method == CastMethod.Direction)
                CastDirectionText = entry.SampleText;
        }
        finally
        {
            _suppressRecompute = false;
        }
        // A single recompute runs after all sample fields are in place.
        RecomputeChart();
    }

    private static bool TryParseBirth(string? text, out DateOnly date)
        => DateOnly.TryParse(text, out date);

    /// <summary>
    /// 起卦時刻欄に現在のJST時刻を入れる（入れている間は再計算しない）。
    /// </summary>
    private void SetCastMomentToNow()
    {
        var now = NowJst();
        _suppressRecompute = true;
        try
        {
            // The date and time are written in the same shape that TryBuildCastInput parses back,
            // and its date error message asks for that shape. No recompute happens here, because
            // callers build their request right after this call.
            IntakeCastDateText = now.ToString("yyyy/MM/dd");
            IntakeCastTimeText = now.ToString("HH:mm");
        }
        finally
        {
            _suppressRecompute = false;
        }
    }

    /// <summary>
    /// Any label other than the two known ones, including null, maps to Unknown. GenderLabel's
    /// fallback "不明" therefore round-trips back to Unknown.
    /// </summary>
    private static FortuneKit.Domain.Gender ParseGenderLabel(string? label) => label switch
    {
        "男" => FortuneKit.Domain.Gender.Male,
        "女" => FortuneKit.Domain.Gender.Female,
        _ => FortuneKit.Domain.Gender.Unknown
    };

    private static string GenderLabel(FortuneKit.Domain.Gender gender) => gender switch
    {
        FortuneKit.Domain.Gender.Male => "男",
        FortuneKit.Domain.Gender.Female => "女",
        _ => "不明"
    };

    /// <summary>数値欄を数値の列に分ける（空白・カンマなどあらゆる区切りに対応）。</summary>
    private static List<int> ParseNumbers(string? text)
    {
        var list = new List<int>();
        // Null text is treated as empty and yields an empty list. Chunks that don't parse as int,
        // such as values too large for int, are skipped silently rather than reported.
        foreach (var chunk in NumberSplit.Split(text ?? ""))
            if (chunk.Length > 0 && int.TryParse(chunk, out var n)) list.Add(n);
        return list;
    }

    /// <summary>
    /// 筮法に合った起卦入力を入力欄から作る。
    /// fixedAt を指定すると、起卦時刻はその時刻に固定する（記録の再現に使う経路）。
    /// </summary>
    private bool TryBuildCastInput(DateTimeOffset? fixedAt, out CastInput input, out string? error)
    {
        // The out value is only meaningful when the method returns true.
        input = null!;
        error = null;

        DateTimeOffset at;
        // A fixed timestamp takes precedence, and the date and time fields are then ignored
        // completely.
        if (fixedAt is DateTimeOffset stamped)
        {
            at = stamped;
        }
        else
        {
            if (!DateOnly.TryParse(IntakeCastDateText, out var d))
            {
                error = "起卦日時の日付は yyyy/MM/dd 形式で入力してください。";
                return false;
            }
            // Only the date is mandatory. A missing or unparsable time falls back to noon.
            var t = TimeOnly.TryParse(IntakeCastTimeText, out var tt) ? tt : new TimeOnly(12, 0);
            // The entered value is read as JST wall time, so 10:30 in the field becomes 10:30 at
            // the JST offset.
            at = new DateTimeOffset(DateTime.SpecifyKind(d.ToDateTime(t), DateTimeKind.Unspecified),
                                    CastInput.JstOffset);
        }

        var method = CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method;
        var nums = ParseNumbers(CastNumbersText);

        // Each method takes only the fields it needs. Number2 and Number3 add the numbers and
        // the hour-branch checkbox; Characters takes the text; Direction passes the lower
        // direction (trimmed, or null when blank) and the direction text; Random parses the first
        // non-empty chunk as a long seed, or null (the moment's ticks) if it doesn't parse. Every
        // other method gets the number list.
        input = method switch
        {
            CastMethod.Number2 or CastMethod.Number3 =>
                new CastInput(method, at, nums, IncludeHourBranch: CastIncludeHourBranch),
            CastMethod.Characters =>
                new CastInput(CastMethod.Characters, at, null, CastText),
            CastMethod.Direction =>
                new CastInput(CastMethod.Direction, at, null,
                    string.IsNullOrWhiteSpace(CastDirectionLowerText)
                        ? null : CastDirectionLowerText.Trim(),
                    CastDirectionText),
            CastMethod.Random =>
                new CastInput(CastMethod.Random, at,
                    Seed: long.TryParse(
                        NumberSplit.Split(CastNumbersText ?? "").FirstOrDefault(x => x.Length > 0), out var n)
                        ? n : null),
            _ => new CastInput(method, at, nums)
        };
        // Once the moment is settled, this always succeeds, because the method-specific field
        // contents are not validated here.
        return true;
    }

    private BaikaPro.Application.Readings.BaikaReadingRequest? BuildReadingRequestFromIntake(
        out string? error, DateTimeOffset? fixedAt = null)
    {
        // The subject is built first, so its error wins over a cast-input error. A null question
        // becomes an empty string.
        if (!TryBuildSubject(out var subject, out error)) return null;
        if (!TryBuildCastInput(fixedAt, out var input, out error)) return null;
        return new BaikaPro.Application.Readings.BaikaReadingRequest(
            subject, (IntakeQuestion ?? "").Trim(), input, CurrentSelectedProfile(), CurrentObservations());
    }

    /// <summary>
    /// 読みに使う外応の行から観察を作る。
    /// </summary>
    private IReadOnlyList<BaikaPro.Core.Domain.ExternalObservation> CurrentObservations()
        => ExternalNotes
            .Where(n => n.UseInReading)
            .Select(n => new BaikaPro.Core.Domain.ExternalObservation(n.Kind, n.Observation))
            .ToList();

    /// <summary>再鑑定の重複判定に、観察の中身も含める（同じ問いでも観察が違えば別の読み）。</summary>
    private string ObservationKey()
        => string.Join(",", ExternalNotes.Where(n => n.UseInReading).Select(n => n.Kind + ":" + n.Observation));

    // ----- コマンド -----
    [RelayCommand]
    private async Task ExecuteReadingAsync()
    {
        // With "now" on, the cast fields are refreshed to the current JST moment before building,
        // so each execution gets a new time.
        if (IntakeUseNow) SetCastMomentToNow();
        var request = BuildReadingRequestFromIntake(out var err);
        if (request is null) { StatusMessage = err; return; }

        try
        {
            // Compose runs on the thread pool, and the await resumes on the captured context
            // before the document is applied.
            var document = await Task.Run(() => _readingComposer.Compose(request));
            ApplyDocument(document, request);
            // The save swallows its own exceptions, so the catch below only reports failures from
            // composing, applying or recording history.
            await SaveReadingSessionAsync(request);

            RecordCastHistory(document);
            StatusMessage = "鑑定を実行しました。";
            SelectedScreen = AppScreen.Chart;
        }
        catch (Exception ex)
        {
            StatusMessage = "鑑定実行でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// 既定の筮法で、起卦時刻に「今」を入れてそのまま立てる（最も簡単な使い方）。
    /// 常に現在時刻で立て直すので、何度押しても新しい時刻で立つ。
    /// </summary>
    [RelayCommand]
    private async Task CastNow()
    {
        // 筮法を既定に戻し、「今」をオンにする（その瞬間の時刻で立てる）。
        _suppressRecompute = true;
        // The method reset and the "now" switch are changed together under suppression, so neither
        // change triggers a recompute on its own.
        try
        {
            SelectedCastMethodLabel = CastMethodCatalog.All[0].Label;
            IntakeUseNow = true;
        }
        finally
        {
            _suppressRecompute = false;
        }
        SetCastMomentToNow();

        var request = BuildReadingRequestFromIntake(out var err);
        if (request is null) { StatusMessage = err; return; }
        try
        {
            // Unlike ExecuteReadingAsync, this composes synchronously on the calling thread; like
            // it, it awaits the save below, so the UI thread is never blocked on it.
            var document = _readingComposer.Compose(request);
            ApplyDocument(document, request);
            RecordCastHistory(document);
            // 鑑定記録にも残す
            try { await SaveReadingSessionAsync(request); }
            catch { /* 記録保存の失敗は計算に響かせない */ }
            StatusMessage = "今この瞬間の卦を立てました。";
            SelectedScreen = AppScreen.Chart;
        }
        catch (Exception ex)
        {
            StatusMessage = "今この瞬間の起卦でエラーが発生しました: " + ex.Message;
        }
    }

    private async Task SaveReadingSessionAsync(BaikaPro.Application.Readings.BaikaReadingRequest request)
    {
        // 顧客に紐づけた鑑定のときだけ記録する（紐づけ不能な鑑定は一覧に出さない）。
        if (SelectedCustomer is null || request.Subject.CustomerId != SelectedCustomer.CustomerId) return;
        try
        {
            // An empty question gives just the method label. Otherwise the title is the label, a
            // full-width colon and the question cut to 20 characters. A 25-character question
            // keeps its first 20 characters plus "…".
            var title = request.Question.Length == 0
                ? RationaleLabels.Method(request.Input.Method)
                : RationaleLabels.Method(request.Input.Method) + "：" + Truncate(request.Question, 20);
            // The session is created with the profile id, the title and five empty strings.
            await _createReadingSession.ExecuteAsync(
                new CreateReadingSessionRequest(
                    SelectedCustomer.CustomerId, request.Profile.Id, title,
                    "", "", "", "", ""));
        }
        catch { /* 記録保存の失敗は鑑定表示に響かせない */ }
    }

    /// <summary>
    /// s[..max] keeps exactly max characters, so a truncated result is max + 1 characters long
    /// including the ellipsis.
    /// </summary>
    private static string Truncate(string s, int max) => s.Length <= max ? s : s[..max] + "…";

    // ----- リアクティブ計算 -----
    /// <summary>入力が動いたら再計算して文面欄へ反映する（問いの文面は保持・編集中は上書きしない）。</summary>
    public void RecomputeChart()
    {
        // A suppressed call does nothing and leaves no pending recompute, so whoever set the flag
        // must call this afterwards.
        if (_suppressRecompute) return;
        var request = BuildReadingRequestFromIntake(out var err);
        if (request is null)
        {
            // Most build failures stay silent so that half-typed input doesn't flood the status
            // line. Only the trial out-of-range message, matched by string equality, is shown.
            if (IsTrial && err == FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage)
                StatusMessage = err;
            return;
        }
        try
        {
            // A compose failure is swallowed, and the previously applied document stays on screen.
            var document = _readingComposer.Compose(request);
            ApplyDocument(document, request);
        }
        catch { /* リアクティブ計算の失敗は入力途中を乱さない */ }
    }

    private void ApplyDocument(BaikaPro.Application.Readings.BaikaReadingDocument document, BaikaPro.Application.Readings.BaikaReadingRequest request)
    {
        // 鑑定書クリック前から自動応答する（問いの入力につれて）。
        // 体験版は深掘り読みを含めず、末尾に告知を付ける。
        var narrative = AppendTrialFooter(BuildReadingNarrative(document, includeDeepReadings: !IsTrial));
        _defaultNarrative = narrative;
        PreviewText = narrative;
        // The key joins the document's SubjectKey with the active observations. Toggling or
        // editing an observation used in the reading therefore counts as a different reading.
        var subjectKey = document.SubjectKey + "|" + ObservationKey();
        // The editor is replaced only when it is empty or the key has changed. While the key stays
        // the same, the user's edits survive recomputes.
        if (string.IsNullOrEmpty(ReadingEditorText) || subjectKey != _readingSubjectKey)
            ReadingEditorText = narrative;
        _readingSubjectKey = subjectKey;
        _lastRequest = request;
        // LastDocument is assigned last, after the narrative, key and request fields are set.
        LastDocument = document;   // プロパティ側で鑑定書表示・現在卦カード・応答を再同期
    }

    public BaikaPro.Application.Readings.BaikaReadingDocument? LastDocument
    {
        get => _lastDocument;
        private set
        {
            // SetProperty uses default equality. When the new document equals the current one, the
            // presenter, library viewer and cockpit are not refreshed.
            if (SetProperty(ref _lastDocument, value))
            {
                RefreshPresenter();
                LibraryViewer.SetDocument(_lastDocument);
                SyncCockpit();
            }
        }
    }

    private void RefreshPresenter()
    {
        // A null document clears the presenter, and the filter below then yields an empty row
        // list.
        Presenter = _lastDocument is null ? null : new ChartPresenter(_lastDocument);
        var p = Presenter;
        // Matching uses only the first character of each label. The Ti trigram's rows sort first,
        // and OrderBy is stable, so each group keeps the order of WanwuAllRows. If Ti and Yong
        // share a trigram, every matching row gets key 0.
        TiYongWanwuRows = p is null ? new List<WanwuRow>() : WanwuAllRows
            .Where(w => w.Trigram == p.TiYong.TiLabel.Substring(0, 1)
                     || w.Trigram == p.TiYong.YongLabel.Substring(0, 1))
            .OrderBy(w => w.Trigram == p.TiYong.TiLabel.Substring(0, 1) ? 0 : 1)
            .ToList();
        // Without a presenter the summary is not reassigned, so the previous summary text remains.
        if (p is not null)
        {
            NowCastSummary =
                $"{p.Cast.CastAtJst:yyyy年M月d日 H時mm分}｜{p.HexagramLine}｜体 {p.Document.TiYong.TiLabel}・用 {p.Document.TiYong.YongLabel}｜{p.Document.TiYong.RelationLabel}";
        }

        // These three rebuilds run whether or not a presenter exists.
        RebuildRuleSetComparison();
        RefreshFortuneCycles();
        RefreshTimingRows();
    }

    /// <summary>
    /// The footer is appended after the whole narrative, so trial text is never shortened.
    /// </summary>
    private string AppendTrialFooter(string text) =>
        IsTrial ? text + TrialTextFooterNotice : text;

    /// <summary>
    /// 鑑定書の地の文を組み立てる。includeDeepReadings のときだけ深掘りを含める。
    /// </summary>
    public static string BuildNarrativeText(BaikaPro.Application.Readings.BaikaReadingDocument doc, bool includeDeepReadings = false)
        => BuildReadingNarrative(doc, includeDeepReadings);

    private static string BuildReadingNarrative(BaikaPro.Application.Readings.BaikaReadingDocument doc, bool includeDeepReadings = false)
    {
        // The sections are written in a fixed order, and deep readings, when included, go just
        // before the overall findings.
        var sb = new System.Text.StringBuilder();
        var cast = doc.Cast;
        var hex = doc.Hexagrams;
        var tiyong = doc.TiYong;

        sb.AppendLine("【起卦の根拠】");
        sb.AppendLine($"{doc.Subject.DisplayName} 様の卦です（{cast.MethodLabel}・{cast.CastAtJst:yyyy年M月d日 H時mm分}・{cast.LunarLabel}）。");
        // The consultation line appears only when the question is not blank, and blank notes are
        // skipped as well.
        if (!string.IsNullOrWhiteSpace(doc.Question)) sb.AppendLine($"ご相談：{doc.Question}");
        sb.AppendLine($"上卦：{cast.UpperFormula} → 先天数{cast.UpperNo}");
        sb.AppendLine($"下卦：{cast.LowerFormula} → 先天数{cast.LowerNo}");
        sb.AppendLine($"動爻：{cast.MovingFormula} → {cast.MovingLineLabel}");
        foreach (var n in cast.Notes.Where(x => !string.IsNullOrWhiteSpace(x)))
            sb.AppendLine($"補足：{n}");
        sb.AppendLine($"採用した流派：{cast.ProfileDisplayName}（{cast.SchoolAxes}）");

        sb.AppendLine();
        sb.AppendLine("【本卦・互卦・変卦】");
        // The three hexagrams are always listed as primary, mutual, changed.
        foreach (var h in new[] { hex.Primary, hex.Mutual, hex.Changed })
        {
            sb.AppendLine($"- {h.Role} {h.Name}（{h.Reading}）：上卦{h.UpperLabel}・下卦{h.LowerLabel}。{h.Keyword}。{h.Brief}");
        }
        if (!string.IsNullOrWhiteSpace(hex.PureMutualNote)) sb.AppendLine(hex.PureMutualNote);

        sb.AppendLine();
        sb.AppendLine("【体用判定】");
        sb.AppendLine($"体は{tiyong.TiLabel}、用は{tiyong.YongLabel}です。{tiyong.TiPositionLabel}。");
        sb.AppendLine($"{tiyong.RelationLabel}――{tiyong.RelationMeaning}。{tiyong.RankPosition}。");
        foreach (var r in tiyong.Roles)
            sb.AppendLine($"- {r.RoleLabel} {r.TrigramLabel}（{r.RelationLabel}・{r.WangShuaiLabel}）：{r.Text}");

        sb.AppendLine();
        sb.AppendLine("【互変の読み】");
        // Blank mutual or changed texts are skipped, but the score line is always written.
        foreach (var t in new[] { doc.HuHen.MutualTiText, doc.HuHen.MutualYongText, doc.HuHen.ChangedText })
            if (!string.IsNullOrWhiteSpace(t)) sb.AppendLine(t);
        sb.AppendLine($"生助{doc.HuHen.ScoreSupport}・剋泄{doc.HuHen.ScoreDrain}・体が制す{doc.HuHen.ScoreControl}（差引{doc.HuHen.ScoreNet}）。{doc.HuHen.ScoreNote}");

        sb.AppendLine();
        sb.AppendLine("【旺衰の読み】");
        sb.AppendLine($"{doc.WangShuai.MonthBranchLabel}（{doc.WangShuai.BasisLabel}）で、体は{doc.WangShuai.TiStateLabel}です。");
        sb.AppendLine(doc.WangShuai.TiStateText);

        sb.AppendLine();
        // Each theme gets its own heading and a trailing blank line, and no themes means no theme
        // sections.
        foreach (var t in doc.Themes)
        {
            sb.AppendLine($"【テーマ別：{t.Label}】");
            sb.AppendLine(t.Text);
            sb.AppendLine();
        }

        sb.AppendLine("【外応の読み】");
        sb.AppendLine(doc.External.Note);
        foreach (var row in doc.External.Rows)
            sb.AppendLine($"- {row.Kind}「{row.Observation}」：{row.TrigramLabel}（{row.RelationLabel}・{row.WangShuaiLabel}）{row.Text}");

        sb.AppendLine();
        sb.AppendLine("【応期の目安】");
        sb.AppendLine($"体を生ずる五行は{doc.Timing.SupportElementLabel}（{doc.Timing.SupportBranchesLabel}）、体と同じ五行は{doc.Timing.SameElementLabel}（{doc.Timing.SameBranchesLabel}）。目安の数は{doc.Timing.NumberHintsLabel}です。");
        sb.AppendLine(doc.Timing.Text);
        sb.AppendLine(doc.Timing.Note);
        sb.AppendLine();

        // ApplyDocument passes !IsTrial here, so only non-trial narratives reach the deep-reading
        // selector.
        if (includeDeepReadings)
        {
            // 深掘り読みを加える。
            BaikaPro.Application.Readings.BaikaDeepReadingSelector.AppendTo(sb, doc.DeepReadings);
        }

        sb.AppendLine("【総合所見】");
        // The overall finding repeats the first theme's text. It falls back to the Ti/Yong
        // relation meaning only when there are no themes.
        sb.AppendLine((doc.Themes.FirstOrDefault()?.Text) ?? doc.TiYong.RelationMeaning);
        sb.AppendLine();
        sb.AppendLine("【ご利用にあたって】");
        // The disclaimer always closes the narrative.
        sb.AppendLine(doc.Disclaimer);
        return sb.ToString();
    }
}
