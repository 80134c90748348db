/*
 * Adapts the shared fortune shell to plum-blossom readings. ApplyTrialRestrictions rebuilds the
 * navigation, school list and cast-method options for the current edition, pins the trial intake
 * values, and then raises change notices for the dependent bindings. The user-defined school lives
 * in _userProfile: LoadUserRuleSetFields fills the edit fields from it, SaveUserRuleSet rebuilds
 * and stores it, and CurrentSelectedProfile hands it to charts, history and compatibility.
 * Customer commands call the store use cases synchronously by blocking on their tasks. They mirror
 * every change into both Customers and GroupMembers so the two lists stay in the same order.
 * Assistant prompts and post filters read the last composed document and the selected customer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BaikaPro.Application.Compatibility;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Rulesets;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.ViewModels;
using FortuneKit.Application.Customers;
using FortuneKit.Domain;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    // ==== トライアルで使える機能の範囲 ====

    /// <summary>
    /// トライアルで使える画面（ナビ）。
    /// </summary>
    private static IReadOnlyList<NavItem> TrialNavItems => new[]
    {
        new NavItem(AppScreen.Intake, "鑑定実行（今この瞬間）", ""),
        new NavItem(AppScreen.Chart, "三卦と体用", ""),
        new NavItem(AppScreen.Editor, "鑑定文", ""),
        new NavItem(AppScreen.Settings, "設定", ""),
    };

    /// <summary>
    /// 認証状態に応じて、使える機能を切り替える。
    /// - 未認証（トライアル）: TrialNavItems の段・標準流派・お試し入力固定
    /// - 認証済み: 全機能
    /// </summary>
    private void ApplyTrialRestrictions()
    {
        // The edition is read once and used for every choice below, so navigation, schools and
        // cast methods are all limited the same way.
        var trial = IsTrial;

        // ナビは再構築する（ObservableCollection へ移し替え）
        NavItems.Clear();
        // Clearing and refilling raises collection-change notifications on the existing instance;
        // TrialNavItems builds a new array each time it is read.
        foreach (var n in trial ? TrialNavItems : EditionNavItems)
        {
            NavItems.Add(n);
        }

        // 流派: トライアルは標準流派のみ
        IReadOnlyList<BaikaProfile> ruleSetProfiles;
        if (trial)
        {
            ruleSetProfiles = new[] { BaikaProfilePresets.Standard };
        }
        else
        {
            // The catalog entry with Id USER_DEFINED is swapped for _userProfile, so the list
            // carries the session's edited values even when they were not saved.
            ruleSetProfiles = _rulesetCatalog.GetAll()
                .Select(p => p.Id == "USER_DEFINED" ? _userProfile : p)
                .ToList();
        }

        RuleSets.Clear();
        foreach (var profile in ruleSetProfiles)
        {
            // The last argument is true only for the USER_DEFINED entry.
            RuleSets.Add(new RuleSetViewItem(
                profile.Id,
                profile.DisplayName,
                RuleSetDescription(profile),
                profile.Id == "USER_DEFINED"));
        }

        // If the rebuilt list lacks the current selection, the first entry is chosen. For example,
        // a RISSHUN_LATEZI selection falls back when trial leaves only STANDARD. An empty list
        // leaves the selection untouched.
        if (RuleSets.Count > 0 && !RuleSets.Any(r => r.RuleSetId == SelectedRuleSetId))
        {
            SelectedRuleSetId = RuleSets[0].RuleSetId;
        }

        // 起卦法（トライアルは先頭の起卦法に固定）
        IReadOnlyList<string> options = trial
            ? new[] { CastMethodCatalog.All[0].Label }
            : CastMethodCatalog.Labels;
        // Trial gets only the first catalog method's label and the full edition gets all labels;
        // the fallback to CastMethodOptions[0] needs at least one option.
        CastMethodOptions = options;

        if (!CastMethodOptions.Contains(SelectedCastMethodLabel))
        {
            SelectedCastMethodLabel = CastMethodOptions[0];
        }

        // トライアルの起卦入力はお試し用の氏名・日付に固定
        if (trial)
        {
            // In trial the name is always overwritten. The birth date text is reset to the
            // policy's default, formatted yyyy/MM/dd, only when it fails to parse or IsAllowed
            // rejects it, so an allowed typed date is kept.
            IntakeDisplayName = TrialSampleName;
            if (!TryParseBirth(IntakeBirthDateText, out var d) || !FortuneKit.Licensing.TrialInputPolicy.IsAllowed(d))
            {
                IntakeBirthDateText = FortuneKit.Licensing.TrialInputPolicy.DefaultDate.ToString("yyyy/MM/dd");
            }
        }

        // Rows and the dependent property notices are refreshed after all collections have
        // changed, so bindings read the final state.
        RebuildMasterRows();
        OnPropertyChanged(nameof(IsTrialEdition));
        OnPropertyChanged(nameof(IsIntakeNameEditable));
        OnPropertyChanged(nameof(ShowBackup));
        OnPropertyChanged(nameof(TrialNotice));
        OnPropertyChanged(nameof(IntakeBirthNotice));
    }

    /// <summary>
    /// Any id other than the two presets, USER_DEFINED included, gets the generic editable-school
    /// description.
    /// </summary>
    private static string RuleSetDescription(BaikaProfile profile) => profile.Id switch
    {
        "STANDARD" => "旧正月切替・暦日0時・閏月は本月と同数・節月で旺衰・標準序列（既定）。",
        "RISSHUN_LATEZI" => "年の切替を立春、日の切替を23時（晩子時）に切り替えたプリセット。",
        _ => "年切替-日切替-閏月-旺衰の月基準-体用の序列を編集できます（流派設定画面）。",
    };

    private BaikaProfile SafeUserProfile()
    {
        // When the catalog lookup throws for any reason, the exception is discarded and a
        // user-defined profile built from default axis values and a null order is returned.
        try { return _rulesetCatalog.GetRequired("USER_DEFINED"); }
        catch { return BaikaProfilePresets.UserDefined(default, default, default, default, default, null); }
    }

    /// <summary>画面で選ばれているプロファイル（ユーザー定義はセッション中の編集値を反映）。</summary>
    private BaikaProfile CurrentSelectedProfile() => SelectedRuleSetId switch
    {
        "STANDARD" => BaikaProfilePresets.Standard,
        "RISSHUN_LATEZI" => BaikaProfilePresets.RisshunLateZi,
        _ => _userProfile,
    };

    /// <summary>
    /// Ids other than the two presets resolve to _userProfile, so the shown name follows the
    /// session profile.
    /// </summary>
    public string SelectedRuleSetName => CurrentSelectedProfile().DisplayName;

    /// <summary>
    /// Each axis value is mapped to its label, and JudgementTable.OrderOf is indexed from 0 to 4,
    /// so it must return at least five relations, one per priority slot.
    /// </summary>
    private void LoadUserRuleSetFields(BaikaProfile p)
    {
        UserYear = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Year, p.YearBoundary);
        UserDay = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Day, p.DayBoundary);
        UserLeap = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Leap, p.LeapMonth);
        UserWangShuai = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.WangShuai, p.WangShuaiMonth);
        UserJudgement = RuleSetAxisLabels.LabelOf(RuleSetAxisLabels.Judgement, p.JudgementProfile);
        var order = JudgementTable.OrderOf(p);
        UserOrder1 = FiveElementRules.ToJa(order[0]);
        UserOrder2 = FiveElementRules.ToJa(order[1]);
        UserOrder3 = FiveElementRules.ToJa(order[2]);
        UserOrder4 = FiveElementRules.ToJa(order[3]);
        UserOrder5 = FiveElementRules.ToJa(order[4]);
    }

    [RelayCommand]
    private void SaveUserRuleSet()
    {
        // The priority order is read only for UserDefinedPriorityOrder; every other judgement kind
        // passes a null order.
        var judgement = RuleSetAxisLabels.Parse(RuleSetAxisLabels.Judgement, UserJudgement);
        IReadOnlyList<TiYongRelation> order = null;
        if (judgement == JudgementProfileKind.UserDefined)
        {
            var parts = new[] { UserOrder1, UserOrder2, UserOrder3, UserOrder4, UserOrder5 };
            // Picking the same relation in slots 1 and 3 leaves four distinct values, so the
            // status message is set and the profile is left unchanged.
            if (parts.Distinct().Count() != 5)
            {
                UserRuleSetStatus = "序列には、体用5型を重複なく1つずつ選んでください。";
                return;
            }

            order = parts.Select(RuleSetAxisLabels.ParseRelation).ToList();
        }

        // The in-memory profile is replaced before saving, so a failed save still leaves the new
        // rules active for this session.
        _userProfile = BaikaProfilePresets.UserDefined(
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Year, UserYear),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Day, UserDay),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.Leap, UserLeap),
            RuleSetAxisLabels.Parse(RuleSetAxisLabels.WangShuai, UserWangShuai),
            judgement,
            order);

        try
        {
            // With a null store the save is skipped, yet the catalog is still refreshed and the
            // success message is set.
            _userRulesetStore?.Save(_userProfile);
            _rulesetCatalog.Refresh();
            UserRuleSetStatus = "ユーザー定義流派を保存しました。";
        }
        catch (Exception ex)
        {
            UserRuleSetStatus = "ユーザー定義流派はこのセッションのみ有効です（保存に失敗: " + ex.Message + "）。";
        }

        // Rows, chart and fortune cycles are recomputed only when the user-defined school is the
        // one selected.
        if (SelectedRuleSetId == "USER_DEFINED")
        {
            RebuildMasterRows();
            RecomputeChart();
            RefreshFortuneCycles();
        }
    }

    /// <summary>
    /// Screens not listed here fall back to the product name.
    /// </summary>
    public string CurrentScreenTitle => SelectedScreen switch
    {
        AppScreen.FirstRun => "初回起動-自動診断",
        AppScreen.Activation => "手動認証（オフライン認証）",
        AppScreen.Dashboard => "ダッシュボード",
        AppScreen.Customers => "顧客管理",
        AppScreen.Intake => "鑑定入力-鑑定実行（今この瞬間）",
        AppScreen.Chart => "三卦と体用",
        AppScreen.Details => "詳細（互変-旺衰-類象-錯綜）",
        AppScreen.Fortune => "運勢（流年-流月-日運）",
        AppScreen.Comparison => "流派比較鑑定",
        AppScreen.Compatibility => "相性鑑定",
        AppScreen.Group => "グループ相性",
        AppScreen.Editor => "鑑定文エディタ",
        AppScreen.Pdf => "PDF鑑定書作成",
        AppScreen.Practice => "実務（予約-売上管理）",
        AppScreen.Takujitsu => "外応ノート（十応の記録-結果照合）",
        AppScreen.Tools => "実務ツール（類象検索-起卦法比較-応期計算）",
        AppScreen.RuleSetSettings => "流派設定",
        AppScreen.Master => "用語辞典-八卦類象一覧",
        AppScreen.Ai => "AIアシスタント（使い方-用語の案内）",
        AppScreen.Settings => "設定-バックアップ-ライセンス",
        AppScreen.ReportStudio => "鑑定書スタジオ",
        AppScreen.LibraryViewer => "解説文庫",
        AppScreen.LiveCockpit => "ライブ鑑定コックピット",
        AppScreen.MailReadingPack => "メール鑑定パック",
        AppScreen.PresentationMode => "プレゼンモード",
        _ => ProductName,
    };

    /// <summary>
    /// The first-run and activation screens map to the edition's start screen. A target missing
    /// from the nav list falls back to the start screen, then to the first item, and to null if the
    /// list is empty.
    /// </summary>
    private void SyncNavSelection()
    {
        // 現在画面がナビから外れた場合（認証差で見えない画面等）、開始画面へ寄せる
        var startFallback = IsTrial ? AppScreen.Intake : AppScreen.Dashboard;
        var target = SelectedScreen is AppScreen.FirstRun or AppScreen.Activation ? startFallback : SelectedScreen;

        // The flag is true only while SelectedNavItem is assigned, and the finally block always
        // clears it, even if the setter throws.
        _isSyncingNav = true;
        try
        {
            SelectedNavItem = NavItems.FirstOrDefault(n => n.Screen == target)
                ?? NavItems.FirstOrDefault(n => n.Screen == startFallback)
                ?? NavItems.FirstOrDefault();
        }
        finally
        {
            _isSyncingNav = false;
        }
    }

    [RelayCommand]
    private void Navigate(AppScreen screen)
    {
        SelectedScreen = screen;
    }

    /// <summary>
    /// The prompt is built as fixed usage rules, then glossary rows chosen for the question, then
    /// the AI summary of the last document; without a document that section is left out entirely.
    /// </summary>
    protected override string BuildAssistantSystemPrompt(string question)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("あなたは梅花心易プロ鑑定ソフトの使い方案内-用語解説アシスタントです。");
        sb.AppendLine("回答はこのソフトの機能、梅花心易の用語、以下に示す現在表示中の卦の情報のみを根拠にしてください。");
        sb.AppendLine("価格-医療-法律-投資等の専門判断や、未来・成果の断定は行わず、必要な場合はその旨を案内してください。");
        sb.AppendLine();
        sb.AppendLine("【用語辞典（抜粋）】");
        foreach (var g in SelectRelevantGlossary(question))
        {
            sb.AppendLine($"- {g.Term}: {g.Meaning}");
        }

        if (_lastDocument != null)
        {
            sb.AppendLine();
            sb.AppendLine("【表示中の卦（根拠情報）】");
            sb.AppendLine(_lastDocument.AiSummary);
        }

        return sb.ToString();
    }

    private IReadOnlyList<GlossaryRow> SelectRelevantGlossary(string question)
    {
        // Each term is tested as a plain ordinal substring of the question; when no term occurs,
        // the first eight glossary rows are used instead.
        var hits = GlossaryAll.Where(g => question.Contains(g.Term)).ToList();
        return hits.Count > 0 ? hits : GlossaryAll.Take(8).ToList();
    }

    // 告知投稿案（SNS）: 固定の禁止語に、投稿対象者/顧客の氏名と相談テーマを加える
    protected override string BuildSocialPostTopicSummary()
    {
        // Returns null when no reading has been composed yet.
        return _lastDocument != null ? _readingComposer.BuildSocialPostTopicSummary(_lastDocument) : null;
    }

    protected override IReadOnlyList<string> SocialPostForbiddenTerms
    {
        get
        {
            // Fixed terms come first, then the subject name, the selected customer name and the
            // question. Each is added only if non-blank, and the last two only if not already
            // present. The question also needs at least two characters, and a subject and customer
            // with the same name yield one entry.
            var terms = new List<string> { "保証", "間違いなし", "絶対", "確実に" };
            var name = _lastDocument?.Subject.DisplayName;
            if (!string.IsNullOrWhiteSpace(name))
            {
                terms.Add(name);
            }

            var customerName = SelectedCustomer?.DisplayName;
            if (!string.IsNullOrWhiteSpace(customerName) && !terms.Contains(customerName))
            {
                terms.Add(customerName);
            }

            var question = _lastDocument?.Question;
            if (!string.IsNullOrWhiteSpace(question) && question.Length >= 2 && !terms.Contains(question))
            {
                terms.Add(question);
            }

            return terms;
        }
    }

    // ==== 顧客登録（ローカルDB=CustomerStore） ====

    public bool CanDeleteSelectedCustomer => SelectedCustomer != null;

    /// <summary>
    /// The store is initialized first, then both lists are cleared and refilled from a search whose
    /// arguments are empty text, 100 and 0. Any exception stops loading and leaves the lists empty
    /// or partly filled.
    /// </summary>
    private void LoadCustomers()
    {
        try
        {
            // 顧客ストアの初期化
            _initializeCustomerStore.ExecuteAsync().GetAwaiter().GetResult();
            Customers.Clear();
            GroupMembers.Clear();
            var rows = _searchCustomers.ExecuteAsync(new FortuneKit.Application.Customers.CustomerSearchQuery("", 100, 0)).GetAwaiter().GetResult();
            foreach (var dto in rows)
            {
                // A blank last theme is shown as 未実行, and the gender value is turned into its
                // display label.
                var item = new CustomerListItem(dto.CustomerId, dto.DisplayName, dto.Kana, dto.BirthDate, dto.BirthTime, GenderLabel(dto.Gender), string.IsNullOrWhiteSpace(dto.LastReadingTheme) ? "未実行" : dto.LastReadingTheme);
                Customers.Add(item);
                GroupMembers.Add(new SelectableMember(item));
            }
        }
        catch
        {
            // DB未接続時は一覧ゼロのまま
        }
    }

    [RelayCommand]
    private void CreateCustomer()
    {
        // Trial blocks registration before any input is validated.
        if (IsTrial)
        {
            StatusMessage = "顧客登録は製品版の機能です。ライセンス認証でご利用いただけます（設定→ライセンス）。";
            return;
        }

        if (string.IsNullOrWhiteSpace(NewCustomerDisplayName))
        {
            StatusMessage = "氏名を入力してください。";
            return;
        }

        // DateOnly.TryParse uses the current culture, so forms other than the one named in the
        // message may also be accepted.
        if (!DateOnly.TryParse(NewCustomerBirthDateText, out var birthDate))
        {
            StatusMessage = "生年月日は yyyy/MM/dd 形式で入力してください。";
            return;
        }

        // An empty or unparsable time becomes null rather than an error.
        TimeOnly? birthTime = TimeOnly.TryParse(NewCustomerBirthTimeText, out var bt) ? bt : null;
        var gender = ParseGenderLabel(NewCustomerGenderText);
        // The provisional id comes from the local clock's time of day down to milliseconds, and it
        // is replaced by the store's id when saving succeeds.
        var item = new CustomerListItem(
            $"C-{DateTime.Now:HHmmssfff}",
            NewCustomerDisplayName.Trim(),
            NewCustomerKana.Trim(),
            birthDate,
            birthTime,
            GenderLabel(gender),
            "未実行");

        // ローカルDBへ保存（生年月日時刻で起卦できる土台を保存）
        var saveFailed = false;
        try
        {
            var dto = _createCustomer.ExecuteAsync(new FortuneKit.Application.Customers.CreateCustomerRequest(
                NewCustomerDisplayName.Trim(), NewCustomerKana.Trim(), birthDate, birthTime, gender, "", NewCustomerMemo.Trim())).GetAwaiter().GetResult();
            // The with expression copies the record and changes only CustomerId.
            item = item with { CustomerId = dto.CustomerId };
        }
        catch (Exception ex)
        {
            saveFailed = true;
            StatusMessage = "DB保存に失敗したため一覧のみへ追加しました: " + ex.Message;
        }

        // The item goes to index 0 of both lists whether or not saving succeeded, which keeps
        // Customers and GroupMembers aligned.
        Customers.Insert(0, item);
        GroupMembers.Insert(0, new SelectableMember(item));
        SelectedCustomer = item;
        NewCustomerDisplayName = "";
        NewCustomerKana = "";
        NewCustomerMemo = "";
        // After a failed save, the failure message set above is kept instead of the success
        // message.
        if (!saveFailed)
        {
            StatusMessage = "顧客「" + item.DisplayName + "」を登録しました。";
        }
    }

    /// <summary>
    /// CanExecute follows CanDeleteSelectedCustomer; the null check below still guards a direct
    /// call.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanDeleteSelectedCustomer))]
    private void DeleteSelectedCustomer()
    {
        var target = SelectedCustomer;
        if (target == null)
        {
            return;
        }

        // Nothing is deleted unless the user confirms a dialog warning that the customer's reading
        // history is removed as well.
        var ok = _confirmationDialog.Confirm(
            "顧客の削除",
            "顧客「" + target.DisplayName + "」を削除します。この顧客の鑑定履歴もすべて削除され、元に戻せません。\n\n削除してよろしいですか？");
        if (!ok)
        {
            return;
        }

        try
        {
            // The lists change only after the store delete succeeds; on failure the customer stays
            // listed and selected.
            _deleteCustomer.ExecuteAsync(target.CustomerId).GetAwaiter().GetResult();
        }
        catch (Exception ex)
        {
            StatusMessage = "顧客の削除に失敗しました: " + ex.Message;
            return;
        }

        Customers.Remove(target);
        // The group entry wraps the item, so it is found by CustomerId rather than by reference.
        var member = GroupMembers.FirstOrDefault(m => m.Customer.CustomerId == target.CustomerId);
        if (member != null)
        {
            GroupMembers.Remove(member);
        }

        // Selection moves to the first remaining customer, or to null when none remain.
        SelectedCustomer = Customers.FirstOrDefault();
        StatusMessage = "顧客「" + target.DisplayName + "」を削除しました。";
    }

    /// <summary>
    /// The history is cleared first, so a missing selection or a load failure always shows an empty
    /// list with a status message.
    /// </summary>
    private void RefreshReadingHistory()
    {
        ReadingHistory.Clear();
        if (SelectedCustomer == null)
        {
            ReadingHistoryStatus = "顧客を選ぶと、その方の鑑定履歴を表示します。";
            return;
        }

        try
        {
            // 顧客履歴一覧（鑑定セッション記録から引く）
            var rows = _listReadingSessions.ExecuteAsync(SelectedCustomer.CustomerId, 50).GetAwaiter().GetResult();
            foreach (var s in rows)
            {
                // Times are converted to local time. The school column uses the display name from
                // RuleSets and falls back to the raw id when that school is not listed, as in
                // trial where only STANDARD is present.
                ReadingHistory.Add(new ReadingHistoryRow(
                    s.CreatedAt.ToLocalTime().ToString("yyyy/MM/dd HH:mm"),
                    s.Theme,
                    RuleSets.FirstOrDefault(r => r.RuleSetId == s.RuleSetId)?.DisplayName ?? s.RuleSetId));
            }

            ReadingHistoryStatus = rows.Count == 0
                ? SelectedCustomer.DisplayName + " 様の鑑定履歴はまだありません。"
                : $"{SelectedCustomer.DisplayName} 様の鑑定履歴 {rows.Count} 件";
        }
        catch
        {
            ReadingHistoryStatus = "鑑定履歴を読み込めませんでした（DB未接続）。";
        }
    }

    /// <summary>誕生日アラート（今後30日以内の誕生日を表示する軽量な一覧）。</summary>
    [RelayCommand]
    private void RefreshCustomerAlerts()
    {
        // Alerts are rebuilt from the in-memory Customers list, not from the store.
        BirthdayAlerts.Clear();
        var today = DateOnly.FromDateTime(DateTime.Today);
        foreach (var c in Customers)
        {
            // This year's birthday is clamped to the month's length, so a 29 February birth
            // becomes day 28 in a non-leap year. If that date has already passed, next year's
            // date, clamped the same way, is used instead.
            var next = new DateOnly(today.Year, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year, c.BirthDate.Month)));
            if (next < today)
            {
                next = new DateOnly(today.Year + 1, c.BirthDate.Month, Math.Min(c.BirthDate.Day, DateTime.DaysInMonth(today.Year + 1, c.BirthDate.Month)));
            }

            // After the roll-forward, days is never negative; only birthdays from today up to 30
            // days ahead, both ends included, are listed.
            var days = next.DayNumber - today.DayNumber;
            if (days >= 0 && days <= 30)
            {
                // This is the age reached on that birthday: someone born in year Y whose next
                // birthday falls in Y+40 gets 40.
                var age = next.Year - c.BirthDate.Year;
                BirthdayAlerts.Add(new CustomerAlert(c.DisplayName, $"{next:M/d}（あと{days}日）", $"{age}歳の誕生日"));
            }
        }

        AlertSummary = $"今後30日の誕生日 {BirthdayAlerts.Count} 件";
    }

    // ==== 相性鑑定 ====

    /// <summary>相性鑑定の相手を決める（未選択時は、選択中の本人以外の先頭顧客にフォールバック）。</summary>
    private CustomerListItem ResolveCompatibilityPartner()
    {
        // An explicit partner B wins. Otherwise the first customer whose id differs from the
        // selected one is used, which is simply the first customer when none is selected.
        return SelectedCompatibilityCustomerB
            ?? Customers.FirstOrDefault(c => c.CustomerId != SelectedCustomer?.CustomerId);
    }

    /// <summary>
    /// A missing birth time is replaced by 12:00 for casting, and the boolean records whether a
    /// real time was known. Gender is recovered by parsing the display label back.
    /// </summary>
    private static BaikaCompatibilityPerson ToPerson(CustomerListItem c) => new(
        c.DisplayName,
        c.CustomerId,
        c.BirthDate.ToDateTime(c.BirthTime ?? new TimeOnly(12, 0)),
        c.BirthTime.HasValue,
        ParseGenderLabel(c.GenderLabel));

    private string ExpectedCompatibilityKey(BaikaPro.Application.Compatibility.BaikaCompatibilityDocument doc)
    {
        // Returns empty text when either person is missing. Otherwise the key is built from both
        // people, the document's AtJst and the current school id, so it tracks the present
        // selections.
        var a = SelectedCustomer;
        var b = ResolveCompatibilityPartner();
        if (a == null || b == null)
        {
            return "";
        }

        var subject = new BaikaPro.Application.Compatibility.BaikaCompatibilitySubject(ToPerson(a), ToPerson(b), doc.Subject.AtJst, CurrentSelectedProfile().Id);
        return subject.SubjectKey;
    }

    [RelayCommand]
    private void ExecuteCompatibility()
    {
        if (IsTrial)
        {
            StatusMessage = "相性鑑定は製品版の機能です。ライセンス認証でご利用いただけます（設定→ライセンス）。";
            return;
        }

        var a = SelectedCustomer;
        var b = ResolveCompatibilityPartner();
        if (a == null || b == null)
        {
            StatusMessage = "相性鑑定には2名の顧客（顧客管理で登録済み）が必要です。";
            return;
        }

        // The fallback partner already excludes the selected id, but an explicit B can still equal
        // A.
        if (a.CustomerId == b.CustomerId)
        {
            StatusMessage = "相性鑑定には異なる2名を選んでください。";
            return;
        }

        try
        {
            // 手入力の本人欄に依存せず、2名の生年月日時刻から起卦する
            var nowSeed = NowJst();
            // The current JST time is truncated to the minute with Unspecified kind and becomes
            // the casting moment, so seconds never affect the result.
            var at = new DateTime(nowSeed.Year, nowSeed.Month, nowSeed.Day, nowSeed.Hour, nowSeed.Minute, 0, DateTimeKind.Unspecified);
            var request = new BaikaPro.Application.Compatibility.BaikaCompatibilityRequest(ToPerson(a), ToPerson(b), at, CurrentSelectedProfile());

            // Any exception stops the remaining steps and only sets a message. LastCompatibility
            // is replaced only once Compose returns, and the screen switches only after every step
            // succeeds.
            LastCompatibility = _compatibilityComposer.Compose(request);
            CompatibilitySvg = BaikaChartSvgBuilder.CompatibilitySvg(LastCompatibility);
            StatusMessage = a.DisplayName + " 様と" + b.DisplayName + " 様の相性を計算しました。";
            SelectedScreen = AppScreen.Compatibility;
        }
        catch (Exception ex)
        {
            StatusMessage = "相性鑑定でエラーが発生しました: " + ex.Message;
        }
    }
}
