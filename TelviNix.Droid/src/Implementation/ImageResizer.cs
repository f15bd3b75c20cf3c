/*
 * Shrinks or enlarges an encoded image by one scale factor and returns it re-encoded as JPEG,
 * exposed to shared code through the Xamarin.Forms dependency service.
 */
using System.IO;
using Android.Graphics;

[assembly: Xamarin.Forms.Dependency(typeof(TelviNix.Droid.Implementation.ImageResizer))]

namespace TelviNix.Droid.Implementation
{
    public class ImageResizer : Interfaces.IImageResizer
    {
        public byte[] ResizeImage(byte[] imageData, float scale)
        {
            Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
            int width = originalImage.Width;
            int height = originalImage.Height;
            // Target sizes are truncated, so a 1000x750 image at scale 0.333 becomes 333x249;
            // filtering is off.
            Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)(width * scale), (int)(height * scale), false);

            using (var ms = new MemoryStream())
            {
                resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 75, ms);
                // Both bitmaps are recycled only after Compress has finished reading the scaled
                // one.
                originalImage.Recycle();
                resizedImage.Recycle();
                return ms.ToArray();
            }
        }
    }
}
