/*
 * Holds the state of the mail reading pack tab. SetReading receives a reading and a customer id.
 * GenerateDraft turns the reading's narrative text into a draft sized to the chosen length.
 * ExportPdf combines the edited draft with the three filled templates into one PDF request.
 * SetReading and every command first check AppEdition.IsPremium; outside premium no reading is
 * kept and the commands only set a message. The draft is cleared whenever the customer id or
 * subject key changes, so an export always needs a fresh GenerateDraft for the current subject.
 */
using System.Collections.Generic;
using BaikaPro.Application.Operations;
using BaikaPro.Application.Readings;
using BaikaPro.Presentation.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using FortuneKit.Application.Operations;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// メール鑑定パックタブの ViewModel。鑑定結果を MailDraftBuilder.Build でメール本文のドラフトに整形し、
/// 編集可能な文面と、{customerName} プレースホルダを含む三つの定型文（挨拶・結び・末尾の注記）を
/// IMailReadingPdfExporter 経由で PDF に書き出す。
/// メール鑑定パックはプロプレミアム版限定（`AppEdition.IsPremium` ゲート）。
/// </summary>
public sealed partial class MailReadingPackViewModel : ObservableObject
{
    public const string PremiumOnlyMessage = "メール鑑定パックはプロプレミアム版限定の機能です。";

    private readonly IMailTemplateStore _templateStore;
    private readonly IMailReadingPdfExporter _pdfExporter;
    private readonly IPractitionerProfileStore _profileStore;
    private BaikaReadingDocument? _document;
    private string _customerId = "";
    private string _subjectKey = "";

    public MailReadingPackViewModel(
        IMailTemplateStore templateStore,
        IMailReadingPdfExporter pdfExporter,
        IPractitionerProfileStore profileStore)
    {
        _templateStore = templateStore;
        _pdfExporter = pdfExporter;
        _profileStore = profileStore;
        // Outside premium the store is never read, and the built-in defaults fill the three
        // templates so the editor still shows text.
        var templates = AppEdition.IsPremium ? _templateStore.Load() : MailTemplateSet.Default;
        _greetingTemplate = templates.Greeting;
        _closingTemplate = templates.Closing;
        _disclaimerTemplate = templates.Disclaimer;
    }

    [ObservableProperty]
    private string _selectedCategoryId = MailDraftBuilder.Categories[0].Id;

    [ObservableProperty]
    private int _targetChars = 1600;

    [ObservableProperty]
    private string _addressee = "";

    [ObservableProperty]
    private string _draftText = "";

    [ObservableProperty]
    private int _charCount;

    [ObservableProperty]
    private string _status = "対象者を選び、鑑定を実行してから「ドラフトを生成」を押してください。";

    [ObservableProperty]
    private string _greetingTemplate;

    [ObservableProperty]
    private string _closingTemplate;

    [ObservableProperty]
    private string _disclaimerTemplate;

    /// <summary>
    /// Starts null because the constructor leaves it unset, and it only gets text once
    /// SaveTemplates runs.
    /// </summary>
    [ObservableProperty]
    private string _templateStatus;

    /// <summary>
    /// Remembers the last name SetReading wrote into Addressee, so an Addressee still equal to it
    /// counts as not edited by the user.
    /// </summary>
    private string _autoFilledAddressee = "";

    public IReadOnlyList<MailDraftBuilder.CategoryOption> Categories => MailDraftBuilder.Categories;

    public IReadOnlyList<int> TargetCharOptions { get; } = [800, 1200, 1600, 2000, 2500, 3000];

    public bool HasReading => _document is not null;

