/*
 * Holds the data for one product or promotion row in this screen's list, and builds the view shown
 * when a row is swiped right. The row model adds read-only display values on top of its plain
 * fields: a price with currency, an out-of-stock flag, a promotion flag and a two-line grid
 * position. The swipe view is a delete icon whose tap goes to the page's
 * TapGestureRecognizerTapped handler.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;
using TelviNix.Interfaces;
using Syncfusion.ListView.XForms;
using ZXing.Net.Mobile.Forms;
using FFImageLoading.Forms;
using TelviNix.Behaviors;

namespace TelviNix.Screens  
{
    public partial class ProductsInsertProductScreen : ContentPage
    {
        #region Class properties 

        /// <summary>
        /// Private and nested, so only this page creates and binds these rows.
        /// </summary>
        private class ProductPromotionDisplay
        {
            public long productId { get; set; }
            public bool isProduct { get; set; } = true;
            public long Row { get; set; }
            public long Column { get; set; }
            public string ProductBarcode { get; set; }
            public string ProductSKU { get; set; }
            public decimal ProductPrice { get; set; }
            /// <summary>
            /// Joins the price and the currency from the platform IRegionInfoHelper with a space,
            /// so 2.5 and "EUR" give "2.5 EUR". If getting the helper or the currency throws, only
            /// the bare price is shown.
            /// </summary>
            public string ProductPriceCurrency
            {
                get
                {
                    try
                    {
                        decimal price = ProductPrice;
                        var currentCurrency = DependencyService.Get<IRegionInfoHelper>().GetCurrentCurrency();
                        return price + " " + currentCurrency;
                    }
                    catch (Exception ex)
                    {
                        return ProductPrice.ToString();
                    }
                }
            }
            public string ProductName { get; set; }
            /// <summary>
            /// Only a quantity of exactly zero counts as out of stock, so negative quantities are
            /// not flagged.
            /// </summary>
            public bool ProductOOS => ProductQuantity == 0;
            public long ProductQuantity { get; set; }
            /// <summary>
            /// A row is a promotion if either id is above zero, so zero or a negative id means no
            /// promotion.
            /// </summary>
            public bool ProductPromotion => IdPromotion > 0 || IdExternalPromotion > 0;
            public long IdPromotion { get; set; }
            /// <summary>
            /// Row 3 and Column 5 give "R 3", a line break, then "C 5".
            /// </summary>
            public string ProductPosition => $"R {Row}{Environment.NewLine}C {Column}";
            public bool CanDeleteItem { get; set; }
            public bool CanEditProduct { get; set; }
            public bool ShowPrice { get; set; }
            public long IdExternalPromotion { get; set; }
        }
        #endregion

        #region Class routines

        /// <summary>
        /// The layers are a root grid, a full-size blue background, a centered grid and a 35-high
        /// icon. Only the icon takes taps, not the background.
        /// </summary>
        private object CreateRightSwipeTemplateContent()
        {
            var deleteTapGesture = new TapGestureRecognizer();
            deleteTapGesture.Tapped += TapGestureRecognizerTapped;

            var deleteIcon = new CachedImage
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 35,
                Source = "deleteIcon.png"
            };
            Grid.SetColumn(deleteIcon, 0);
            Grid.SetRow(deleteIcon, 0);
            deleteIcon.GestureRecognizers.Add(deleteTapGesture);

            var iconContainer = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            iconContainer.Children.Add(deleteIcon);

            var swipeBackground = new Grid
            {
                BackgroundColor = Color.FromHex("#009EDA"),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetColumn(swipeBackground, 0);
            swipeBackground.Children.Add(iconContainer);

            var templateRoot = new Grid();
            templateRoot.Children.Add(swipeBackground);
            return templateRoot;
        }

        #endregion
    }
}
