/*
 * Decides which screens this edition may show: the premium-only screens are refused outside the
 * premium edition, and the shell sends such a request to the dashboard instead.
 */
namespace BaikaPro.Presentation.Navigation;

/// <summary>
/// エディションごとの画面の可否。
/// </summary>
public static class AppScreenPolicy
{
    /// <summary>プロプレミアム版だけが表示する画面。</summary>
    public static IReadOnlySet<AppScreen> PremiumOnlyScreens { get; } = new HashSet<AppScreen>
    {
        AppScreen.ReportStudio,
        AppScreen.LibraryViewer,
        AppScreen.LiveCockpit,
        AppScreen.MailReadingPack,
        AppScreen.PresentationMode,
    };

    /// <summary>この配布物でその画面を表示してよいか。</summary>
    public static bool IsAllowed(AppScreen screen) =>
        AppEdition.IsPremium || !PremiumOnlyScreens.Contains(screen);
}
