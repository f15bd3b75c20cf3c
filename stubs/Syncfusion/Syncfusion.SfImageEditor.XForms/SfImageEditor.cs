// Stand-in for Syncfusion's SfImageEditor (package Syncfusion.SfImageEditor.XForms): holds the image; its
// toolbar's Rotate and Flip set the JPEG's EXIF orientation; Save hands the JPEG over through ImageSaving
// and, unless cancelled, writes it to the pictures folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; internal set; }
        public bool Cancel { get; set; }
    }

    public class SfImageEditor : View
    {
        public ImageSource Source { get; set; }
        public bool IsImageEdited { get; private set; }
        public event EventHandler<ImageSavingEventArgs> ImageSaving;
        readonly List<string> hidden = new List<string>();
        int turns, mirrored; // shown image = original mirrored, then turned clockwise by quarter turns

        public void SetToolbarItemVisibility(string names, bool visible)
        {
            foreach (var name in names.Split(','))
                if (visible) hidden.Remove(name); else hidden.Add(name);
        }

        // Device contract: the toolbar's edit tools are the choices; a tap is the Save button.
        public IList<string> DeviceChoices => new[] { "Rotate", "Flip" }.Except(hidden).ToList();

        public void DevicePick(int index)
        {
            if (DeviceChoices[index] == "Rotate") turns = (turns + 1) % 4;
            else { mirrored ^= 1; turns = (4 - turns) % 4; }
            IsImageEdited = true;
        }

        public void DeviceTap() => Save();

        public void Save()
        {
            var src = Source is FileImageSource file ? File.OpenRead(file.File) : ((StreamImageSource)Source).Stream(CancellationToken.None).GetAwaiter().GetResult();
            var ms = new MemoryStream();
            using (src) src.CopyTo(ms);
            var jpeg = IsImageEdited ? Orient(ms.ToArray(), new[] { 1, 6, 3, 8, 2, 7, 4, 5 }[mirrored * 4 + turns]) : ms.ToArray();
            var args = new ImageSavingEventArgs { Stream = new MemoryStream(jpeg) };
            ImageSaving?.Invoke(this, args);
            if (args.Cancel) return;
            var dir = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            File.WriteAllBytes(Path.Combine(dir, $"{DateTime.Now:yyyyMMdd_HHmmss}.jpg"), jpeg);
        }

        // Puts a one-entry EXIF segment (the orientation) right after the JPEG's start, dropping an older EXIF one.
        static byte[] Orient(byte[] jpg, int orientation)
        {
            if (jpg.Length < 4 || jpg[0] != 0xFF || jpg[1] != 0xD8) return jpg;
            var o = new MemoryStream();
            o.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1, 0, 34, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0, (byte)'M', (byte)'M', 0, 42, 0, 0, 0, 8,
                0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 }, 0, 38);
            int i = 2;
            for (int len; jpg[i] == 0xFF && jpg[i + 1] >= 0xE0 && jpg[i + 1] <= 0xEF; i += len)
            {
                len = 2 + (jpg[i + 2] << 8 | jpg[i + 3]);
                if (jpg[i + 1] != 0xE1 || Encoding.ASCII.GetString(jpg, i + 4, 4) != "Exif") o.Write(jpg, i, len);
            }
            o.Write(jpg, i, jpg.Length - i);
            return o.ToArray();
        }
    }
}
