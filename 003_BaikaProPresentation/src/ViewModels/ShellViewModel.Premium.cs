/*
 * Adds the premium-edition layer to the shell: extra navigation entries, extra PDF design themes,
 * and the child view models for the live cockpit, mail reading pack and presentation mode.
 * SyncCockpit and RefreshOfficeScreens push the reading on display and the cached lifetime fortune
 * into those screens. RecordCastHistory and BuildPremiumChapterLines add a history entry and
 * report chapters when a reading is generated. Every premium path checks AppEdition.IsPremium and
 * falls back to an empty or no-op result in the standard edition.
 */
using BaikaPro.Application.Compatibility;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Core.Domain;
using BaikaPro.Presentation.Models;
using BaikaPro.Rulesets;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using FortuneKit.Application.Operations;
using FortuneKit.Application.Practice;
using FortuneKit.Diagnostics;
using FortuneKit.Licensing;
using FortuneKit.Presentation.ViewModels;

namespace BaikaPro.Presentation.ViewModels;

public partial class ShellViewModel : FortuneKit.Presentation.ViewModels.FortuneShellViewModelBase
{
    public ReportStudioViewModel ReportStudio { get; private set; } = null!;

    public bool IsPremiumEdition => BaikaPro.Presentation.Navigation.AppEdition.IsPremium;

    public string SidebarEditionLabel =>
        BaikaPro.Presentation.Navigation.AppEdition.IsPremium
            ? "Professional Premium Edition"
            : "Professional Edition";

    /// <summary>
    /// The standard edition gets no extra entries; the premium list is fixed in this order, and
    /// only the cockpit and mail pack entries carry a symbol.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<BaikaPro.Presentation.Navigation.NavItem> PremiumNavItems() =>
        BaikaPro.Presentation.Navigation.AppEdition.IsPremium
            ? new[]
            {
                new BaikaPro.Presentation.Navigation.NavItem(
                    BaikaPro.Presentation.Navigation.AppScreen.ReportStudio,
                    "鑑定書スタジオ", ""),
                new BaikaPro.Presentation.Navigation.NavItem(
                    BaikaPro.Presentation.Navigation.AppScreen.LibraryViewer,
                    "解説文庫", ""),
            new BaikaPro.Presentation.Navigation.NavItem(
                    BaikaPro.Presentation.Navigation.AppScreen.LiveCockpit,
                    "ライブ鑑定コックピット", "♛"),
            new BaikaPro.Presentation.Navigation.NavItem(
                    BaikaPro.Presentation.Navigation.AppScreen.MailReadingPack,
                    "メール鑑定パック", "✉"),
                new BaikaPro.Presentation.Navigation.NavItem(
                    BaikaPro.Presentation.Navigation.AppScreen.PresentationMode,
                    "プレゼンモード", "")
            }
            : System.Array.Empty<BaikaPro.Presentation.Navigation.NavItem>();

    /// <summary>ライブ鑑定コックピット（製品版）。</summary>
    public LiveCockpitViewModel LiveCockpit { get; private set; } = null!;

    /// <summary>表示中の鑑定をコックピットと各画面へ同期する。</summary>
    private void SyncCockpit()
    {
        // In the standard edition only the office screens are refreshed, with an empty customer
        // id, and they receive a null reading and so show nothing.
        if (!BaikaPro.Presentation.Navigation.AppEdition.IsPremium)
        {
            RefreshOfficeScreens("");
            return;
        }
        // The cockpit narration uses the edited reading text and falls back to the preview when
        // the editor is blank.
        var narration = string.IsNullOrWhiteSpace(ReadingEditorText)
            ? PreviewText : ReadingEditorText;
        // The customer id comes from the last generated reading first, then from the selected
        // customer, and is otherwise empty.
        var customerId = _lastDocument?.Subject.CustomerId ?? SelectedCustomer?.CustomerId ?? "";
        LiveCockpit.SetContext(_lastDocument, _lifeDocument, _lifeSubject, customerId,
            narration, CurrentSelectedProfile());
        RefreshOfficeScreens(customerId);
    }

    /// <summary>メール鑑定パック（製品版）。</summary>
    public MailReadingPackViewModel MailReadingPack { get; private set; } = null!;

    /// <summary>プレゼンモード（製品版）。</summary>
    public PresentationModeViewModel Presentation { get; private set; } = null!;

