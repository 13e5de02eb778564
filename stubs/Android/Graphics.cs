// Stand-in for Android.Graphics (Bitmap, BitmapFactory, Matrix): the pixels are decoded, scaled,
// transformed and encoded for real with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public sealed class Bitmap : IDisposable
    {
        public enum CompressFormat { Jpeg, Png, Webp }

        internal readonly SKBitmap Pixels;

        internal Bitmap(SKBitmap pixels) => Pixels = pixels;

        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            return new Bitmap(src.Pixels.Resize(new SKImageInfo(dstWidth, dstHeight, src.Pixels.ColorType, src.Pixels.AlphaType), sampling));
        }

        /// <summary>
        /// The part x, y, width, height of source drawn through m; the result is as large as the
        /// transformed part's bounds, moved to start at 0, 0.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var part = new SKRect(0, 0, width, height);
            var bounds = m.Value.MapRect(part);
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Pixels.ColorType, source.Pixels.AlphaType);
            using var canvas = new SKCanvas(result);
            canvas.Clear(SKColors.Transparent);
            canvas.Translate(-bounds.Left, -bounds.Top);
            canvas.Concat(m.Value);
            using var image = SKImage.FromBitmap(source.Pixels);
            var sampling = filter ? new SKSamplingOptions(SKFilterMode.Linear) : new SKSamplingOptions(SKFilterMode.Nearest);
            canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), part, sampling, null);
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var skFormat = format switch
            {
                CompressFormat.Png => SKEncodedImageFormat.Png,
                CompressFormat.Webp => SKEncodedImageFormat.Webp,
                _ => SKEncodedImageFormat.Jpeg,
            };
            return Pixels.Encode(stream, skFormat, quality);
        }

        public void Recycle() => Pixels.Dispose();

        public void Dispose() => Pixels.Dispose();
    }

    public static class BitmapFactory
    {
        /// <summary>Null when the bytes are no picture.</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var pixels = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return pixels == null ? null : new Bitmap(pixels);
        }
    }

    public sealed class Matrix : IDisposable
    {
        internal SKMatrix Value = SKMatrix.Identity;

        /// <summary>Adds a turn by degrees (clockwise on screen) about 0, 0 after the present transform.</summary>
        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public void Dispose()
        {
        }
    }
}
