/*
 * Builds a PNG file name from a card's template, date, size and colour theme.
 */
namespace BaikaPro.Application.Operations;

public static class SnsCardFileNaming
{
    public static string BuildFileName(
        SnsCardTemplateKind template,
        DateOnly date,
        SnsCardSizeKind size,
        SnsCardColorThemeKind colorTheme)
    {
        // Unlisted template values fall back to today-cast.
        var templateText = template switch
        {
            SnsCardTemplateKind.TiYong => "ti-yong",
            SnsCardTemplateKind.TrigramImage => "trigram-image",
            _ => "today-cast",
        };
        // Any size but Portrait is named square.
        var sizeText = size == SnsCardSizeKind.Portrait ? "portrait" : "square";
        // Unlisted themes become white.
        var themeText = colorTheme switch
        {
            SnsCardColorThemeKind.Sumi => "sumi",
            SnsCardColorThemeKind.Kinari => "kinari",
            _ => "white",
        };
        // For example, TiYong, Portrait and Sumi give sns_ti-yong_<yyyyMMdd>_portrait_sumi.png.
        return $"sns_{templateText}_{date:yyyyMMdd}_{sizeText}_{themeText}.png";
    }
}
