/*
 * Shows a byte-array image in a Syncfusion image editor inside a popup, and hands the saved result
 * back to the caller through the backStream handler. The constructor stores identifiers that are
 * copied into each EditImageResult. The editor's save is intercepted, and its stream and edited
 * flag go to the subscriber instead. The close button pops the popup.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelviNix.Model.Helper;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{ 
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditImagePopup : PopupPage
    {
        /// <summary>
        /// Must be assigned before a save happens, because InvokeCallback calls Invoke on it
        /// directly.
        /// </summary>
        public EventHandler<EditImageResult> backStream;
        private int? type;
        private int? photoRefId;
        private long lastInsertedId;

        public EditImagePopup(byte[] inputImage, long lastInsertedId, int? type = null, int? photoRefId = null)
        {
            InitializeComponent();
            this.type = type;
            this.lastInsertedId = lastInsertedId;
            this.photoRefId = photoRefId;
            // The lambda wraps the same array in a new MemoryStream each time the source is read,
            // so every load starts at position zero.
            ieImage.Source = ImageSource.FromStream(() => new MemoryStream(inputImage));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected void InvokeCallback(Stream returnImage, bool isEdited)
        {
            // lastInsertedId, type and photoRefId are returned unchanged from the constructor.
            backStream.Invoke(this, new EditImageResult { Image = returnImage, IsEdited = isEdited, LastInsertedId = lastInsertedId, Type = type, PhotoRefId = photoRefId });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
            await Content.FadeTo(1);
        }

        protected override async Task OnDisappearingAnimationBeginAsync()
        {
            await Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        async private void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        private void IeImageSaving(object sender, Syncfusion.SfImageEditor.XForms.ImageSavingEventArgs args)
        {
            // Cancelling stops the editor's own save, so the stream reaches only the callback.
            args.Cancel = true;
            InvokeCallback(args.Stream, ieImage.IsImageEdited);
        }
    }
}
