/*
 * Fixes the edition of this build. It is read once, before any service exists, and does not change
 * while the program runs; this build is the Pro edition, so every premium path stops at its gate.
 */
namespace BaikaPro.Presentation.Navigation;

/// <summary>
/// この配布物のエディション。
/// </summary>
public static class AppEdition
{
    /// <summary>プロプレミアム版の配布かどうか（この配布物は Pro 版なので false）。</summary>
    public static bool IsPremium { get; } = false;

    /// <summary>製品版の表示名。</summary>
    public static string ProductDisplayName { get; } = "梅花心易プロ鑑定ソフト";
}
