/*
 * Holds the property-change hooks of the shell view model and the do-nothing stores it falls back
 * on. Edits to intake fields, cast inputs, the rule set or the selected customer all end in
 * RecomputeChart, and some also refresh fortune cycles. Screen changes pass through a lock gate
 * and then a policy gate before titles, navigation and the cockpit are synced. The fallback stores
 * return empty lists, the default template set, a null layout or a result carrying an error
 * message, and they discard every write.
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using BaikaPro.Application.Operations;
using BaikaPro.Pdf;
using BaikaPro.Presentation.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Presentation.ViewModels;
using BaikaPro.Presentation.Navigation;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneShellViewModelBase
{
    /// <summary>
    /// Fixed practitioner profile. Two of its text fields are left empty, and the last argument
    /// holds the notice that readings are reference information only.
    /// </summary>
    private static readonly FortuneKit.Application.Operations.PractitionerProfile DefaultBranding = new FortuneKit.Application.Operations.PractitionerProfile(
    "梅花心易プロ鑑定", "", "", "#1F2A30", "梅",
    "本鑑定は伝統技法に基づく参考情報であり、医療・法律・投資等の専門判断の代替ではありません。");

    /// <summary>
    /// Notes appended here are dropped, so a later Load for the same customer still returns an
    /// empty list.
    /// </summary>
    private sealed class NullCockpitNoteStore : BaikaPro.Application.Operations.ICockpitNoteStore
    {
        public IReadOnlyList<BaikaPro.Application.Operations.CockpitNoteEntry> Load(string customerId) => Array.Empty<BaikaPro.Application.Operations.CockpitNoteEntry>();
        public void Append(string customerId, BaikaPro.Application.Operations.CockpitNoteEntry entry) { }
        public void Update(string customerId, BaikaPro.Application.Operations.CockpitNoteEntry entry) { }
        public void Delete(string customerId, string entryId) { }
        public void DeleteAll(string customerId) { }
    }

    /// <summary>
    /// Append discards entries, so cast history never grows when this store is in use.
    /// </summary>
    private sealed class NullCastHistoryStore : BaikaPro.Application.Operations.ICastHistoryStore
    {
        public IReadOnlyList<BaikaPro.Application.Operations.BaikaCastHistoryEntry> Load(string customerId) => Array.Empty<BaikaPro.Application.Operations.BaikaCastHistoryEntry>();
        public void Append(string customerId, BaikaPro.Application.Operations.BaikaCastHistoryEntry entry) { }
    }

    private sealed class NullMailTemplateStore : BaikaPro.Application.Operations.IMailTemplateStore
    {
        /// <summary>
        /// Save keeps nothing, so edited templates go back to MailTemplateSet.Default on the next
        /// Load.
        /// </summary>
        public BaikaPro.Application.Operations.MailTemplateSet Load() => BaikaPro.Application.Operations.MailTemplateSet.Default;
        public void Save(BaikaPro.Application.Operations.MailTemplateSet templates) { }
    }

    private sealed class NullMailReadingPdfExporter : BaikaPro.Application.Operations.IMailReadingPdfExporter
    {
        /// <summary>
        /// No file is written. The result carries an empty path, three zeros, the current time and
        /// a message saying no exporter is registered.
        /// </summary>
        public BaikaPro.Application.Operations.MailReadingPdfResult Export(BaikaPro.Application.Operations.MailReadingPdfRequest request)
            => new(string.Empty, 0, 0, 0, DateTimeOffset.Now, "メール鑑定PDFのエクスポータが登録されていません。");
    }

    private sealed class NullReportLayoutStore : BaikaPro.Application.Operations.IReportLayoutStore
    {
        /// <summary>
        /// A null result means no saved layout exists, every time.
        /// </summary>
        public BaikaPro.Application.Operations.ReportLayoutSettings? Load() => null;
        public void Save(BaikaPro.Application.Operations.ReportLayoutSettings settings) { }
    }

    /// <summary>
    /// Matches each run of non-digits, so splitting "3, 5 8" yields "3", "5" and "8". Input that
    /// starts with a separator gives an empty first element.
    /// </summary>
    private static readonly Regex NumberSplit = new(@"[^\d]+", RegexOptions.Compiled);

    /// <summary>
    /// A rule-set switch updates the displayed name, then rebuilds the master rows, then recomputes
    /// the chart and refreshes the fortune cycles, in that order.
    /// </summary>
    partial void OnSelectedRuleSetIdChanged(string value)
    {
        OnPropertyChanged(nameof(SelectedRuleSetName));
        RebuildMasterRows();
        RecomputeChart();
        RefreshFortuneCycles();
    }

    partial void OnSelectedScreenChanged(AppScreen value)
    {
        // Setting SelectedScreen inside its own change hook runs this handler again with
        // Activation, which passes the lock check. The early return skips the title and navigation
        // sync for the rejected screen.
        if (IsLocked && value != AppScreen.Activation)
        {
            SelectedScreen = AppScreen.Activation;
            return;
        }
        // A screen the policy rejects is replaced by Dashboard, which then goes through both
        // checks again on re-entry.
        if (!AppScreenPolicy.IsAllowed(value))
        {
            SelectedScreen = AppScreen.Dashboard;
            return;
        }
        OnPropertyChanged(nameof(CurrentScreenTitle));
        SyncNavSelection();
        if (value is AppScreen.LiveCockpit)
        {
            SyncCockpit();
        }
    }

    partial void OnSelectedNavItemChanged(NavItem? value)
    {
        // The _isSyncingNav flag marks selection changes made while syncing from the screen side,
        // so they are not written back into SelectedScreen. A null selection leaves the screen as
        // it is.
        if (_isSyncingNav || value is null)
        {
            return;
        }
        SelectedScreen = value.Screen;
    }

    partial void OnSelectedCustomerChanged(CustomerListItem? value)
    {
        OnPropertyChanged(nameof(CanDeleteSelectedCustomer));
        DeleteSelectedCustomerCommand.NotifyCanExecuteChanged();
        // In trial mode the intake fields are not overwritten from the customer. Reading history
        // is refreshed in every case, including when no customer is selected.
        if (value is not null && !IsTrial)
        {
            // Each of the four assignments below fires RecomputeChart through its own change hook.
            // The flag is raised around them and cleared in finally even if a step throws, and one
            // recompute follows.
            _suppressRecompute = true;
            try
            {
                IntakeDisplayName = value.DisplayName;
                // For example, 5 April 1990 becomes "1990/04/05". A missing birth time becomes an
                // empty string.
                IntakeBirthDateText = value.BirthDate.ToString("yyyy/MM/dd");
                IntakeBirthTimeText = value.BirthTime?.ToString("HH:mm") ?? "";
                IntakeGenderText = value.GenderLabel;
            }
            finally
            {
                _suppressRecompute = false;
            }
            RecomputeChart();
            RefreshFortuneCycles();
        }
        RefreshReadingHistory();
    }

    /// <summary>
    /// A year change refreshes both the yearly and monthly fortunes, while a month change refreshes
    /// only the daily ones.
    /// </summary>
    partial void OnFortuneYearChanged(int value) => RefreshYearAndMonthlyFortunes();

    partial void OnFortuneMonthChanged(int value) => RefreshDailyFortunes();

    partial void OnIntakeDisplayNameChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeBirthTimeTextChanged(string value) => RecomputeChart();

    partial void OnIntakeGenderTextChanged(string value) => RecomputeChart();

    partial void OnIntakeQuestionChanged(string value) => RecomputeChart();

    partial void OnSelectedCastMethodLabelChanged(string value)
    {
        // Tells the view which input panels apply to the new cast method before the chart is
        // recomputed.
        OnPropertyChanged(nameof(CastMethodHint));
        OnPropertyChanged(nameof(UsesNumbersInput));
        OnPropertyChanged(nameof(UsesTextInput));
        OnPropertyChanged(nameof(UsesDirectionInput));
        OnPropertyChanged(nameof(UsesHourBranchOption));
        RecomputeChart();
    }

    /// <summary>
    /// Toggling "use now" only changes whether the cast moment can be edited. It does not recompute
    /// the chart.
    /// </summary>
    partial void OnIntakeUseNowChanged(bool value) => OnPropertyChanged(nameof(IsCastMomentEditable));

    partial void OnIntakeCastDateTextChanged(string value) => RecomputeChart();

    partial void OnIntakeCastTimeTextChanged(string value) => RecomputeChart();

    partial void OnCastNumbersTextChanged(string value) => RecomputeChart();

    partial void OnCastTextChanged(string value) => RecomputeChart();

    partial void OnCastDirectionTextChanged(string value) => RecomputeChart();

    partial void OnCastDirectionLowerTextChanged(string value) => RecomputeChart();

    partial void OnCastIncludeHourBranchChanged(bool value) => RecomputeChart();

    partial void OnNewNoteKindChanged(string value)
    {
        NewNoteObservationOptions = MasterCatalog.ObservationsOf(_master, value);
    }

    partial void OnWanwuQueryChanged(string value)
    {
        var rows = MasterCatalog.SearchWanwu(_master, value);
        // The results collection is cleared and refilled rather than replaced, so any view bound
        // to it keeps the same instance.
        WanwuResults.Clear();
        foreach (var row in rows)
        {
            WanwuResults.Add(row);
        }
        // A blank query shows a usage hint. Otherwise the trimmed query is echoed with either the
        // match count or a not-found message.
        WanwuSummary = string.IsNullOrWhiteSpace(value)
            ? "卦（震・木・雷など）からも、類象（犬・長男・東など）からも引けます。"
            : rows.Count == 0
                ? $"「{value.Trim()}」に当たる類象は見つかりませんでした。"
                : $"「{value.Trim()}」に当たる類象 {rows.Count} 件";
    }

    partial void OnTimingToolElementChanged(string value) => RefreshTimingToolRows();

    partial void OnGlossaryFilterChanged(string value)
    {
        GlossaryRows = MasterCatalog.FilterGlossary(GlossaryAll, value);
    }

    /// <summary>
    /// A flat record in which RecordedAt is kept as text rather than as a date value.
    /// </summary>
    private sealed record ExternalNoteDto(string Id, string RecordedAt, string ReadingSummary,
        string Kind, string Observation, string Memo, string Outcome, bool UseInReading);
}
