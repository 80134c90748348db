/*
 * Drives the shell's command-side workflows: group compatibility scoring across every selected
 * pair, appointment entry with revenue totals, the lifetime, yearly, monthly and daily fortune
 * panels, and a side-by-side comparison of calculation presets. The fortune panels share cached
 * state (_lifeDocument, _lifeSubject, _lifeProfileKey, _lifeKey, _lifeYearDocument,
 * _lifeMonthlySeries). RefreshFortuneCycles fills that cache first, the yearly, monthly and daily
 * refreshers then read it, and ClearFortune wipes all of it. Each path ends by filling bound
 * collections or status strings, and most failures are caught and shown as a message instead of
 * being thrown. Trial mode stops the premium-only paths with a notice.
 */
using System;
using System.Linq;
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Core.Services;
using BaikaPro.Pdf;
using BaikaPro.Presentation.Models;
using BaikaPro.Rulesets;
using BaikaPro.Text;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel
{
    /// <summary>
    /// Scores every unordered pair of selected members against one shared timestamp, so 4 members
    /// give 6 composed documents. It stops early in trial mode or with fewer than two members, and
    /// an exception from any pair aborts the whole run, with the error shown in GroupSummary.
    /// </summary>
    [RelayCommand]
    private void ComputeGroupCompatibility()
    {
        if (IsTrial)
        {
            GroupSummary = "グループ相性は製品版の機能です。";
            return;
        }
        var members = GroupMembers
            .Where(m => m.IsSelected)
            .Select(m => m.Customer)
            .ToList();
        if (members.Count < 2)
        {
            GroupSummary = "メンバーを2名以上選んでください。";
            return;
        }

        try
        {
            var profile = CurrentSelectedProfile();
            var now = NowJst();
            // Seconds are dropped and the kind is left unspecified, so all pairs in one run are
            // cast from the same minute of NowJst.
            var pairBase = new DateTime(
                now.Year, now.Month, now.Day, now.Hour, now.Minute, 0,
                DateTimeKind.Unspecified);
            GroupPairs.Clear();

            var byPair = new System.Collections.Generic.List<int>();
            for (var i = 0; i < members.Count; i++)
            {
                for (var j = i + 1; j < members.Count; j++)
                {
                    var request = new BaikaCompatibilityRequest(
                        ToPerson(members[i]), ToPerson(members[j]), pairBase, profile);
                    var document = _compatibilityComposer.Compose(request);
                    // Uses the "overall" theme score when present and otherwise the first score;
                    // an empty Scores list makes First throw, which lands in the catch below.
                    var main = document.Scores.FirstOrDefault(s => s.ThemeId == "overall")
                               ?? document.Scores.First();
                    byPair.Add(main.Score);
                    GroupPairs.Add(new GroupPairRow(
                        members[i].DisplayName, members[j].DisplayName,
                        main.Score, GradeOf(main.Score),
                        document.AToBLabel + "／" + document.BToALabel));
                }
            }

            // Math.Round rounds halves to even, so pair scores 70 and 83 average 76.5 and show as
            // 76; the zero branch guards Average, which throws on an empty sequence.
            var average = byPair.Count == 0 ? 0 : (int)System.Math.Round(byPair.Average());
            GroupSummary =
                $"{members.Count}名・{GroupPairs.Count}組の相性（総合）を計算しました（平均スコア{average}・本ソフト独自の指標）。";
            StatusMessage = $"{members.Count} 名のグループ相性を計算しました。";
        }
        catch (System.Exception ex)
        {
            GroupSummary = "計算でエラーが発生しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Maps a score to a band by descending thresholds: for example, 72 fails the 80 test and
    /// passes 65, giving "良い", and anything below 35 is "要配慮".
    /// </summary>
    private static string GradeOf(int score) =>
        score >= 80 ? "非常に良い" : score >= 65 ? "良い" :
        score >= 50 ? "普通" : score >= 35 ? "やや注意" : "要配慮";

    /// <summary>
    /// Registers one appointment through the create use case, puts it at the top of Appointments
    /// and recalculates revenue; the date, fee and theme inputs stay filled and only the name is
    /// cleared.
    /// </summary>
    [RelayCommand]
    private void AddAppointment()
    {
        if (IsTrial)
        {
            StatusMessage = "予約・売上管理は製品版の機能です。";
            return;
        }
        // Parsing follows the current culture, and a failed parse leaves the form untouched and
        // shows a format hint.
        if (!System.DateTime.TryParse(NewAppointmentDate, out var when))
        {
            StatusMessage = "予約日時は yyyy/MM/dd HH:mm 形式で入力してください。";
            return;
        }
        // A missing or non-numeric fee becomes 0, because TryParse zeroes its out value on
        // failure.
        _ = int.TryParse(NewAppointmentFee, out var fee);
        // An empty name falls back to the selected customer's display name, then to a fixed
        // placeholder title.
        var title = string.IsNullOrWhiteSpace(NewAppointmentName)
            ? (SelectedCustomer?.DisplayName ?? "新規予約")
            : NewAppointmentName.Trim();
        try
        {
            var dto = _createAppointment.ExecuteAsync(new CreateAppointmentRequest(
                title, new System.DateTimeOffset(when), fee,
                NewAppointmentTheme.Trim(), "予約", "")).GetAwaiter().GetResult();
            Appointments.Insert(0, dto);
            RefreshRevenue();
            NewAppointmentName = "";
            StatusMessage = $"予約「{title}（{when:yyyy/MM/dd HH:mm}）」を登録しました。";
        }
        catch (System.Exception ex)
        {
            StatusMessage = "予約の登録に失敗しました: " + ex.Message;
        }
    }

    /// <summary>
    /// Runs the initialize use case before listing, then loads at most 50 appointments and
    /// refreshes revenue.
    /// </summary>
    private void LoadPractice()
    {
        try
        {
            _initializePractice.ExecuteAsync().GetAwaiter().GetResult();
            Appointments.Clear();
            var list = _listAppointments.ExecuteAsync(50).GetAwaiter().GetResult();
            foreach (var item in list)
                Appointments.Add(item);
            RefreshRevenue();
        }
        catch (System.Exception)
        {
            // DB 未接続環境では予約・売上は空のまま。
        }
    }

    /// <summary>
    /// Fills the summary line and the last 12 monthly rows; MonthlyRevenue is cleared before the
    /// monthly query, so a failure there leaves it empty with the fallback text shown.
    /// </summary>
    private void RefreshRevenue()
    {
        try
        {
            var summary = _getRevenue.ExecuteAsync().GetAwaiter().GetResult();
            RevenueSummaryText =
                $"今月 {summary.MonthCount} 件 / 今月売上 {summary.MonthRevenue:N0} 円 - "
                + $"通算 {summary.TotalCount} 件 / {summary.TotalRevenue:N0} 円 - "
                + $"今後の予約 {summary.UpcomingCount} 件";
            MonthlyRevenue.Clear();
            var rows = _getMonthlyRevenue.ExecuteAsync(12).GetAwaiter().GetResult();
            foreach (var row in rows)
                MonthlyRevenue.Add(row);
        }
        catch (System.Exception)
        {
            RevenueSummaryText = "売上集計は利用できません（DB未接続）。";
        }
    }

    // ─────────────── 流年・流月の運勢サイクル（製品版） ───────────────

    /// <summary>運勢サイクルの注記（本ソフト独自の指標）。</summary>
    public string FortuneNote =>
        "年運・月運・日運は、終身卦の体と各期間の卦の生剋を数えた本ソフト独自の指標です。";

    /// <summary>選択中の年が選択肢にないときは既定の年へ戻す。</summary>
    private void ResetFortuneOptions()
    {
        // When the selected year is no longer among the options, the second-to-last option becomes
        // the selection.
        if (!System.Linq.Enumerable.Contains(FortuneYearOptions, FortuneYear))
        {
            var options = FortuneYearOptions;
            FortuneYear = options[options.Count - 2];
        }
    }

    /// <summary>系統・爻辞採用方式の識別（生成済みの終身卦が現在の条件と同じか）。</summary>
    private static string ProfileKey(BaikaProfile p) =>
        $"{p.Id}|{p.DescribeAxes()}|"
        + string.Join(",", JudgementTable.OrderOf(p));

    /// <summary>
    /// True only when all three cached fortune results exist and were built for an equal subject
    /// and the same profile key, so changing the school or any axis invalidates them.
    /// </summary>
    private bool HasFortuneFor(ReadingSubject subject, BaikaProfile profile) =>
        _lifeDocument is not null
        && _lifeYearDocument is not null
        && _lifeMonthlySeries is not null
        && (_lifeSubject == subject)
        && (_lifeProfileKey == ProfileKey(profile));

    /// <summary>入力欄から鑑定対象者を作る。</summary>
    private bool TryBuildSubject(out ReadingSubject? subject, out string? error)
    {
        subject = null;
        error = null;
        // Trial mode always uses the fixed sample name instead of the typed one; the name is
        // trimmed, and an empty result is rejected.
        var name = (IsTrial ? TrialSampleName : IntakeDisplayName ?? "").Trim();
        if (name.Length == 0)
        {
            error = "氏名を入力してください。";
            return false;
        }

        DateOnly? birthDate = null;
        if (!string.IsNullOrWhiteSpace(IntakeBirthDateText))
        {
            if (!TryParseBirth(IntakeBirthDateText, out var parsed))
            {
                error = "生年月日は yyyy/MM/dd 形式で入力してください。";
                return false;
            }
            birthDate = parsed;
        }
        // In trial mode a birth date outside TrialInputPolicy's range is refused; without a birth
        // date the check is skipped.
        if (IsTrial && birthDate is { } trialBirth)
        {
            if (!FortuneKit.Licensing.TrialInputPolicy.IsAllowed(trialBirth))
            {
                error = FortuneKit.Licensing.TrialInputPolicy.OutOfRangeMessage;
                return false;
            }
        }

        var selected = SelectedCustomer;
        // The subject is linked to the selected customer only when the typed name matches that
        // customer's display name exactly, so editing the name detaches the record.
        var customerId = selected is not null && selected.DisplayName == name
            ? selected.CustomerId
            : null;
        subject = new ReadingSubject(name, customerId, birthDate, ParseGenderLabel(IntakeGenderText));
        return true;
    }

    /// <summary>
    /// Resets every cached fortune field so HasFortuneFor returns false, blanks the charts and
    /// summary, and then syncs the cockpit with the cleared state.
    /// </summary>
    private void ClearFortune(string status)
    {
        YearlyFortunes.Clear();
        MonthlyFortunes.Clear();
        DailyFortunes.Clear();
        _lifeDocument = null;
        _lifeSubject = null;
        _lifeProfileKey = null;
        _lifeKey = null;
        _lifeYearDocument = null;
        _lifeMonthlySeries = null;
        FortuneMonthlySvg = "";
        LifeHexagramSummary = "";
        LifetimeCurveSvg = "";
        FortuneStatus = status;
        SyncCockpit();
    }

    /// <summary>終身卦を作り直し、流年・流月の両パネルを更新する。</summary>
    private void RefreshFortuneCycles()
    {
        if (IsTrial)
        {
            ClearFortune("運勢（流年・流月・日運）は製品版の機能です。");
            return;
        }
        // A subject without a birth date also clears the panels; error is null in that case, so
        // the generic prompt is shown.
        if (!TryBuildSubject(out var subject, out var error)
            || subject!.BirthDate is not { } birth)
        {
            ClearFortune(error ?? "運勢を表示するには、鑑定実行で生年月日を入力してください。");
            return;
        }

        var profile = CurrentSelectedProfile();
        // An empty or unparsable birth time casts at 12:00, and time.HasValue tells ComposeLife
        // that the time is unknown.
        TimeOnly? time = System.TimeOnly.TryParse(IntakeBirthTimeText, out var t) ? t : null;

        try
        {
            _lifeDocument = _readingComposer.ComposeLife(
                subject, birth.ToDateTime(time ?? new TimeOnly(12, 0)), time.HasValue, profile);
            // The cache fields are written only after ComposeLife returns; on failure ClearFortune
            // nulls them all.
            _lifeSubject = subject;
            _lifeProfileKey = ProfileKey(profile);
            _lifeKey = BaikaSubjectKey.Build(subject, "", _lifeDocument.Reading.Input, profile);
            LifeHexagramSummary =
                $"終身卦 {_lifeDocument.Hexagrams.Primary.Name}\u3000体 {_lifeDocument.TiYong.TiLabel}\u3000"
                + (time is null ? "出生時刻が不明のため正午で起卦" : "出生時刻あり");
        }
        catch (System.Exception ex)
        {
            ClearFortune("終身卦を作れませんでした: " + ex.Message);
            return;
        }

        // Order matters here: the yearly and monthly panels read the _lifeDocument and
        // _lifeSubject set above, and the curve and the cockpit sync come last so they see the
        // finished panels.
        RefreshYearlyFortunes();
        RefreshYearAndMonthlyFortunes();
        RefreshLifetimeCurve(subject, birth, profile);
        SyncCockpit();
    }

    /// <summary>人生体用カーブ（製品版限定）。</summary>
    private void RefreshLifetimeCurve(ReadingSubject subject, DateOnly birth, BaikaProfile profile)
    {
        // The curve is cleared first, so the standard edition, a missing life reading or a failed
        // computation never leaves an old curve on screen.
        LifetimeCurveSvg = "";
        if (!BaikaPro.Presentation.Navigation.AppEdition.IsPremium || _lifeDocument is null)
            return;
        try
        {
            var points = BaikaLifetimeCurve.Compute(
                _readingComposer, subject, _lifeDocument.Reading, birth.Year, profile);
            LifetimeCurveSvg = BaikaChartSvgBuilder.LifetimeCurveSvg(points);
        }
        catch (System.Exception ex)
        {
            FortuneStatus = "人生体用カーブを作れませんでした: " + ex.Message;
        }
    }

    /// <summary>年の選択肢ごとの流年一覧。</summary>
    private void RefreshYearlyFortunes()
    {
        YearlyFortunes.Clear();
        if (_lifeDocument is null || _lifeSubject is null)
            return;
        var profile = CurrentSelectedProfile();
        // Builds one row per year option and silently drops a year that throws; the current-year
        // flag uses DateTime.Now's year.
        foreach (var year in FortuneYearOptions)
        {
            try
            {
                var doc = _readingComposer.ComposeYear(_lifeSubject, _lifeDocument.Reading, year, profile);
                YearlyFortunes.Add(ToRow($"{year}年", doc, year == System.DateTime.Now.Year));
            }
            catch { /* 計算不能な年は除外する。 */ }
        }
    }

    /// <summary>選択した流年の卦。</summary>
    private BaikaPeriodDocument? _lifeYearDocument;

    /// <summary>選択した流年の流月系列。</summary>
    private BaikaMonthlySeries? _lifeMonthlySeries;

    /// <summary>選択した流年の旧暦 12 か月の流月一覧と流日一覧（流月は折れ線も更新）。</summary>
    private void RefreshYearAndMonthlyFortunes()
    {
        MonthlyFortunes.Clear();
        // The year document and series are nulled before composing, so a failure leaves
        // HasFortuneFor false instead of pairing stale data with the new year.
        _lifeYearDocument = null;
        _lifeMonthlySeries = null;
        FortuneMonthlySvg = "";
        if (_lifeDocument is null || _lifeSubject is null)
        {
            DailyFortunes.Clear();
            return;
        }
        var profile = CurrentSelectedProfile();
        try
        {
            _lifeYearDocument = _readingComposer.ComposeYear(
                _lifeSubject, _lifeDocument.Reading, FortuneYear, profile);
            var series = _readingComposer.ComposeMonthlySeries(
                _lifeSubject, _lifeDocument.Reading, FortuneYear, profile);
            _lifeMonthlySeries = series;
            var current = CurrentLunarMonth(profile);
            for (var i = 0; i < series.Months.Count; i++)
            {
                // Only a non-leap current lunar month in the selected year is highlighted, matched
                // by position, so index 2 flags lunar month 3; a leap month or a null conversion
                // marks nothing.
                var isCurrent = current is { Year: var cy, IsLeap: false } && cy == FortuneYear
                                && current.Month == i + 1;
                MonthlyFortunes.Add(ToRow($"{i + 1}月", series.Months[i], isCurrent));
            }
            FortuneMonthlySvg = BaikaChartSvgBuilder.MonthlySeriesSvg(series);
            FortuneStatus = $"旧暦{FortuneYear}年の流年・流月を表示しています"
                            + "（終身卦の体との比較・本ソフト独自の指標）。";
        }
        catch (System.Exception ex)
        {
            FortuneStatus = $"{FortuneYear}年の運勢を計算できませんでした: {ex.Message}";
        }
        // Runs even after a failure above, because the daily rows depend only on the life reading
        // and the selected month.
        RefreshDailyFortunes();
    }

    /// <summary>選択中の年月（FortuneYear・FortuneMonth）の日数分の流日一覧（今日は NowJst 基準）。</summary>
    private void RefreshDailyFortunes()
    {
        DailyFortunes.Clear();
        if (_lifeDocument is null || _lifeSubject is null)
            return;
        var profile = CurrentSelectedProfile();
        var year = FortuneYear;
        var month = FortuneMonth;
        // Days come from the Gregorian FortuneYear and FortuneMonth, so 2024 and 2 give 29 rows;
        // days that fail to compose are skipped, and today is taken from NowJst.
        var daysInMonth = System.DateTime.DaysInMonth(year, month);
        var todayJst = System.DateOnly.FromDateTime(NowJst());
        for (var day = 1; day <= daysInMonth; day++)
        {
            try
            {
                var date = new System.DateOnly(year, month, day);
                var doc = _readingComposer.ComposeDay(_lifeSubject, _lifeDocument.Reading, date, profile);
                DailyFortunes.Add(ToRow($"{day}日", doc, date == todayJst));
            }
            catch { /* 計算不能な日は除外する。 */ }
        }
    }

    private static FortuneCycleRow ToRow(string label, BaikaPeriodDocument doc, bool isCurrent)
    {
        return new FortuneCycleRow(label, doc.Hexagrams.Primary.Name, doc.RelationLabel,
            doc.Support, doc.Drain, doc.Control, doc.Net, isCurrent, doc.FortuneText);
    }

    /// <summary>指定系統での現在の旧暦月情報（変換できないときは null）。</summary>
    private static LunarDateInfo? CurrentLunarMonth(BaikaProfile profile)
    {
        try
        {
            // Any conversion failure returns null, which the monthly panel treats as no current
            // month.
            return new LunarConverter().ToLunar(NowJst(), profile.DayBoundary, profile.YearBoundary);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Recomposes the last reading once per preset, changing only the profile, and lists the
    /// results; it does nothing in trial mode or before any reading has been made.
    /// </summary>
    private void RebuildRuleSetComparison()
    {
        RuleSetComparisonRows.Clear();
        if (IsTrial || _lastRequest is null)
            return;
        var presets = new System.Collections.Generic.List<(string Title, BaikaProfile Profile)>
        {
            ("標準（旧正月・暦日0時・本月同数・節月）", BaikaProfilePresets.Standard),
            ("年の切替＝立春", BaikaProfilePresets.UserDefined(YearBoundary.Risshun)),
            ("日の切替＝23時から翌日", BaikaProfilePresets.UserDefined(dayBoundary: DayBoundary.LateZiNextDay)),
            ("閏月＝次月として数える", BaikaProfilePresets.UserDefined(leapMonthMode: LeapMonthMode.NextMonth)),
            ("旺衰＝旧暦の月", BaikaProfilePresets.UserDefined(wangShuaiMonthMode: WangShuaiMonthMode.LunarMonth)),
            ("プリセット「立春切替・23時切替」", BaikaProfilePresets.RisshunLateZi)
        };
        // 現在の流派がユーザー定義なら、比較の末尾に並べる。
        var current = CurrentSelectedProfile();
        // A user-defined school is appended so the active custom settings can be compared with the
        // fixed presets.
        if (current.Id == "USER_DEFINED")
            presets.Add(("選択中の流派（" + current.DisplayName + "）", current));
        BaikaReadingDocument? baseline = null;
        foreach (var (title, profile) in presets)
        {
            try
            {
                var doc = _readingComposer.Compose(new BaikaReadingRequest(
                    _lastRequest.Subject, _lastRequest.Question, _lastRequest.Input,
                    profile, _lastRequest.Observations));
                // The first preset that composes successfully becomes the baseline; if the
                // standard preset throws, the next successful one takes its place.
                var isBase = baseline is null;
                baseline ??= doc;
                RuleSetComparisonRows.Add(new SchoolCompareRow(
                    title,
                    doc.Cast.LunarLabel + "（年支" + doc.Cast.YearBranchLabel + "）",
                    doc.Hexagrams.Primary.Name,
                    doc.Hexagrams.Mutual.Name,
                    doc.Hexagrams.Changed.Name,
                    doc.Cast.MovingLineLabel,
                    "体 " + doc.TiYong.TiLabel + "・用 " + doc.TiYong.YongLabel,
                    doc.TiYong.RelationLabel,
                    doc.WangShuai.TiStateLabel,
                    isBase ? "基準（この方式との差を右の欄に示します）" : DiffMemo(baseline, doc),
                    isBase));
            }
            catch (System.Exception ex)
            {
                // A failing preset still gets a row of dashes with the error text, and it is never
                // the baseline.
                RuleSetComparisonRows.Add(new SchoolCompareRow(
                    title, "－", "－", "－", "－", "－", "－", "－", "－",
                    "計算できません：" + ex.Message, false));
            }
        }
    }

    /// <summary>基準結果との違い（短い記録）。</summary>
    private static string DiffMemo(BaikaReadingDocument baseline, BaikaReadingDocument doc)
    {
        // Collects one note per differing aspect and joins them with "／"; when nothing differs,
        // the "same as standard" text is returned.
        var diffs = new System.Collections.Generic.List<string>();
        if (baseline.Cast.LunarLabel != doc.Cast.LunarLabel
            || baseline.Cast.YearBranchLabel != doc.Cast.YearBranchLabel)
            diffs.Add("旧暦・年支が異なる");
        if (baseline.Cast.MovingLine != doc.Cast.MovingLine)
            diffs.Add("動爻が異なる");
        // A difference in the changed hexagram is reported only when the primary hexagram is the
        // same, so a new primary produces a single note.
        if (baseline.Hexagrams.Primary.No != doc.Hexagrams.Primary.No)
            diffs.Add("本卦が" + doc.Hexagrams.Primary.Name + "に変わる");
        else if (baseline.Hexagrams.Changed.No != doc.Hexagrams.Changed.No)
            diffs.Add("変卦が異なる");
        if (baseline.TiYong.RelationLabel != doc.TiYong.RelationLabel)
            diffs.Add("体用が" + doc.TiYong.RelationLabel + "に変わる");
        if (baseline.WangShuai.TiStateLabel != doc.WangShuai.TiStateLabel)
            diffs.Add("体の旺衰が" + doc.WangShuai.TiStateLabel + "に変わる");
        return diffs.Count == 0 ? "標準と同一の結果" : string.Join("／", diffs);
    }

}
