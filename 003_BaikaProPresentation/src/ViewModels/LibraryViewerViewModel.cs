/*
 * Holds the browse state of the reading dictionary. All entries are loaded once, and the list is
 * empty outside the premium edition. The category list starts with an "all" item. Entries is
 * refiltered whenever the category, the search text or the related-only flag changes. SetDocument
 * supplies the set of entries related to the current chart and reruns the filter. Filters combine
 * so that an entry must pass every active one. The selected entry is kept while it remains
 * visible; otherwise the selection moves to the first hit.
 */
using System.Collections.ObjectModel;
using BaikaPro.Application.Readings;
using BaikaPro.Presentation.Navigation;
using BaikaPro.Text.Library;
using CommunityToolkit.Mvvm.ComponentModel;

namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// カテゴリの表示行（<see cref="Name"/> は <c>PremiumReadingEntry.Category</c> と同一文字列）。
/// </summary>
/// <param name="Name">カテゴリ名。</param>
/// <param name="DisplayName">表示名。</param>
/// <param name="Count">項目数。</param>
public sealed record LibraryCategoryItem(string Name, string DisplayName, int Count);

/// <summary>
/// 占断辞典（マニュアル）の表示状態。<see cref="PremiumReadingLibrary.AllEntries"/> の閲覧専用。
/// </summary>
public sealed partial class LibraryViewerViewModel : ObservableObject
{
    /// <summary>「すべて」を表すカテゴリ鍵。</summary>
    public const string AllCategoryKey = "__ALL__";

    /// <summary>
    /// Fixes the table-of-contents order. Names must match entry Category strings exactly, or that
    /// category sorts after all listed ones.
    /// </summary>
    private static readonly string[] CategoryOrder =
    [
        "六十四卦×役割",
        "八卦×役割",
        "体用5型×テーマ",
        "互卦・変卦の読み筋",
        "旺衰×八卦",
        "八卦×人生領域",
        "起卦法",
        "十応×体の関係",
        "相性5型×テーマ",
    ];

    private readonly IReadOnlyList<PremiumReadingEntry> _allEntries;
    /// <summary>
    /// Null when there is no chart or the edition is not premium. Membership uses the entry type's
    /// default equality.
    /// </summary>
    private HashSet<PremiumReadingEntry>? _relatedEntries;

    /// <summary>辞典を引く。（収録は <see cref="AppEdition.IsPremium"/> が真のときのみ。）</summary>
    public LibraryViewerViewModel()
    {
        // With an empty list, both counts are zero and the category list holds only the "all"
        // item.
        _allEntries = AppEdition.IsPremium
            ? PremiumReadingLibrary.AllEntries().ToList()
            : [];
        TotalCount = _allEntries.Count;
        // Counts UTF-16 code units of each body, not visible characters.
        TotalCharCount = _allEntries.Sum(e => e.Body.Length);
        HeaderStats = $"収録：全{TotalCount}本・{TotalCharCount:N0}字";

        var items = new List<LibraryCategoryItem>
        {
            new(AllCategoryKey, "すべて", TotalCount),
        };

        // CategoryIndex で並べ、GroupBy の出現順に寄らず目次順に固定する。
        items.AddRange(_allEntries
            .GroupBy(e => e.Category, StringComparer.Ordinal)
            .Select(g => new LibraryCategoryItem(g.Key, g.Key, g.Count()))
            .OrderBy(c => CategoryIndex(c.Name)));

        Categories = items;
        // Must exist before RefreshEntries runs, because the refresh clears and refills it.
        Entries = [];
        // Assigning the field skips the generated change callback, so the refresh runs exactly
        // once, explicitly, below.
        _selectedCategory = Categories[0];

        RefreshEntries();
    }

    /// <summary>辞典の本数。</summary>
    public int TotalCount { get; }

    /// <summary>辞典の総字数。</summary>
    public int TotalCharCount { get; }

    /// <summary>ヘッダに掲げる収録表記。</summary>
    public string HeaderStats { get; }

    /// <summary>カテゴリ列。</summary>
    public IReadOnlyList<LibraryCategoryItem> Categories { get; }

    /// <summary>絞り込み結果。</summary>
    public ObservableCollection<PremiumReadingEntry> Entries { get; }

    /// <summary>表示する卦（無ければ辞典のみ）。</summary>
    public void SetDocument(BaikaReadingDocument? document)
    {
        HasChart = document is not null && AppEdition.IsPremium;
        _relatedEntries = document is null || !AppEdition.IsPremium
            ? null
            : BaikaDeepReadingSelector.RelatedEntries(document.Reading).ToHashSet();
        RelatedCount = _relatedEntries?.Count ?? 0;
        // Clearing the flag when it was true triggers its own refresh through
        // OnRelatedOnlyChanged, and the call below refreshes again.
        if (!HasChart)
        {
            RelatedOnly = false;
        }

        RefreshEntries();
    }

    [ObservableProperty]
    private LibraryCategoryItem? _selectedCategory;

    [ObservableProperty]
    private string _searchText = "";

    [ObservableProperty]
    private PremiumReadingEntry? _selectedEntry;

    [ObservableProperty]
    private bool _hasChart;

    [ObservableProperty]
    private bool _relatedOnly;

    [ObservableProperty]
    private int _relatedCount;

    [ObservableProperty]
    private int _hitCount;

    partial void OnSelectedCategoryChanged(LibraryCategoryItem? value) => RefreshEntries();

    partial void OnSearchTextChanged(string value) => RefreshEntries();

    partial void OnRelatedOnlyChanged(bool value) => RefreshEntries();

    private void RefreshEntries()
    {
        IEnumerable<PremiumReadingEntry> query = _allEntries;
        if (SelectedCategory is not null && SelectedCategory.Name != AllCategoryKey)
        {
            query = query.Where(e => e.Category == SelectedCategory.Name);
        }

        // When the set is null, the flag has no effect even if it is true.
        if (RelatedOnly && _relatedEntries is not null)
        {
            query = query.Where(e => _relatedEntries.Contains(e));
        }

        // Whitespace-only text applies no filter. Matching is case-insensitive ordinal, against
        // the title or the body.
        var keyword = SearchText?.Trim() ?? "";
        if (keyword.Length > 0)
        {
            query = query.Where(e =>
                e.Title.Contains(keyword, StringComparison.OrdinalIgnoreCase) ||
                e.Body.Contains(keyword, StringComparison.OrdinalIgnoreCase));
        }

        // Materialised once so the count, the refill and the selection check all see the same
        // result.
        var list = query.ToList();

        Entries.Clear();
        foreach (var entry in list)
        {
            Entries.Add(entry);
        }

        HitCount = list.Count;

        // Falls back to null when nothing matches. Changing SelectedEntry does not trigger another
        // refresh.
        if (SelectedEntry is null || !list.Contains(SelectedEntry))
        {
            SelectedEntry = list.FirstOrDefault();
        }
    }

    /// <summary>目次順の添え字。（未掲の鍵は末尾。）</summary>
    private static int CategoryIndex(string category)
    {
        var i = Array.IndexOf(CategoryOrder, category);
        // Unlisted categories share int.MaxValue, and OrderBy is stable, so they keep their
        // grouping order at the end.
        return i < 0 ? int.MaxValue : i;
    }
}
