/*
 * Enumerates four display themes, numbered from zero in declaration order.
 */
namespace BaikaPro.Presentation.ViewModels;

/// <summary>
/// 表示テーマ。
/// </summary>
public enum PresentationTheme
{
    ThreeHexagrams = 0,
    TiYong,
    ThisYear,
    ThisMonth
}
