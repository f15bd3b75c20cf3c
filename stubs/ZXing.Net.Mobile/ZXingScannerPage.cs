// Stand-in for ZXing.Net.Mobile(.Forms): the scanner page reads the barcodes the stand-in device's camera sees
// (its `scan CODE` command, Android.StandIn.DeviceState.CodeScanned), decoded by the served ZXing.Net.
using System;
using System.Collections.Generic;
using Android.StandIn;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; }
        public bool? AutoRotate { get; set; }
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerPage : ContentPage
    {
        readonly MobileBarcodeScanningOptions options;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null, View customOverlay = null)
        {
            this.options = options ?? new MobileBarcodeScanningOptions();
            Content = customOverlay;
        }

        public event Action<Result> OnScanResult;
        public bool IsScanning { get; set; }
        public void AutoFocus() { }

        protected override void OnAppearing() { base.OnAppearing(); DeviceState.CodeScanned += Seen; }
        protected override void OnDisappearing() { DeviceState.CodeScanned -= Seen; base.OnDisappearing(); }

        void Seen(string code)
        {
            if (!IsScanning) return;
            // The camera sees the code printed in each asked format; ZXing.Net draws it (refusing a code the
            // format cannot hold, e.g. a wrong EAN check digit) and reads the drawing back.
            foreach (var format in options.PossibleFormats ?? new List<BarcodeFormat>())
            {
                Common.BitMatrix drawn;
                try { drawn = new BarcodeWriterGeneric { Format = format, Options = { Height = 60 } }.Encode(code); }
                catch (ArgumentException) { continue; }
                var pixels = new byte[drawn.Width * drawn.Height];
                for (int y = 0; y < drawn.Height; y++)
                    for (int x = 0; x < drawn.Width; x++) pixels[y * drawn.Width + x] = drawn[x, y] ? (byte)0 : (byte)255;
                var reader = new BarcodeReaderGeneric { Options = { PossibleFormats = new[] { format } } };
                var result = reader.Decode(pixels, drawn.Width, drawn.Height, RGBLuminanceSource.BitmapFormat.Gray8);
                if (result != null && result.Text == code) { OnScanResult?.Invoke(result); return; }
            }
        }
    }
}
