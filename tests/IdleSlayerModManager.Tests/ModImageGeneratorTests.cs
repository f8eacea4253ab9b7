/*
 * Checks that GetModImage uses the folder's banner.png at its own size when it loads; otherwise,
 * including when the file is not a valid PNG, it draws a 160 by 80 image from the mod name.
 */
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using IdleSlayerModManager.Domain.Helpers;

namespace IdleSlayerModManager.Tests;

public class ModImageGeneratorTests : DataFolderTest
{
    [AvaloniaFact]
    public void GetModImage_UsesBannerPng_ElseGeneratesOne()
    {
        Assert.Equal(new Size(160, 80), ModImageGenerator.GetModImage(Root, "A Mod With A Long Name").Size);

        var banner = Path.Combine(Root, "banner.png");
        new RenderTargetBitmap(new PixelSize(32, 16)).Save(banner);
        Assert.Equal(new Size(32, 16), ModImageGenerator.GetModImage(Root, "Mod").Size);

        File.WriteAllText(banner, "not a png");
        Assert.Equal(new Size(160, 80), ModImageGenerator.GetModImage(Root, "Mod").Size);
    }
}
