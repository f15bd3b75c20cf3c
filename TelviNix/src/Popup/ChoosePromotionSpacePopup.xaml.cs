/*
 * Shows a popup with two choices, Space and Promotion. Tapping one stores a code in buttonClicked
 * and raises choose with that code, while the popup stays open. Only the close button pops it,
 * through the shared PopupNavigation stack, so subscribers must close it themselves if needed.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;


using TelviNix.Screens;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePromotionSpacePopup : PopupPage
    {
        public event EventHandler<int> choose;
        
        /// <summary>
        /// Stays -1 until a tap, then keeps the last code (1 or 2).
        /// </summary>
        public int buttonClicked = -1;

        public ChoosePromotionSpacePopup()
        {
            InitializeComponent();

            lSpace.IsVisible = true;
            lPromotion.IsVisible = true;
        }
        protected void InvokeCallback()
        {
            // Without subscribers the null-conditional skips the call, so a tap has no effect
            // beyond setting buttonClicked.
            this.choose?.Invoke(this, buttonClicked);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            // Return false if you want to disable a back-button pressing
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return base.OnBackgroundClicked();
        }

        private void TapSpace(object sender, EventArgs e)
        {
            // Code 1 means Space.
            buttonClicked = 1;
            InvokeCallback();
        }

        private void TapPromotion(object sender, EventArgs e)
        {
            // Code 2 means Promotion.
            buttonClicked = 2;
            InvokeCallback();
        }
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // Removes the topmost popup on the global stack.
            await PopupNavigation.Instance.PopAsync();
        }


    }
}
