/*
 * Builds PDF export requests from the last completed reading or compatibility result, and both the
 * temporary page preview and the saved export use that same request. It also sends reading text
 * through the polishing step into the editor and keeps a JSON-backed journal of observed omens,
 * whose rows save themselves on every edit and can trigger a chart recompute. It lays every
 * casting method side by side for one moment and fills the timing-hint tables. The PDF paths need
 * a reading (or compatibility calculation) to have run first, because they read _lastDocument,
 * _lastRequest, Presenter and LastCompatibility. Journal persistence is coordinated through
 * ExternalNotes and _suppressNoteSave.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Pdf;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Rulesets;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Domain;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Null becomes "" and falls to ReadingComplete, as does any unknown label. Lifetime labels map
    /// to ReadingAuxiliary here, so IsLifetimeKind has to be checked separately to tell them apart.
    /// </summary>
    private static FortuneKit.Application.Operations.ReportExportKind MapPreviewKind(string kind)
        => (kind ?? "").ToLowerInvariant() switch
        {
            "summary" or "要約" => FortuneKit.Application.Operations.ReportExportKind.ReadingSummary,
            "相性" or "compatibility" => FortuneKit.Application.Operations.ReportExportKind.Compatibility,
            "cast-detail" or "castdetail" or "auxiliary" or "起卦詳解" => FortuneKit.Application.Operations.ReportExportKind.ReadingAuxiliary,
            "一生" or "lifetime" or "一生鑑定書" => FortuneKit.Application.Operations.ReportExportKind.ReadingAuxiliary,
            _ => FortuneKit.Application.Operations.ReportExportKind.ReadingComplete,
        };

    /// <summary>一生用の種別か（ReportExportKindは列挙型なのでローカルで判定する）。</summary>
    private static bool IsLifetimeKind(string kind)
    {
        // Unlike MapPreviewKind, this trims first, so " lifetime " still counts as a lifetime
        // request.
        var k = (kind ?? "").Trim().ToLowerInvariant();
        return k is "lifetime" or "一生" or "一生鑑定書";
    }

    /// <summary>指定種別のPDF要求を組み立てる（生成とプレビューの共通部）。未実行・人物不一致なら null。</summary>
    private ReportExportRequest? BuildPreviewRequest(string kind, string outputDirectory, out string? error)
    {
        error = null;
        var exportKind = MapPreviewKind(kind);
        // This must run before the exportKind checks: lifetime labels map to ReadingAuxiliary and
        // would otherwise take the ordinary reading path.
        if (IsLifetimeKind(kind)) return BuildLifetimeRequest(outputDirectory, out error);
        if (exportKind == FortuneKit.Application.Operations.ReportExportKind.Compatibility)
        {
            // 相性はEditionを問わず出せる。専用レイアウト（人物ページ＋総合比較＋補助）のPDF要求を組み立てる。
            var compatibility = LastCompatibility;
            // Without a stored compatibility result there is nothing to lay out, so the caller
            // receives this message.
            if (compatibility is null) { error = "相性鑑定書は「相性鑑定」画面で相性を計算してから作成できます。"; return null; }
            var expectedKey = ExpectedCompatibilityKey(compatibility);
            // The "overall" joint reading is optional; when it is absent, the first two chart
            // slots become empty strings.
            var overallReading = compatibility.JointReadings.TryGetValue("overall", out var overallDoc) ? new ChartPresenter(overallDoc) : null;
            // Slots stay at fixed positions even when empty, so the compatibility chart is always
            // the fourth entry and the third is always blank.
            IReadOnlyList<string> compatSvgs = new List<string>
            {
                overallReading is null ? "" : BaikaChartSvgBuilder.ThreeHexagramSvg(overallReading),
                overallReading is null ? "" : BaikaChartSvgBuilder.TiYongElementSvg(overallReading),
                "",
                BaikaChartSvgBuilder.CompatibilitySvg(compatibility),
            };
            return BaikaPdfRequestFactory.FromCompatibility(
                compatibility, expectedKey, outputDirectory, compatSvgs,
                IsTrial, CurrentProfile(), SelectedDesignThemeId);
        }
        var document = _lastDocument;
        // All three must exist: the document supplies the content, Presenter the charts, and
        // _lastRequest the subject key and cast time that the current intake is checked against.
        if (document is null || Presenter is null || _lastRequest is null)
        {
            error = exportKind == FortuneKit.Application.Operations.ReportExportKind.ReadingAuxiliary
                ? "起卦詳解の鑑定書は、鑑定実行後に作成できます。"
                : "PDFは鑑定実行後に作成できます。";
            return null;
        }
        // Only InvalidOperationException raised while building is turned into an error message
        // with a null result; any other exception reaches the caller.
        try
        {
            // The request is rebuilt from the current intake using the original cast time. A
            // different SubjectKey means the form now describes someone else, so the export is
            // refused.
            var request = BuildReadingRequestFromIntake(out _, _lastRequest.Input.At);
            if (request is null || request.SubjectKey != _lastRequest.SubjectKey)
            {
                error = "入力内容が鑑定時から変わっています。人物取り違え防止のため、鑑定を実行し直してからPDFを作成してください。";
                return null;
            }
            BaikaPeriodDocument? year = null; BaikaMonthlySeries? monthly = null; string? yearKey = null;
            // Year and monthly fortune data are attached only when HasFortuneFor confirms they
            // belong to this subject and profile; otherwise all three stay null.
            if (HasFortuneFor(request.Subject, request.Profile))
            {
                year = _lifeYearDocument; monthly = _lifeMonthlySeries; yearKey = _lifeKey;
            }
            // monthly may be null here, in which case the chart builder gets no monthly series.
            var svgs = BaikaChartSvgBuilder.Build(Presenter, monthly);
            var export = BaikaPdfRequestFactory.FromReading(
                document, request.SubjectKey, exportKind, outputDirectory, svgs,
                IsTrial, CurrentProfile(), SelectedDesignThemeId, year, monthly, yearKey);
            // Edited text replaces the generated reading only when it is non-blank and differs
            // from _defaultNarrative. An untouched editor therefore leaves the factory's text in
            // place.
            if (!string.IsNullOrWhiteSpace(ReadingEditorText) && ReadingEditorText != _defaultNarrative)
                export = export with { ReadingText = ReadingEditorText };
            // 完成鑑定書（Premium）は28章の詳読本文章をPDF本文へ挿入する。
            if (exportKind == FortuneKit.Application.Operations.ReportExportKind.ReadingComplete
                && AppEdition.IsPremium)
            {
                // The chapter lines are appended after any existing summary lines, and a null
                // SummaryLines counts as empty. When no chapter lines are produced, the request is
                // left unchanged.
                var chapterLines = BuildPremiumChapterLines(document, request.Subject, request.Profile);
                if (chapterLines.Count > 0)
                    export = export with
                    {
                        SummaryLines = (export.SummaryLines ?? Array.Empty<ReadingLineDto>())
                            .Concat(chapterLines).ToArray(),
                    };
            }
            return export;
        }
        catch (InvalidOperationException ex) { error = ex.Message; return null; }
    }

    /// <summary>指定種別のPDFを選択中のデザインで一時出力し、右側にページごとに表示する。</summary>
    [RelayCommand]
    private async Task RefreshPreviewAsync(string? kind = null)
    {
        // While a render is running, further calls return immediately, so two renders never
        // overlap.
        if (IsPreviewBusy) return;
        // A blank kind reuses the last requested kind, which lets a theme change redraw the same
        // report.
        _previewKind = string.IsNullOrWhiteSpace(kind) ? _previewKind : kind;
        // Preview requests write to the system temp folder, not the user's PDF folder.
        var request = BuildPreviewRequest(_previewKind, Path.GetTempPath(), out var error);
        // When the builder supplied no message, a generic hint is shown instead.
        if (request is null) { PreviewStatus = error ?? "プレビューは鑑定実行-相性計算のいずれか後に表示できます。"; return; }
        IsPreviewBusy = true;
        PreviewStatus = "プレビューを生成中…";
        try
        {
            // Rendering runs on the thread pool so the UI stays responsive; Task.Run unwraps the
            // inner task, so pages is the finished list.
            var pages = await Task.Run(() => _previewer.RenderPagesAsync(request));
            // Old pages are cleared only after a successful render, so a failure leaves the
            // previous preview on screen.
            PreviewPages.Clear();
            foreach (var png in pages) PreviewPages.Add(png);
            var themeLabel = PdfDesignThemeOptions.FirstOrDefault(t => t.Id == SelectedDesignThemeId)?.DisplayName ?? "既定";
            PreviewStatus = $"全{pages.Count}ページ - デザイン: {themeLabel}（出力と同じ実ページ）";
        }
        catch (Exception ex)
        {
            PreviewStatus = $"プレビュー生成でエラー: {ex.Message}";
        }
        finally
        {
            // Resetting the flag in finally means a failed render never blocks later previews.
            IsPreviewBusy = false;
        }
    }

    /// <summary>デザイン変更時はプレビューを自動で作り直す（まだ未表示なら何もしない）。</summary>
    protected override void OnDesignThemeChanged()
    {
        // Nothing is rendered while the preview is still empty. The call is not awaited, and its
        // errors are caught inside and shown in PreviewStatus.
        if (PreviewPages.Count > 0 || IsPreviewBusy) _ = RefreshPreviewAsync(_previewKind);
    }

    /// <summary>
    /// A null kind maps to ReadingComplete, and the request is built by the same method the preview
    /// uses.
    /// </summary>
    [RelayCommand]
    private async Task ExportPdfReportAsync(string? kind = null)
    {
        // 毎回保存先を選ぶ設定なら、保存先ダイアログを開いて場所を選ばせる。
        var folder = PdfSaveFolderDisplay;
        // When this setting is on, the picker opens at the current folder; cancelling it stops the
        // export before any request is built.
        if (AskPdfLocationEachTime)
        {
            var chosen = SaveLocationPicker.PickFolder("PDF鑑定書の保存先を選択", folder);
            if (chosen is null) { PdfStatusMessage = "PDF作成をキャンセルしました（保存先が選択されていません）。"; return; }
            folder = chosen;
        }
        var request = BuildPreviewRequest(kind, folder, out var error);
        if (request is null) { PdfStatusMessage = error ?? "PDFは鑑定実行後に作成できます。"; return; }
        // The folder is stored, both here and in AppState, only after a request could be built, so
        // a refused export never changes the remembered location.
        PdfSaveFolder = folder; AppState.SetLastPdfFolder(folder);
        try
        {
            var result = await _exportPdf.ExecuteAsync(request);
            // The result message and output path are shown on two lines in the PDF panel, and the
            // message alone in the main status.
            PdfStatusMessage = result.Message + "\n" + result.OutputPath;
            StatusMessage = result.Message;
        }
        catch (Exception ex) { PdfStatusMessage = "PDF作成でエラーが発生しました: " + ex.Message; }
    }

    [RelayCommand]
    private async Task PolishReadingTextAsync()
    {
        // PreviewText is used only when ReadingEditorText is null; an empty editor string is
        // rejected by the blank check instead.
        var source = ReadingEditorText ?? PreviewText;
        if (string.IsNullOrWhiteSpace(source))
        {
            StatusMessage = "仕上げ対象の鑑定文がありません。";
            return;
        }
        // The polished text replaces the editor contents, and the reported Mode becomes the status
        // line.
        var result = await _polishText.ExecuteAsync(source);
        ReadingEditorText = result.Text;
        StatusMessage = result.Mode;
    }

    public IReadOnlyList<string> ExternalOutcomeOptions => ExternalNoteCatalog.OutcomeOptions;

    /// <summary>
    /// A non-blank BAIKA_PRO_DATA_DIR overrides the default LocalApplicationData/BaikaPro/Data
    /// folder; its value is trimmed but otherwise used as given.
    /// </summary>
    private static string ExternalNotesPath
    {
        get
        {
            var dataDir = Environment.GetEnvironmentVariable("BAIKA_PRO_DATA_DIR");
            var baseDir = string.IsNullOrWhiteSpace(dataDir)
                ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BaikaPro", "Data")
                : dataDir.Trim();
            return Path.Combine(baseDir, "external-notes.json");
        }
    }

    /// <summary>外応ノートを保存先から一度だけ読み込む（体験版では読み込まない）。</summary>
    private void LoadExternalNotes()
    {
        // In trial mode, or once the notes are loaded, only the observation choices for the
        // current kind are refreshed.
        if (IsTrial || _externalNotesLoaded)
        {
            NewNoteObservationOptions = MasterCatalog.ObservationsOf(_master, NewNoteKind);
            return;
        }
        // The flag is set before reading the file, so a failed load is never retried in this
        // session.
        _externalNotesLoaded = true;
        NewNoteObservationOptions = MasterCatalog.ObservationsOf(_master, NewNoteKind);
        // Any failure while reading or parsing the file shows a status message; rows attached
        // before the failure stay in the list.
        try
        {
            var path = ExternalNotesPath;
            if (!File.Exists(path))
            {
                UpdateExternalNoteStats();
                return;
            }
            // A file containing JSON null yields an empty list rather than an exception.
            var notes = JsonSerializer.Deserialize<List<ExternalNoteDto>>(File.ReadAllText(path)) ?? new List<ExternalNoteDto>();
            // While set, OnNotePropertyChanged skips saving, so loading rows never writes the file
            // back.
            _suppressNoteSave = true;
            try
            {
                foreach (var note in notes)
                    AttachNote(new ExternalNoteRow(note.Id, note.RecordedAt, note.ReadingSummary, note.Kind, note.Observation, note.Memo, note.Outcome, note.UseInReading));
            }
            finally
            {
                _suppressNoteSave = false;
            }
        }
        catch
        {
            ExternalNoteStatus = "外応ノートを読み込めませんでした（新しく記録を始められます）。";
        }
        UpdateExternalNoteStats();
    }

    private void AttachNote(ExternalNoteRow row)
    {
        // Subscribing here is what persists later edits to a row.
        row.PropertyChanged += OnNotePropertyChanged;
        ExternalNotes.Add(row);
    }

    private void OnNotePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // No save or stats refresh happens during the bulk load.
        if (_suppressNoteSave) return;
        SaveExternalNotes();
        UpdateExternalNoteStats();
        // Only the UseInReading flag affects readings, so only that property triggers a chart
        // recompute.
        if (e.PropertyName == "UseInReading") RecomputeChart();
    }

    /// <summary>
    /// Trial mode never writes the file.
    /// </summary>
    private void SaveExternalNotes()
    {
        if (IsTrial) return;
        try
        {
            var path = ExternalNotesPath;
            // The data folder may not exist yet, for example on first run or with a new
            // BAIKA_PRO_DATA_DIR.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var notes = ExternalNotes.Select(n => new ExternalNoteDto(n.Id, n.RecordedAt, n.ReadingSummary, n.Kind, n.Observation, n.Memo, n.Outcome, n.UseInReading));
            // The whole list is rewritten on every save, as indented JSON in display order.
            File.WriteAllText(path, JsonSerializer.Serialize(notes, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch (Exception ex)
        {
            ExternalNoteStatus = "外応ノートを保存できませんでした: " + ex.Message;
        }
    }

    private void UpdateExternalNoteStats()
    {
        // Any outcome other than "未確認" counts as checked. For example, five notes with two
        // outcomes set, one of them "符合した", give 記録 5 件／結果を確認済み 2 件／符合した 1 件.
        var checkedCount = ExternalNotes.Count(n => n.Outcome != "未確認");
        var matchedCount = ExternalNotes.Count(n => n.Outcome == "符合した");
        ExternalNoteStats = $"記録 {ExternalNotes.Count} 件／結果を確認済み {checkedCount} 件／符合した {matchedCount} 件";
    }

    [RelayCommand]
    private void AddExternalNote()
    {
        if (IsTrial)
        {
            ExternalNoteStatus = "外応ノートの記録は製品版の機能です。";
            return;
        }
        var observation = (NewNoteObservation ?? "").Trim();
        if (observation.Length == 0)
        {
            ExternalNoteStatus = "観測した内容（例：東、午の刻、鳥の声など）を入力または選択してください。";
            return;
        }
        // The summary captures the primary hexagram, the body label and the relation at the time
        // of recording, or a placeholder if no reading exists yet.
        var summary = _lastDocument is null
            ? "（鑑定実行前に記録）"
            : $"本卦{_lastDocument.Hexagrams.Primary.Name}・体{_lastDocument.TiYong.TiLabel}・{_lastDocument.TiYong.RelationLabel}";
        // The Id comes from local time down to milliseconds, while RecordedAt uses NowJst. The
        // outcome starts at the first option and UseInReading starts off.
        var row = new ExternalNoteRow(
            $"N-{DateTime.Now:yyyyMMddHHmmssfff}", NowJst().ToString("yyyy/MM/dd HH:mm"), summary,
            NewNoteKind, observation, (NewNoteMemo ?? "").Trim(), ExternalNoteCatalog.OutcomeOptions[0], false);
        // This checks whether the master omen table has this exact kind and observation, which
        // decides the status message below.
        var known = _master.TenResponses.Any(e => e.Kind == NewNoteKind && e.Observation == observation);
        // Newest notes go first. Because AttachNote would append at the end, the row is inserted
        // and subscribed by hand.
        ExternalNotes.Insert(0, row);
        row.PropertyChanged += OnNotePropertyChanged;
        SaveExternalNotes();
        UpdateExternalNoteStats();
        NewNoteObservation = "";
        NewNoteMemo = "";
        ExternalNoteStatus = known
            ? NewNoteKind + "「" + observation + "」を記録しました。「次の鑑定に使う」を付けると外応の補正に入ります。"
            : NewNoteKind + "「" + observation + "」を記録しました（八卦の対応表に無い観測のため、鑑定では「対応なし」になります）。";
    }

    /// <summary>結果の画面から外応ノートの記録を削除する。</summary>
    [RelayCommand]
    private void RemoveExternalNote(ExternalNoteRow? row)
    {
        // A null row, or one not in the list, is ignored.
        if (row is null || !ExternalNotes.Contains(row)) return;
        // Unsubscribing first keeps a removed row from triggering saves later.
        row.PropertyChanged -= OnNotePropertyChanged;
        var wasUsed = row.UseInReading;
        ExternalNotes.Remove(row);
        SaveExternalNotes();
        UpdateExternalNoteStats();
        ExternalNoteStatus = "外応ノートの記録を削除しました。";
        // The chart is recomputed only if the removed note was feeding readings.
        if (wasUsed) RecomputeChart();
    }

    public ObservableCollection<WanwuRow> WanwuResults { get; }

    /// <summary>同じ起卦日時で各起卦法を立て、結果を並べて比較する。</summary>
    [RelayCommand]
    private void CompareCastMethods()
    {
        // The previous comparison is cleared before the new one is built.
        CastCompareRows.Clear();
        DateTimeOffset at;
        // When "now" is selected or the date text will not parse, the current Japan time is used.
        if (IntakeUseNow || !DateOnly.TryParse(IntakeCastDateText, out var date))
        {
            at = new DateTimeOffset(DateTime.SpecifyKind(NowJst(), DateTimeKind.Unspecified), CastInput.JstOffset);
        }
        else
        {
            // A date without a parseable time defaults to 12:00, always at the JST offset.
            var time = TimeOnly.TryParse(IntakeCastTimeText, out var parsedTime) ? parsedTime : new TimeOnly(12, 0);
            at = new DateTimeOffset(DateTime.SpecifyKind(date.ToDateTime(time), DateTimeKind.Unspecified), CastInput.JstOffset);
        }
        var profile = CurrentSelectedProfile();
        var selectedMethod = CastMethodCatalog.OfLabel(SelectedCastMethodLabel).Method;
        var subject = new ReadingSubject("起卦法比較", null, null, Gender.Unspecified);
        foreach (var entry in CastMethodCatalog.All)
        {
            // In trial mode only the date-and-time method is compared.
            if (IsTrial && entry.Method != CastMethod.Time) continue;
            var isSelected = entry.Method == selectedMethod;
            // Only the currently selected method uses the user's input fields, and only when they
            // are non-blank; every other method uses its catalog sample values.
            var numbers = ParseNumbers(isSelected && !string.IsNullOrWhiteSpace(CastNumbersText) ? CastNumbersText : entry.SampleNumbers);
            var text = isSelected && !string.IsNullOrWhiteSpace(CastText) ? CastText : entry.SampleText;
            var direction = isSelected && !string.IsNullOrWhiteSpace(CastDirectionText) ? CastDirectionText : entry.SampleText;
            // The source label tells which values produced each row: cast time only, the input
            // fields, or sample values.
            var source = entry.Method == CastMethod.Time
                ? "起卦日時のみ"
                : isSelected && (!string.IsNullOrWhiteSpace(CastNumbersText) || !string.IsNullOrWhiteSpace(CastText) || !string.IsNullOrWhiteSpace(CastDirectionText))
                    ? "入力欄の値"
                    : "例示値";
            // Each method receives only the input it uses; the fallback arm passes numbers.
            var input = entry.Method switch
            {
                CastMethod.Time => new CastInput(entry.Method, at, null, null, null, null, false),
                CastMethod.ObjectCount or CastMethod.Number2 => new CastInput(entry.Method, at, numbers, null, null, null, false),
                CastMethod.Characters => new CastInput(entry.Method, at, null, text, null, null, false),
                CastMethod.Direction => new CastInput(entry.Method, at, null, null, direction, null, false),
                CastMethod.Random => new CastInput(entry.Method, at, null, null, null, numbers.Count > 0 ? numbers[0] : (long?)null, false),
                _ => new CastInput(entry.Method, at, numbers, null, null, null, false),
            };
            try
            {
                // A fixed placeholder subject is used, so the comparison does not depend on any
                // person in the intake.
                var document = _readingComposer.Compose(new BaikaReadingRequest(subject, "", input, profile, null));
                CastCompareRows.Add(new CastCompareRow(
                    entry.Label, document.Hexagrams.Primary.Name, document.Cast.MovingLineLabel,
                    "体 " + document.TiYong.TiLabel + "・用 " + document.TiYong.YongLabel,
                    document.TiYong.RelationLabel, source, true));
            }
            catch (Exception ex)
            {
                // A method that fails to compose still gets a row with dashes, its source and the
                // error message, and its last flag is false.
                CastCompareRows.Add(new CastCompareRow(entry.Label, "－", "－", "－", "－", source + "では立てられません：" + ex.Message, false));
            }
        }
        // The count includes failed rows.
        CastCompareStatus = $"{at.ToOffset(CastInput.JstOffset):yyyy年M月d日 H時mm分}（日本時間）で、{CastCompareRows.Count}種の起卦法を並べました。";
    }

    public string TimingNote => "応期は、体を生ずる五行・体と同じ五行の十二支、先天数・爻位数から挙げた本ソフト独自の目安です。時期を断定するものではありません。";

    private void RefreshTimingRows()
    {
        TimingRows.Clear();
        var document = _lastDocument;
        // Without a reading the rows stay empty and the timing tool rows are not refreshed either.
        if (document is null) return;
        var timing = document.Timing;
        TimingRows.Add(new TimingRow("体を生ずる五行", timing.SupportElementLabel + "（" + timing.SupportBranchesLabel + "）"));
        TimingRows.Add(new TimingRow("体と同じ五行", timing.SameElementLabel + "（" + timing.SameBranchesLabel + "）"));
        TimingRows.Add(new TimingRow("目安の数", timing.NumberHintsLabel));
        TimingRows.Add(new TimingRow("読み", timing.Text));
        // The tool table is refreshed after the reading table, from the separately chosen
        // TimingToolElement.
        RefreshTimingToolRows();
    }

    private void RefreshTimingToolRows()
    {
        TimingToolRows.Clear();
        FiveElement element;
        try
        {
            // If the element text fails with FormatException, the tool table is left empty.
            element = FiveElementRules.ParseJa(TimingToolElement);
        }
        catch (FormatException)
        {
            return;
        }
        // The element that produces the body element, for example the one generating it in the
        // five-element cycle.
        var producer = FiveElementRules.ProducedBy(element);
        TimingToolRows.Add(new TimingRow("体の五行", FiveElementRules.ToJa(element)));
        TimingToolRows.Add(new TimingRow("体を生ずる五行", FiveElementRules.ToJa(producer) + "（" + Branches(producer) + "）"));
        TimingToolRows.Add(new TimingRow("体と同じ五行の支", Branches(element)));
        TimingToolRows.Add(new TimingRow("注記", "応期は、体を生ずる五行・体と同じ五行の十二支、先天数・爻位数から挙げた本ソフト独自の目安です。時期を断定するものではありません。"));

        // This lists, joined with "・", the names of the twelve branches whose element equals e
        // according to TimingAdvisor.BranchElement.
        static string Branches(FiveElement e)
            => string.Join("・", Enumerable.Range(0, 12)
                .Where(i => TimingAdvisor.BranchElement(i) == e)
                .Select(i => EmbeddedBaikaMasterProvider.BranchNames[i]));
    }

    public IReadOnlyList<GlossaryRow> GlossaryAll { get; }

    public IReadOnlyList<TrigramInfoRow> TrigramRows { get; }

    public IReadOnlyList<WanwuRow> WanwuAllRows { get; }

    public IReadOnlyList<WangShuaiTableRow> WangShuaiTableRows { get; }

    private void RebuildMasterRows()
    {
        // The master rows depend on the selected profile, so they are rebuilt from it.
        MasterRows = MasterCatalog.BuildMasterRows(CurrentSelectedProfile(), _master);
    }
}
