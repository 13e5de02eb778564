// The head's ImageResize through the stand-in Android Bitmap (SkiaSharp underneath): a photo is
// scaled within the limits keeping its shape, and turned clockwise.
using selrorex.Droid;
using SkiaSharp;
using Xunit;

namespace selrorex.Tests;

public class ImageResizeTests
{
    // 400 × 200: left half red, right half blue.
    static byte[] Photo()
    {
        using var bitmap = new SKBitmap(400, 200);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.Blue);
            canvas.DrawRect(0, 0, 200, 200, new SKPaint { Color = SKColors.Red });
        }
        return bitmap.Encode(SKEncodedImageFormat.Jpeg, 95).ToArray();
    }

    [Fact]
    public void Resize_keeps_the_aspect_ratio_and_Rotate_turns_clockwise()
    {
        var resize = new ImageResize();

        using var resized = SKBitmap.Decode(resize.ResizeImage(Photo(), 100, 100));
        Assert.Equal((100, 50), (resized.Width, resized.Height));

        using var turned = SKBitmap.Decode(resize.Rotate(resize.ResizeImage(Photo(), 100, 100), 90));
        Assert.Equal((50, 100), (turned.Width, turned.Height));
        Assert.True(turned.GetPixel(25, 10).Red > 200, "the left (red) half is on top");
        Assert.True(turned.GetPixel(25, 90).Blue > 200, "the right (blue) half is at the bottom");
    }
}
