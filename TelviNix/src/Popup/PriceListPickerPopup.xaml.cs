/*
 * Presents a product search popup whose chosen code is handed back to the caller through the
 * backString event. Each edit of eInput restarts a one-second debounce, after which Populate
 * queries App.Database and rebuilds the list. When the constructor gets an inventory space id, the
 * list is first filled with that space's last-visit products. Tapping a row returns its Sku or
 * Barcode according to returnType, and Cancel returns an empty string. The camera button pushes a
 * ZXing scanner modally and hides this popup (on iOS it empties the popup stack and restores it
 * later); the scanned text goes into eInput, which triggers the same search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelviNix.Resx;
using TelviNix.Interfaces;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Model;
using System.Collections.ObjectModel;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PriceListPickerPopup : PopupPage
    {
        /// <summary>
        /// Raised with the chosen code, or with an empty string on cancel; raising it does not
        /// remove the popup from the stack here.
        /// </summary>
        public event EventHandler<string> backString;
        /// <summary>
        /// Backs the list view; each populate builds a new collection rather than clearing this
        /// one.
        /// </summary>
        ObservableCollection<ProductDisplay> oc;
        /// <summary>
        /// Debounce token: every text change increments it, and a delayed search runs only if no
        /// later change has moved it on.
        /// </summary>
        int nTextChanged;
        int idBrand;
        /// <summary>
        /// Any value other than 1 or 2 makes a row tap return nothing.
        /// </summary>
        int returnType; // 1 => skuCode ; 2 => eanCode
        /// <summary>
        /// True while the scanner page is pushed, so the back button closes the scanner instead of
        /// the popup.
        /// </summary>
        bool isCameraOpened;
        /// <summary>
        /// On iOS this holds the popup while the stack is emptied for the scanner, so
        /// ScanPageDisappearing can push it back.
        /// </summary>
        PriceListPickerPopup popupBackup;
        /// <summary>
        /// Kept as a field so the autofocus timer, the result handler and ScanPageDisappearing all
        /// reach the same scanner instance.
        /// </summary>
        ZXing.Net.Mobile.Forms.ZXingScannerPage scanPage;

        public PriceListPickerPopup(int returnType, int idBrand, long idInventorySpace = 0)
        {
            InitializeComponent();
            eInput.Focus();
            
            this.returnType = returnType;
            this.idBrand = idBrand;

            // Zero means no inventory space, so the list stays empty until the user types.
            // PopulateProductsLastVisit is async void, so the constructor returns before the list
            // is filled.
            if (idInventorySpace != 0)
            {
                PopulateProductsLastVisit(idInventorySpace);
            }

        }

        /// <summary>
        /// ColumnSpanLabel and ProductImage switch a row between text only (span 2, no image) and
        /// text plus image (span 1).
        /// </summary>
        protected class ProductDisplay
        {
            public string ProductName { get; set; }
            public string Sku { get; set; }
            public string Barcode { get; set; }
            public int ColumnSpanLabel { get; set; }
            public bool ProductImage { get; set; }
        }

        private async void PopulateProductsLastVisit(long idInventorySpace)
        {
            var ip = await App.Database.GetLastInventoryProductsByIdInvSpace(idInventorySpace);
            var ColumnSpanLabel = 2;
            var ProductImage = false;
            // Images are shown only when the app flag and the live connectivity check both report
            // a network and idBrand is 1.
            if (Constants.networkAvailable == true && CrossConnectivity.Current.IsConnected == true && idBrand == 1)
            {
                ColumnSpanLabel = 1;
                ProductImage = true;
            }
            oc = new ObservableCollection<ProductDisplay>();
            foreach (var item in ip)
            {
                // The sku is preferred, with the barcode used when the sku is null or empty; sku
                // "", barcode "123", name "Ink" gives "123 - Ink".
                string itemSkuOrEan = item.sku != null && item.sku != "" ? item.sku : item.barcode;
                itemSkuOrEan += " - " + item.productName;

                oc.Add(new ProductDisplay()
                {
                    ProductName = itemSkuOrEan,
                    Sku = item.sku,
                    Barcode = item.barcode,
                    ColumnSpanLabel = ColumnSpanLabel,
                    ProductImage = ProductImage
                });
            }
            this.lvPriceListProducts.ItemsSource = oc;
        } 
        
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (eInput != null)
            {
                eInput.Focus();
            }
        }

        private async void Populate()
        {
            var input = eInput.Text;
            // Cleared input leaves the previous results on screen instead of emptying the list.
            if (input.Length < 1)
            {
                return;
            }

            var ColumnSpanLabel = 2;
            var ProductImage = false;
            if (Constants.networkAvailable == true && CrossConnectivity.Current.IsConnected == true && idBrand == 1)
            {
                ColumnSpanLabel = 1;
                ProductImage = true;
            }


            // For idBrand 1 the typed text is passed as every criterion of the own data feed
            // search; other brands search the competitor feed filtered by idBrand.
            if (idBrand == 1)
            { 
                var listProducts = await App.Database.GetDataFeedProducts(input, input, input, input);
                oc = new ObservableCollection<ProductDisplay>();
                if (listProducts.Count > 0)
                {
                    foreach (var item in listProducts)
                    {
                        string itemSkuOrEan = (item.Sku != null && item.Sku != "") ? item.Sku : item.Ean;
                        itemSkuOrEan += " - " + item.ProductName;
                        // The ink family is appended only when present; sku "A1", name "Toner",
                        // family "Black" gives "A1 - Toner - Black", while a missing family gives
                        // "A1 - Toner".
                        itemSkuOrEan += (item.InkFamily != null && item.InkFamily != "") ? " - " + item.InkFamily : "";

                        oc.Add(new ProductDisplay()
                        {
                            ProductName = itemSkuOrEan,
                            Sku = item.Sku,
                            Barcode = item.Ean,
                            ColumnSpanLabel = ColumnSpanLabel,
                            ProductImage = ProductImage
                        });
                    }
                }
                else
                {
                    // With no match, a placeholder row carries the typed text as both Sku and
                    // Barcode, so a tap returns the input itself whatever returnType is; it never
                    // shows an image.
                    oc.Add(new ProductDisplay()
                    {
                        ProductName = "New product: " + input,
                        Sku = input,
                        Barcode = input,
                        ColumnSpanLabel = ColumnSpanLabel,
                        ProductImage = false
                    });
                }
            }
            else
            {
                var listProducts = await App.Database.GetDataFeedProductsCompetitors(idBrand, input, input, input);
                oc = new ObservableCollection<ProductDisplay>();
                
                if (listProducts.Count > 0)
                {
                    foreach (var item in listProducts)
                    {
                        // Competitor rows always lead with the EAN and use MergedProductName when
                        // it is non-empty, else ProductName; EAN "400" and name "Pen" give "400 -
                        // Pen".
                        oc.Add(new ProductDisplay()
                        {
                            ProductName = item.Ean + " - " + ((item.MergedProductName == null || item.MergedProductName.Length == 0) ? item.ProductName : item.MergedProductName),
                            Sku = item.Sku,
                            Barcode = item.Ean,
                            ColumnSpanLabel = ColumnSpanLabel,
                            ProductImage = ProductImage
                        });
                    }
                }
                else
                {
                    oc.Add(new ProductDisplay()
                    {
                        ProductName = "New product: " + input,
                        Sku = input,
                        Barcode = input,
                        ColumnSpanLabel = ColumnSpanLabel,
                        ProductImage = false
                    });
                }
            }
            this.lvPriceListProducts.ItemsSource = oc;
        }


        void InputCompleted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Callers must subscribe to backString before a tap or cancel, since invoking a null event
        /// field throws.
        /// </summary>
        protected void InvokeCallback(string returnString)
        {
            backString.Invoke(this, returnString);
            
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1);
        }

        /// <summary>
        /// While the scanner is open, back pops it, shows the top popup again and returns true so
        /// the popup itself stays.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (isCameraOpened)
            {
                Navigation.PopModalAsync();
                isCameraOpened = false;
                PopupNavigation.Instance.PopupStack.Last().IsVisible = true;
                return true;
            }

            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        void OnPriceListProductTapped(object sender, ItemTappedEventArgs e)
        {
            switch (returnType) {
                case 1:
                    // The value is trimmed before being returned; a row with a null Sku or Barcode
                    // returns an empty string, as no selection.
                    InvokeCallback((((ProductDisplay)e.Item).Sku ?? "").Trim());
                    break;
                case 2:
                    InvokeCallback((((ProductDisplay)e.Item).Barcode ?? "").Trim());
                    break;
            }
        }

        async void OnCameraButtonClicked(object sender, EventArgs e)
        {
            // The camera button stays disabled until ScanPageDisappearing re-enables it, which
            // stops a second scanner from being pushed.
            DependencyService.Get<IKeyboardHelper>().HideKeyboard();
            bCamera.IsEnabled = false;
            // Only EAN-13 codes are decoded.
            var options = new ZXing.Mobile.MobileBarcodeScanningOptions { PossibleFormats = new List<ZXing.BarcodeFormat> { ZXing.BarcodeFormat.EAN_13 } };
            var layout = new AbsoluteLayout();
            var button = new Button { Text = AppResources.Cancel, BackgroundColor = Color.FromHex("0B2D82"), Margin = new Thickness(0, 0, 10, 10), TextColor = Color.White };
            AbsoluteLayout.SetLayoutFlags(button, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            // The Cancel button sits at the bottom-right corner at 30% of the width; the red
            // one-pixel BoxView spans the centre as an aiming line.
            AbsoluteLayout.SetLayoutBounds(button, new Rectangle(1, 1, 0.3, AbsoluteLayout.AutoSize));
            var bv = new BoxView() { Color = Color.Red, BackgroundColor = Color.Red, HeightRequest = 1, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
            AbsoluteLayout.SetLayoutFlags(bv, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(bv, new Rectangle(.5, .5, 1, 1));
            button.Clicked += Abort_Clicked;
            layout.Children.Add(button);
            layout.Children.Add(bv);
            scanPage = new ZXing.Net.Mobile.Forms.ZXingScannerPage(options, layout);
            options.AutoRotate = false;
            // Every three seconds while scanning, autofocus is triggered; the callback returns
            // false once scanning stops, which ends the timer.
            Device.StartTimer(new TimeSpan(0, 0, 0, 3), () =>
            {
                if (scanPage.IsScanning)
                {
                    scanPage.AutoFocus();
                    return true;
                }
                return false;
            });
            if (Device.RuntimePlatform == Device.Android)
                NavigationPage.SetHasNavigationBar(scanPage, false);
            // On a result, scanning stops, and on the main thread the text goes into eInput,
            // firing InputTextChanged and so a search, before the scanner is popped.
            scanPage.OnScanResult += (result) =>
            {
                scanPage.IsScanning = false;
                isCameraOpened = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    eInput.Text = result.Text;
                    Navigation.PopModalAsync();
                });
            };
            isCameraOpened = true;
            // The top popup is hidden so it does not cover the scanner page.
            PopupNavigation.Instance.PopupStack.Last().IsVisible = false;
            scanPage.IsScanning = true;
            scanPage.Disappearing += ScanPageDisappearing;
            // On iOS the popup stack is emptied before the modal push, and this popup is saved for
            // ScanPageDisappearing to push back.
            if (Device.RuntimePlatform == "iOS")
            {
                popupBackup = (PriceListPickerPopup)PopupNavigation.Instance.PopupStack.Last();
                await PopupNavigation.Instance.PopAllAsync(true);
            }
            await Navigation.PushModalAsync(scanPage);
        }

        private void Abort_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () => {
                await Navigation.PopModalAsync();
            });
        }

        /// <summary>
        /// Runs however the scanner closes, whether by a result, Cancel or the back button, and
        /// resets the camera button, the flag and scanning.
        /// </summary>
        private async void ScanPageDisappearing(object sender, EventArgs e)
        {
            this.bCamera.IsEnabled = true;
            isCameraOpened = false;
            scanPage.IsScanning = false;
            // Last() throws on an empty popup stack; the catch keeps that from escaping this async
            // void handler.
            try
            {
                if(Device.RuntimePlatform == "iOS")
                {
                    await PopupNavigation.Instance.PushAsync(popupBackup, true);
                }
                PopupNavigation.Instance.PopupStack.Last().IsVisible = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Typing "ab" quickly sets the counter to 1 then 2; after one second the first call sees
        /// 2, not 1, and exits, so Populate runs once, for "ab".
        /// </summary>
        private async void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            this.nTextChanged++;
            var localTextChanged = this.nTextChanged;
            await Task.Delay(1000);
            if (this.nTextChanged == localTextChanged)
            {
                this.Populate();
            }
        }

        /// <summary>
        /// ClassId is split on " - " and needs at least two parts; the first goes to ShowImagePopup
        /// as the EAN code and the second as the name.
        /// </summary>
        private async void OpenPopupImageTapped(object sender, EventArgs e)
        {
            var sourceText = ((FFImageLoading.Forms.CachedImage)sender).ClassId;
            var codeAndName = sourceText.Split(new[] { " - " }, StringSplitOptions.None);
            if (codeAndName.Length >= 2)
            {
                var popup = new ShowImagePopup(codeAndName[0], "ean", codeAndName[1]);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup);
            }
        }

        /// <summary>
        /// Cancel returns the same empty string a tap on a row with a null code produces.
        /// </summary>
        public void OnCancelButtonClicked(object sender, EventArgs e)
        {
            InvokeCallback("");
        }
    }
}
