/*
 * Turns SVG markup (the chart and curve strings the view models build) into an image the views can
 * show: the markup is drawn with Svg.Skia onto a bitmap at twice its size and handed to WPF as a
 * frozen BitmapSource. Empty or unreadable markup gives no image.
 */
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SkiaSharp;
using Svg.Skia;

namespace FortuneKit.Wpf;

/// <summary>SVG文字列を画像に変換する（空なら null）。</summary>
public sealed class SvgImageConverter : IValueConverter
{
    /// <summary>描画倍率（高解像度の画面でもにじまないように）。</summary>
    public float Scale { get; set; } = 2f;

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string markup || string.IsNullOrWhiteSpace(markup)) return null;
        using var svg = new SKSvg();
        var picture = svg.FromSvg(markup);
        if (picture is null || picture.CullRect.Width <= 0 || picture.CullRect.Height <= 0) return null;

        var bounds = picture.CullRect;
        var width = (int)Math.Ceiling(bounds.Width * Scale);
        var height = (int)Math.Ceiling(bounds.Height * Scale);
        using var bitmap = new SKBitmap(new SKImageInfo(width, height, SKColorType.Bgra8888, SKAlphaType.Premul));
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Transparent);
            canvas.Scale(Scale);
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.DrawPicture(picture);
        }

        var dpi = 96.0 * Scale;
        var image = BitmapSource.Create(width, height, dpi, dpi, PixelFormats.Pbgra32, null,
            bitmap.GetPixels(), bitmap.ByteCount, bitmap.RowBytes);
        image.Freeze();
        return image;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        => throw new NotSupportedException();
}
