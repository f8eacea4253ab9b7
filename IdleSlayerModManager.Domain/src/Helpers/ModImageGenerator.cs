/*
 * Supplies a picture for a mod: the folder's banner.png when it exists and loads, otherwise a
 * 160×80 placeholder drawn in memory. The placeholder layers four purple gradient fills with
 * jittered directions and colors, then centers the mod name in bold white text, shrinking the font
 * until it fits, so each call yields a slightly different image.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;

namespace IdleSlayerModManager.Domain.Helpers;

public static class ModImageGenerator
{
  private static readonly Random Random = new();

  public static IImage GetModImage(string modPath, string modName)
  {
    var bannerPath = Path.Combine(modPath, "banner.png");
    // Any failure opening or decoding the banner falls back to the placeholder instead of
    // propagating.
    try
    {
      return !File.Exists(bannerPath) ? GeneratePlaceholderImage(modName) : new Bitmap(bannerPath);
    }
    catch
    {
      return GeneratePlaceholderImage(modName);
    }
  }

  private static IImage GeneratePlaceholderImage(string modName)
  {
    var renderTarget = new RenderTargetBitmap(new PixelSize(160, 80));
    using var context = renderTarget.CreateDrawingContext();
    // The brushes run roughly diagonally, horizontally, vertically and anti-diagonally in relative
    // coordinates, with each endpoint nudged up to 0.2 in from an edge or ±0.15 around the center.
    LinearGradientBrush[] gradients =
    [
      CreateGradient(0 + Random.NextDouble() * 0.2, 0 + Random.NextDouble() * 0.2, 1 - Random.NextDouble() * 0.2, 1- Random.NextDouble() * 0.2),
      CreateGradient(0 + Random.NextDouble() * 0.2, 0.5 + (Random.NextDouble() - 0.5) * 0.3, 1 - Random.NextDouble() * 0.2, 0.5 + (Random.NextDouble() - 0.5) * 0.3),
      CreateGradient(0.5 + (Random.NextDouble() - 0.5) * 0.3, 0 + Random.NextDouble() * 0.2, 0.5 + (Random.NextDouble() - 0.5) * 0.3, 1 - Random.NextDouble() * 0.2),
      CreateGradient(1 - Random.NextDouble() * 0.2, 0 + Random.NextDouble() * 0.2, 0 + Random.NextDouble() * 0.2, 1 - Random.NextDouble() * 0.2)
    ];

    foreach (var gradient in gradients)
      context.FillRectangle(gradient, new Rect(0, 0, 160, 80));

    var fontSize = 24f;
    FormattedText text;
    // Starting at 24, the size drops one point per pass until the rendered width is at most 140,
    // leaving at least 10 pixels on each side.
    do
    {
      text = new FormattedText(
        modName,
        CultureInfo.CurrentCulture,
        FlowDirection.LeftToRight,
        new Typeface("Segoe UI", FontStyle.Normal, FontWeight.Bold),
        fontSize,
        Brushes.White);

      if (text.Width > 140)
        fontSize -= 1;
    } while (text.Width > 140);

    var x = (160 - text.Width) / 2;
    var y = (80 - text.Height) / 2;
    context.DrawText(text, new Point(x, y));

    return renderTarget;
  }

  private static LinearGradientBrush CreateGradient(double startX, double startY, double endX, double endY)
  {
    var random = new Random();

    // Randomly vary each channel of a base color
    Color VaryColor(Color baseColor, int maxVariation)
    {
      // Next's upper bound is exclusive, so a variation of 15 shifts a channel by −15 to +14
      // before clamping to 0–255; R 125 becomes 110 to 139.
      return new Color(
        255,
        (byte)Math.Clamp(baseColor.R + random.Next(-maxVariation, maxVariation), 0, 255),
        (byte)Math.Clamp(baseColor.G + random.Next(-maxVariation, maxVariation), 0, 255),
        (byte)Math.Clamp(baseColor.B + random.Next(-maxVariation, maxVariation), 0, 255)
      );
    }

    var initialBaseColor = new Color(255, 125, 95, 225);
    var midpointBaseColor = new Color(255, 145, 41, 204);
    var endingBaseColor = new Color(255, 137, 51, 234);

    var initialColor = VaryColor(initialBaseColor, 15);
    var midpointColor = VaryColor(midpointBaseColor, 10);
    var endingColor = VaryColor(endingBaseColor, 15);

    // Position variation for more dynamic gradients
    var midpoint = 0.3 + (random.NextDouble() - 0.5) * 0.1;
    // Stops fall at 0, about 0.25–0.35 and 0.60–0.70, so the last part of the brush shows the
    // ending color.
    var endpoint = 0.65 + (random.NextDouble() - 0.5) * 0.1;

    return new LinearGradientBrush
    {
      StartPoint = new RelativePoint(startX, startY, RelativeUnit.Relative),
      EndPoint = new RelativePoint(endX, endY, RelativeUnit.Relative),
      GradientStops =
      {
        new GradientStop(initialColor, 0),
        new GradientStop(midpointColor, midpoint),
        new GradientStop(endingColor, endpoint)
      }
    };
  }
}
