// Stand-in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory):
// decoding, scaling and JPEG encoding are done by SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap
    {
        internal SKBitmap Sk;
        internal Bitmap(SKBitmap sk) => Sk = sk;

        public enum CompressFormat { Jpeg }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new Bitmap(src.Sk.Resize(new SKSizeI(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default));

        /// <summary>
        /// Ignores the format argument and always encodes JPEG, whereas Android's Compress writes
        /// in the format passed.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream) => Sk.Encode(stream, SKEncodedImageFormat.Jpeg, quality);

        public void Recycle() => Sk.Dispose();
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            var sk = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
            return sk == null ? null : new Bitmap(sk);
        }
    }
}