    /// <summary>鑑定結果と customerId を受け取る。</summary>
    public void SetReading(BaikaReadingDocument? document, string customerId)
    {
        if (!AppEdition.IsPremium)
        {
            _document = null;
            _customerId = "";
            _subjectKey = "";
            OnPropertyChanged(nameof(HasReading));
            return;
        }
        _document = document;
        var subjectKey = document?.SubjectKey ?? "";
        // Both keys are compared ordinally, and a null document maps to an empty subject key, so
        // clearing a reading that was set also clears the draft.
        if (!string.Equals(_customerId, customerId, System.StringComparison.Ordinal)
            || !string.Equals(_subjectKey, subjectKey, System.StringComparison.Ordinal))
        {
            // The notice appears only when a draft existed; otherwise Status keeps its previous
            // text.
            if (!string.IsNullOrEmpty(DraftText))
            {
                Status = "対象者が切り替わりました。「ドラフトを生成」を押してから出力してください。";
            }
            DraftText = "";
            CharCount = 0;
        }
        _customerId = customerId;
        _subjectKey = subjectKey;
        OnPropertyChanged(nameof(HasReading));
        if (document is null)
        {
            return;
        }

        // 名宛人は対象者名を初期値とし、利用者が変更していなければ対象者の切り替えに追従させる。
        if (string.IsNullOrWhiteSpace(Addressee) || string.Equals(Addressee, _autoFilledAddressee, System.StringComparison.Ordinal))
        {
            Addressee = document.Subject.DisplayName;
            _autoFilledAddressee = document.Subject.DisplayName;
        }
    }

    [RelayCommand]
    private void GenerateDraft()
    {
        if (!AppEdition.IsPremium) { Status = PremiumOnlyMessage; return; }
        if (_document is null)
        {
            Status = "鑑定実行後にドラフトを生成できます。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        try
        {
            var source = ShellViewModel.BuildNarrativeText(_document, includeDeepReadings: true);
            var result = MailDraftBuilder.Build(source, category.Id, TargetChars);
            DraftText = result.Text;
            CharCount = result.CharCount;
            // The bounds come from the builder's result; a draft outside them is still kept, and
            // only the wording of the status changes.
            var inRange = result.CharCount >= result.LowerBound && result.CharCount <= result.UpperBound;
            Status = $"「{category.Label}」のドラフトを生成しました（本文 {result.CharCount}字・目標 {TargetChars}字の{(inRange ? "範囲内" : "範囲外")}・節 {result.UsedHeadings.Count}件）。";
        }
        catch (System.Exception ex)
        {
            // On failure DraftText and CharCount keep the previous draft's values.
            Status = "ドラフトの生成に失敗しました: " + ex.Message;
        }
    }

    /// <summary>
    /// 編集した定型文（挨拶・結び・末尾の注記）を保存する。
    /// 保存した定型文は次回以降の起動時に初期値として読み込まれる。
    /// </summary>
    [RelayCommand]
    private void SaveTemplates()
    {
        if (!AppEdition.IsPremium) { TemplateStatus = PremiumOnlyMessage; return; }
        _templateStore.Save(new MailTemplateSet(GreetingTemplate, ClosingTemplate, DisclaimerTemplate));
        TemplateStatus = "定型文テンプレートを保存しました。次回以降のドラフト生成から使えます。";
    }

    [RelayCommand]
    private void ExportPdf()
    {
        if (!AppEdition.IsPremium) { Status = PremiumOnlyMessage; return; }
        if (string.IsNullOrWhiteSpace(DraftText))
        {
            Status = "先に「ドラフトを生成」してください。";
            return;
        }

        var category = MailDraftBuilder.ResolveCategory(SelectedCategoryId);
        // A blank addressee falls back to the subject's display name, and with no reading to a
        // fixed generic name; a typed name is trimmed.
        var name = !string.IsNullOrWhiteSpace(Addressee) ? Addressee.Trim() : (_document?.Subject.DisplayName ?? "お客様");

        // Only {customerName} and {category} are substituted, and a null template becomes empty
        // text.
        string Fill(string template) => (template ?? "").Replace("{customerName}", name).Replace("{category}", category.Label);

        try
        {
            // The export root is a fixed subfolder under the user's Documents folder.
            var outputRoot = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments),
                "BaikaPro", "Exports", "メール鑑定パック");
            // The practitioner profile is read again on every export rather than cached.
            var profile = _profileStore.Load();
            var request = new MailReadingPdfRequest(
                CustomerName: name,
                CategoryLabel: category.Label,
                TargetChars: TargetChars,
                DraftBody: DraftText,
                Greeting: Fill(GreetingTemplate),
                Closing: Fill(ClosingTemplate),
                Disclaimer: Fill(DisclaimerTemplate),
                OutputDirectory: outputRoot,
                Profile: profile);
            var result = _pdfExporter.Export(request);
            // The exporter's message and the output path are shown on two lines.
            Status = result.Message + "\n" + result.OutputPath;
        }
        catch (System.Exception ex)
        {
            Status = "PDF作成でエラーが発生しました: " + ex.Message;
        }
    }
}
