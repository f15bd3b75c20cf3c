// Stand-in for Syncfusion's SfPdfViewer (package Syncfusion.SfPdfViewer.XForms): reads the PDF it is given
// and counts its page objects (also those packed in compressed object streams); no rendering.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Syncfusion.SfPdfViewer.XForms
{
    public class Toolbar
    {
        /// <summary>
        /// The stub draws no toolbar, so this flag changes nothing; in Syncfusion's viewer, false
        /// hides the built-in toolbar.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    public class SfPdfViewer : View
    {
        public static readonly BindableProperty PageNumberProperty = BindableProperty.Create(nameof(PageNumber), typeof(int), typeof(SfPdfViewer), 0,
            coerceValue: (b, v) => ((SfPdfViewer)b).PageCount == 0 ? 0 : Math.Max(1, Math.Min((int)v, ((SfPdfViewer)b).PageCount)));
        static readonly BindablePropertyKey PageCountPropertyKey = BindableProperty.CreateReadOnly(nameof(PageCount), typeof(int), typeof(SfPdfViewer), 0);
        public static readonly BindableProperty PageCountProperty = PageCountPropertyKey.BindableProperty;
        static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        public int PageNumber { get => (int)GetValue(PageNumberProperty); set => SetValue(PageNumberProperty, value); }
        public int PageCount => (int)GetValue(PageCountProperty);
        public Toolbar Toolbar { get; } = new Toolbar();
        /// <summary>
        /// Both flags are only stored: the stub neither follows document links nor selects text,
        /// while Syncfusion's viewer does when they are true.
        /// </summary>
        public bool EnableDocumentLinkAnnotation { get; set; }
        public bool IsTextSelectionEnabled { get; set; }

        public void LoadDocument(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            var document = ms.ToArray();
            var text = Latin1.GetString(document);
            int pages = Pages(text);
            foreach (Match m in Regex.Matches(text, @"/Type\s*/ObjStm.*?stream\r?\n", RegexOptions.Singleline))
            {
                int start = m.Index + m.Length + 2; // past the zlib header
                using (var r = new StreamReader(new DeflateStream(new MemoryStream(document, start, document.Length - start), CompressionMode.Decompress), Latin1))
                    pages += Pages(r.ReadToEnd());
            }
            SetValue(PageCountPropertyKey, pages);
            PageNumber = 1;
        }

        static int Pages(string text) => Regex.Matches(text, @"/Type\s*/Page\b").Count;

        public void Unload()
        {
            SetValue(PageCountPropertyKey, 0);
            PageNumber = 0;
        }
    }
}
