using BaikaPro.Core.Domain;

namespace BaikaPro.Core.Services;

/// <summary>月支ごとの旺相休囚死。</summary>
public sealed record WangShuaiRow(
    string MonthBranch, string Season,
    FiveElement Wang, FiveElement Xiang, FiveElement Xiu, FiveElement Qiu, FiveElement Si);

/// <summary>万物類象 1行（TrigramName=卦名）。</summary>
public sealed record WanwuEntry(string TrigramName, string Category, IReadOnlyList<string> Items);
