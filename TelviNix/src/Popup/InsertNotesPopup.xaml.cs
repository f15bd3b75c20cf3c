/*
 * Shows a popup page where the user types a note and picks a rating, then hands both values back
 * through the backParameters event when Confirm is pressed. Confirming only raises the event and
 * leaves the popup open; the close button is what pops it. Confirm is enabled only after the
 * rating value changes.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InsertNotesPopup : PopupPage
    {
        /// <summary>
        /// The note text is at index 0 and the rating value at index 1, so subscribers must read
        /// the array in that order.
        /// </summary>
        protected void InvokeCallback() => backParameters.Invoke(this, new object[2] { eNotes.Text, rVisitRate.Value });

        public event EventHandler<object[]> backParameters;

	    public InsertNotesPopup()
	    {
		    InitializeComponent();
	    }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // This removes the topmost page from the shared popup stack.
            await PopupNavigation.Instance.PopAsync();
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        void SfRatingValueChanged(object sender, Syncfusion.SfRating.XForms.ValueEventArgs e)
        {
            // Once enabled, the button stays enabled, because nothing here disables it again.
            bConfirm.IsEnabled = true;
        }

        void bConfirmClicked(object sender, System.EventArgs e) => InvokeCallback();
    }
}