    /// <summary>PDF の意匠候補（製品版は青磁・紅梅を追加）。</summary>
    public System.Collections.Generic.IReadOnlyList<ReportDesignThemeInfo> PdfDesignThemeOptions =>
        BaikaPro.Presentation.Navigation.AppEdition.IsPremium
            ? base.DesignThemeOptions.Concat(new[]
            {
                new ReportDesignThemeInfo("koubai", "紅梅（プレミアム限定）"),
                new ReportDesignThemeInfo("seiji", "青磁（プレミアム限定）")
            }).ToList()
            : base.DesignThemeOptions;

    /// <summary>表示中の鑑定をメール鑑定パックとプレゼンモードへ渡す（標準版では空にする）。</summary>
    private void RefreshOfficeScreens(string customerId)
    {
        // Returns quietly while the child view models are still unassigned, so calls made during
        // setup do nothing.
        if (MailReadingPack is null || Presentation is null)
            return;
        // Outside premium the document is null, and then the lifetime document, subject and
        // customer id are withheld too.
        var doc = BaikaPro.Presentation.Navigation.AppEdition.IsPremium ? _lastDocument : null;
        MailReadingPack.SetReading(doc, doc is null ? "" : customerId);
        Presentation.SetContext(doc,
            doc is null ? null : _lifeDocument,
            doc is null ? null : _lifeSubject,
            CurrentSelectedProfile());
    }

    [RelayCommand]
    private void OpenPresentationMode()
    {
        // Keeps the standard edition from reaching the presentation screen through this command.
        if (!BaikaPro.Presentation.Navigation.AppEdition.IsPremium)
            return;
        SelectedScreen = BaikaPro.Presentation.Navigation.AppScreen.PresentationMode;
    }

    [RelayCommand]
    private void ExitPresentationMode()
    {
        // Leaving presentation mode always lands on the cockpit, whichever screen was open before.
        SelectedScreen = BaikaPro.Presentation.Navigation.AppScreen.LiveCockpit;
    }

    /// <summary>鑑定書生成のたびに卦の履歴へ自動記録する（製品版。失敗しても鑑定は止めない）。</summary>
    private void RecordCastHistory(BaikaReadingDocument document)
    {
        if (!BaikaPro.Presentation.Navigation.AppEdition.IsPremium)
            return;
        // A reading without a customer id has no key to be filed under, so no history entry is
        // written.
        if (string.IsNullOrWhiteSpace(document.Subject.CustomerId))
            return;
        try
        {
            _castHistoryStore.Append(document.Subject.CustomerId,
                BaikaDiffBuilder.ToEntry(document.Subject.CustomerId, document));
        }
        catch
        {
            // 履歴保存の失敗は鑑定本体へ影響させない。
        }
    }

    /// <summary>
    /// 鑑定書生成時に加える製品版の章の行（標準版は空）。
    /// 生年月日があれば人生体用カーブも渡す。
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<FortuneKit.Application.Operations.ReadingLineDto>
        BuildPremiumChapterLines(BaikaReadingDocument doc, ReadingSubject subject,
            BaikaProfile profile)
    {
        // The standard edition adds no chapters.
        if (!BaikaPro.Presentation.Navigation.AppEdition.IsPremium)
            return System.Array.Empty<FortuneKit.Application.Operations.ReadingLineDto>();
        IReadOnlyList<BaikaCurvePoint>? curve = null;
        var egoBirth = subject.BirthDate;
        if (egoBirth.HasValue)
        {
            // The lifetime reading is recomposed here instead of being taken from the
            // fortune-panel cache, with the same noon default when the birth time is missing or
            // unparsable.
            TimeOnly? time = System.TimeOnly.TryParse(IntakeBirthTimeText, out var t) ? t : null;
            try
            {
                var life = _readingComposer.ComposeLife(
                    subject, egoBirth.Value.ToDateTime(time ?? new TimeOnly(12, 0)),
                    time.HasValue, profile);
                // Any failure leaves the curve null and the chapters are still built without it; a
                // subject without a birth date also passes a null curve.
                curve = BaikaLifetimeCurve.Compute(
                    _readingComposer, subject, life.Reading, egoBirth.Value.Year, profile);
            }
            catch { curve = null; }
        }
        return BaikaPremiumChapterLines.Build(doc, _master, _text, curve);
    }
}
