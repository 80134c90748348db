using BaikaPro.Application.Readings;
using BaikaPro.Core.Services;

namespace BaikaPro.Application.Operations;

/// <summary>運命暦の月ごと深掘り行。</summary>
public sealed record BaikaMonthlyDeepMonth(
    int LunarMonth,
    string RangeLabel,
    string HexagramLine,
    string TiYongLine,
    string RelationLine,
    string ScoreLine,
    string WangShuaiLine,
    string Balance,
    string FortuneText,
    string? LibraryTitle,
    string? LibraryBody,
    string? ThemeTitle,
    string? ThemeBody);
