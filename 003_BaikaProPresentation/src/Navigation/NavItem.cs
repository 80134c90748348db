/*
 * One entry of the sidebar: the screen it opens, its title and an optional symbol.
 */
namespace BaikaPro.Presentation.Navigation;

/// <summary>
/// サイドバーの項目。
/// </summary>
public sealed record NavItem(AppScreen Screen, string Title, string Icon = "");
