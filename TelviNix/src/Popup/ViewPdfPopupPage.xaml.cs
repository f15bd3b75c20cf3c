/*
 * Shows a PDF in a popup. The constructor gets the file as a stream from a platform service and
 * loads it into a viewer with toolbar, links and text selection turned off. Closing unloads the
 * viewer, disposes the stream, then pops the popup without animation.
 */
using System;
using TelviNix.Interfaces;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfPdfViewer.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewPdfPopupPage : PopupPage
    {
        /// <summary>
        /// Kept open while the viewer shows the document and disposed only on close.
        /// </summary>
        System.IO.Stream sPdf = null;

        public ViewPdfPopupPage(string fileName)
        {
            InitializeComponent();

            pvPdf.Toolbar.Enabled = false;
            pvPdf.EnableDocumentLinkAnnotation = false;
            pvPdf.IsTextSelectionEnabled = false;

            IReadFromFile fileReader = DependencyService.Get<IReadFromFile>();
            sPdf = fileReader.LoadFromfile(fileName);
            pvPdf.LoadDocument(sPdf);

        }

        public async void CloseButtonClicked(object sender, EventArgs e)
        {
            try
            {
                pvPdf.Unload();
                sPdf.Dispose();
                await PopupNavigation.Instance.PopAsync(false);
            }
            catch (Exception ex)
            {
                // Errors are swallowed so the popup still closes if unloading or disposal throws.
                await PopupNavigation.Instance.PopAsync(false);
            }
        }
    }
}
