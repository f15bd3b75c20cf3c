/*
 * Shows a product's name and photo in a popup. The SKU, EAN and name given to the constructor are
 * kept until the opening animation ends, when the photo address is requested for the current
 * country. IsBusy is set while that request runs and again while the image itself loads. Closing
 * cancels the image load before the popup is removed.
 */
using System;
using System.ComponentModel;
using TelviNix.Manager;
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace TelviNix.Popup
{
    public partial class ShowImagePopup
    {
        /// <summary>
        /// Kept from the constructor for use by ShowImage, which runs only after the popup has
        /// appeared.
        /// </summary>
        string sku, ean, name;

        public ShowImagePopup(string sku, string ean, String name)
        {
            this.sku = sku;
            this.ean = ean;
            this.name = name;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
            // ShowImage is async void and is not awaited, so the fade starts at once while the
            // request is still running.
            ShowImage();
            return Content.FadeTo(1);
        }

        private async void ShowImage() {
            IsBusy = true;
            lProductName.Text = name;
            String result = await ConnectionManager.DefaultManager.getPriceListPhotos(Constants.country, sku, ean);
            IsBusy = false;
            // An empty result shows the local fallback image.
            if(result.Length > 0) {
                image.Source = result;
            }
            else {
                image.Source = "imageNotFound.png";
            }
        }

        protected override System.Threading.Tasks.Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        public async void CloseButtonClicked(object sender, EventArgs e)
        {
            // Stops any pending download and clears the image before the popup closes.
            image.Cancel();
            image.Source = "";
            await PopupNavigation.Instance.PopAsync(true);
        }


        void ProductImagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoading changes matter here; IsBusy follows the image's loading state.
            if (e.PropertyName.CompareTo("IsLoading") == 0)
                if (((CachedImage)sender).IsLoading)
                {
                    IsBusy = true;                    
                }
                else
                {
                    IsBusy = false;
                }

        }
    }
}
