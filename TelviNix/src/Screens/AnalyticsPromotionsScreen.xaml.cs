/*
 * Shows the promotions recorded at a point of sale's last visit as a list of display rows. The
 * constructor starts Populate without awaiting it. Populate reads the visit's last date from the
 * local database and fetches the point of sale's promotions through ConnectionManager. It then
 * joins each promotion with locally stored product, brand and promotion type data and binds the
 * resulting rows to lvInventoryPromotions. Message and IsVisibleMessage raise change notifications
 * so that bindings can show an empty-state text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using TelviNix.Manager;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Globalization;
using TelviNix.Model;
using TelviNix.Interfaces;
using TelviNix.Resx;
using Plugin.Connectivity;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsPromotionsScreen : ContentPage
    {
        /// <summary>
        /// Text for the empty state, assigned only when the promotion list is null or empty.
        /// </summary>
        string message = "";
        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
                OnPropertyChanged("Message");
            }
        }

        bool isVisibleMessage;
        public bool IsVisibleMessage
        {
            get
            {
                return isVisibleMessage;
            }
            set
            {
                isVisibleMessage = value;
                OnPropertyChanged("IsVisibleMessage");
            }
        }

        /// <summary>
        /// Short local date of the visit's last visit, or "-" when it has none; it is also written
        /// to lPromotionsDate.
        /// </summary>
        private string lastVisitDate;

        public AnalyticsPromotionsScreen(int visitId, int posId)
        {
            InitializeComponent();
            // Populate is async void, so the constructor returns before any data has loaded.
            Populate(visitId, posId);
        }

        private async void Populate(int visitId, int posId)
        {
            IsBusy = true;
            // Stays empty if the platform helper throws, and prices are then shown with no
            // currency suffix.
            var currency = "";
            try
            {
                currency = DependencyService.Get<IRegionInfoHelper>().GetCurrentCurrency();
            }
            catch (Exception)
            {}

            Visit lastVisit = await App.Database.GetVisit(visitId);
            // The stored value is converted to local time first; "d" then selects the current
            // culture's short date pattern.
            lastVisitDate = !lastVisit.lastVisitDate.HasValue ? "-" : lastVisit.lastVisitDate.Value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture);
            // A null list skips building rows but still reaches the empty-state message below.
            List<InventoryPromotion> promotions = await ConnectionManager.DefaultManager.getLastVisitPromotions(posId);
            if (promotions != null)
            {
                lPromotionsDate.Text = lastVisitDate;
                List<Brand> brands = await App.Database.GetBrands();

                var promotionDisplay = new ObservableCollection<PromotionDisplay>();
                foreach (InventoryPromotion inventoryPromotion in promotions)
                {
                    // bSelected supplies the brand name, empty when the brand is not stored, while
                    // the colour below comes from the cached brand list and falls back to
                    // #FFFFFF00 when missing.
                    Brand bSelected = await App.Database.GetBrand(inventoryPromotion.idBrand);
                    // When no product matches the barcode, the row shows the barcode itself.
                    DataFeedProduct product = await App.Database.GetDataFeedProduct(inventoryPromotion.barcode);
                    Brand brand = brands.Find(b => b.Id == inventoryPromotion.idBrand);
                    PromotionType promType = await App.Database.GetPromotionTypes(inventoryPromotion.promotionTypeId);
                    // Brand text appends the part of the description before the first underscore
                    // when the brand has NoteField set, so "Promo_2" gives "Name - Promo". The
                    // price drops a zero side: originalPrice 0 and price 3 with currency "€" gives
                    // a leading space followed by the To text and "3€". When both prices are zero,
                    // the text is a single space.
                    promotionDisplay.Add(new PromotionDisplay()
                    {
                        promotionName = inventoryPromotion.name,
                        promotionProduct = product != null ? product.ProductName : inventoryPromotion.barcode,
                        brand = bSelected == null ? "" : bSelected.Name + (bSelected.NoteField && inventoryPromotion.description != null ? " - " + inventoryPromotion.description.Split('_')[0] : ""),
                        brandColor = brand != null && brand.color != null ? brand.color : "#FFFFFF00",
                        promotionPrice = (inventoryPromotion.originalPrice != 0 ? AppResources.From + " " + inventoryPromotion.originalPrice.ToString() + currency  : "") + " " + (inventoryPromotion.price != 0 ? AppResources.To + " " + inventoryPromotion.price.ToString() + currency  : ""),
                        promotionType = promType != null ? promType.Description : ""
                    });
                }

                // Clearing ItemsSource before assigning makes the list drop any earlier source.
                lvInventoryPromotions.ItemsSource = null;
                lvInventoryPromotions.ItemsSource = promotionDisplay;
            }

            // A non-null but empty list binds an empty source and also shows the message.
            if (promotions == null || promotions.Count == 0)
            {
                this.IsVisibleMessage = true;
                this.Message = AppResources.AnalyticsPromotionsScreenNoElements;
            }
            IsBusy = false;
        }

        public List<Color> colors
        {
            get;
            set;
        }

        /// <summary>
        /// Holds the display-ready strings built for each promotion in Populate.
        /// </summary>
        private class PromotionDisplay
        {
            public long idPromotion { get; set; }
            public string promotionName { get; set; }
            public string promotionProduct { get; set; }
            public string promotionType { get; set; }
            public string promotionPrice { get; set; }
            public string brand { get; set; }
            public string brandColor { get; set; }
        }
    }
}
