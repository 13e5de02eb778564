/*
 * Decodes image bytes into an Android Bitmap, then either scales it to fit a box or rotates it,
 * and re-encodes the result as JPEG at quality 90 through the shared ToJpeg helper. Each Bitmap
 * and the Matrix are disposed by their using declarations when the method returns, which happens
 * after ToJpeg has already copied the encoded bytes into a new array.
 */
using System;
using System.IO;
using Android.Graphics;
using selrorex.Extensions;

namespace selrorex.Droid
{
    public class ImageResize : IImageResize
    {
        const int JpegQuality = 90;

        /// <summary>Scales the picture to fit within width × height, keeping its aspect ratio.</summary>
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            using Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

            // The smaller ratio wins so both sides fit inside the box: a 4000 × 3000 picture into
            // 800 × 800 gives min(0.2, 0.267) = 0.2, so the result is 800 × 600.
            float scale = Math.Min(width / originalImage.Width, height / originalImage.Height);
            int newWidth = Math.Max(1, (int)Math.Round(originalImage.Width * scale));
            int newHeight = Math.Max(1, (int)Math.Round(originalImage.Height * scale));

            using Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, newWidth, newHeight, true);
            return ToJpeg(resizedImage);
        }

        /// <summary>Turns the picture clockwise by the degrees.</summary>
        public byte[] Rotate(byte[] imageData, float degrees)
        {
            using Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            using var matrix = new Matrix();
            matrix.PostRotate(degrees);

            using Bitmap rotatedImage = Bitmap.CreateBitmap(originalImage, 0, 0, originalImage.Width, originalImage.Height, matrix, true);
            return ToJpeg(rotatedImage);
        }

        static byte[] ToJpeg(Bitmap bitmap)
        {
            using var ms = new MemoryStream();
            bitmap.Compress(Bitmap.CompressFormat.Jpeg, JpegQuality, ms);
            return ms.ToArray();
        }
    }
}
