/*
 * FortuneKit's look for a WPF app: Apply merges the skin dictionary (colours and keyless control
 * styles, Themes/FortuneSkin.xaml) into the application's resources, so an App.xaml without
 * resources of its own still gets them. IsActive tells the app that the skin is in place.
 */
using System.Windows;

namespace FortuneKit.Wpf;

public static class FortuneSkin
{
    private static readonly Uri SkinUri = new("/FortuneKit.Wpf;component/src/Themes/FortuneSkin.xaml", UriKind.Relative);

    /// <summary>Apply の後、スキンがアプリの資源に入っていれば true。</summary>
    public static bool IsActive { get; private set; }

    /// <summary>スキンの資源辞書をアプリに加える（二度目は何もしない）。</summary>
    public static void Apply(System.Windows.Application app)
    {
        if (IsActive) return;
        app.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = SkinUri });
        IsActive = true;
    }
}
