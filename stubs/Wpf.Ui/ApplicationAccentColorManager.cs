/*
 * Stand-in for the accent-colour part of the WPF-UI package, which the package registry does not
 * serve: only the members the app calls. Apply writes the accent colour and three shades of it,
 * with a brush for each, into the application's resources, where styles pick them up by key.
 */
using System.Windows;
using System.Windows.Media;

namespace Wpf.Ui.Appearance;

/// <summary>The theme the accent shades are made for.</summary>
public enum ApplicationTheme
{
    Light,
    Dark,
}

/// <summary>Writes the accent colour resources of the running application.</summary>
public static class ApplicationAccentColorManager
{
    /// <summary>
    /// Stores SystemAccentColor and its Primary, Secondary and Tertiary shades (darker on a light
    /// theme, lighter on a dark one), each also as a frozen brush named with a Brush suffix.
    /// </summary>
    public static void Apply(Color systemAccent, ApplicationTheme applicationTheme)
    {
        var resources = System.Windows.Application.Current?.Resources;
        if (resources is null) return;
        var toward = applicationTheme == ApplicationTheme.Dark ? Colors.White : Colors.Black;
        Set(resources, "SystemAccentColor", systemAccent);
        Set(resources, "SystemAccentColorPrimary", Mix(systemAccent, toward, 0.15));
        Set(resources, "SystemAccentColorSecondary", Mix(systemAccent, toward, 0.30));
        Set(resources, "SystemAccentColorTertiary", Mix(systemAccent, toward, 0.45));
    }

    private static void Set(ResourceDictionary resources, string key, Color color)
    {
        resources[key] = color;
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        resources[key + "Brush"] = brush;
    }

    private static Color Mix(Color a, Color b, double t) => Color.FromArgb(a.A,
        (byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t));
}
