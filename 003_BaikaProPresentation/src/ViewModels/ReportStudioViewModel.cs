/*
 * Builds two editable chapter lists, one per report type, each framed by a fixed cover entry at
 * the start and a fixed closing entry at the end. The constructor fills both lists once, merging
 * the catalog with a saved layout that is read only in the premium edition. The move commands act
 * on whichever list SelectedTargetIndex makes active. Save writes both lists back without the
 * fixed entries, which Populate always re-creates.
 */
using System.Collections.ObjectModel;
using BaikaPro.Application.Operations;
using BaikaPro.Presentation.Navigation;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace BaikaPro.Presentation.ViewModels;

public sealed partial class ReportStudioViewModel : ObservableObject
{
    private const string CoverKey = "__cover__";
    private const string ClosingKey = "__closing__";

    private readonly IReportLayoutStore _store;

    /// <summary>
    /// Index 0 selects the standard list and any other value selects the lifetime list; the extra
    /// notifications make bindings re-read the derived properties.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsStandardTarget))]
    [NotifyPropertyChangedFor(nameof(ActiveChapters))]
    [NotifyPropertyChangedFor(nameof(ActiveTargetLabel))]
    private int _selectedTargetIndex;

    [ObservableProperty]
    private string _customChapterTitle = "";

    [ObservableProperty]
    private string _customChapterBody = "";

    [ObservableProperty]
    private string? _statusMessage;

    public ReportStudioViewModel(IReportLayoutStore store)
    {
        _store = store;
        StandardChapters = new ObservableCollection<ReportChapterItem>();
        LifetimeChapters = new ObservableCollection<ReportChapterItem>();
        Load();
    }

    public ObservableCollection<ReportChapterItem> StandardChapters { get; }

    public ObservableCollection<ReportChapterItem> LifetimeChapters { get; }

    public bool IsStandardTarget => SelectedTargetIndex == 0;

    public ObservableCollection<ReportChapterItem> ActiveChapters =>
        IsStandardTarget ? StandardChapters : LifetimeChapters;

    public string ActiveTargetLabel => IsStandardTarget ? "標準版鑑定書" : "一生鑑定書";

    private void Load()
    {
        // Outside premium the saved layout is ignored, so both lists use catalog order with every
        // chapter on and the custom chapter text is empty.
        var saved = AppEdition.IsPremium ? _store.Load() : null;
        Populate(StandardChapters, ReportLayoutCatalog.StandardChapters, saved?.StandardChapters);
        Populate(LifetimeChapters, ReportLayoutCatalog.LifetimeChapters, saved?.LifetimeChapters);
        CustomChapterTitle = saved?.CustomChapterTitle ?? "";
        CustomChapterBody = saved?.CustomChapterBody ?? "";
    }

    private static void Populate(
        ObservableCollection<ReportChapterItem> target,
        IReadOnlyList<ReportChapterInfo> catalog,
        IReadOnlyList<ReportChapterSetting>? saved)
    {
        target.Clear();
        target.Add(new ReportChapterItem(CoverKey, "表紙", "商品名・お客様名・作成日（常に先頭・無効化不可）", true, isFixed: true));

        var ordered = new List<string>();
        var enabledMap = new Dictionary<string, bool>();
        // Saved order wins, but duplicate keys and keys missing from the catalog are skipped, so
        // saved settings can reorder chapters but never add them.
        if (saved is not null && saved.Count > 0)
        {
            foreach (var setting in saved)
            {
                if (ordered.Contains(setting.Key) || catalog.All(c => c.Key != setting.Key))
                {
                    continue;
                }
                ordered.Add(setting.Key);
                enabledMap[setting.Key] = setting.Enabled;
            }
        }

        // Catalog chapters absent from the saved list follow in catalog order and start enabled,
        // since enabledMap has no entry for them. Example: catalog A, B, C with saved C off, X, A
        // on gives cover, C off, A on, B on, closing.
        foreach (var key in catalog.Select(c => c.Key))
        {
            if (!ordered.Contains(key))
            {
                ordered.Add(key);
            }
        }

        foreach (var key in ordered)
        {
            var info = catalog.First(c => c.Key == key);
            var enabled = !enabledMap.TryGetValue(key, out var isEnabled) || isEnabled;
            target.Add(new ReportChapterItem(key, info.DisplayName, info.Description, enabled, isFixed: false));
        }

        target.Add(new ReportChapterItem(ClosingKey, "結び・免責", "免責文を含む結びのページ（常に末尾・無効化不可）", true, isFixed: true));
    }

    [RelayCommand]
    private void MoveChapterUp(ReportChapterItem? item) => Move(item, -1);

    [RelayCommand]
    private void MoveChapterDown(ReportChapterItem? item) => Move(item, 1);

    private void Move(ReportChapterItem? item, int delta)
    {
        if (item is null || item.IsFixed)
        {
            return;
        }

        var chapters = ActiveChapters;
        // An item that is not in the active list, such as one from the other report type, is
        // ignored.
        var index = chapters.IndexOf(item);
        if (index < 0)
        {
            return;
        }

        // With cover, A, B, C, closing (Count 5), moving A up gives target 0 and moving C down
        // gives target 4, and both are rejected.
        var target = index + delta;
        // 固定ページより上には行かせない。index 0 は表紙、末尾は結び。
        if (target <= 0 || target >= chapters.Count - 1)
        {
            return;
        }
        chapters.Move(index, target);
    }

    [RelayCommand]
    private void Save()
    {
        // プレミアム版限定の機能。
        if (!AppEdition.IsPremium)
        {
            StatusMessage = "鑑定書スタジオはプロプレミアム版限定の機能です。";
            return;
        }
        // Null text becomes empty and surrounding whitespace is trimmed before storing.
        var layout = new ReportLayoutSettings(
            ToSettings(StandardChapters),
            ToSettings(LifetimeChapters),
            (CustomChapterTitle ?? "").Trim(),
            (CustomChapterBody ?? "").Trim());
        _store.Save(layout);
        StatusMessage = "鑑定書スタジオの設定を保存しました。次回のPDF出力から反映されます。";
    }

    /// <summary>
    /// Only key, order and on/off state are stored; names and descriptions come from the catalog on
    /// load.
    /// </summary>
    private static IReadOnlyList<ReportChapterSetting> ToSettings(ObservableCollection<ReportChapterItem> items) =>
        items.Where(i => !i.IsFixed)
            .Select(i => new ReportChapterSetting(i.Key, i.IsEnabled))
            .ToList();
}
