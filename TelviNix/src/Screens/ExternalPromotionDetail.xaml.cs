/*
 * Shows one promotion's products and orders on a two-tab page. The constructor stores the
 * promotion id and sets localized titles, then starts two independent loads that query
 * App.Database by that id. Products become rows of ready-made label strings, bound as a flat list.
 * Orders also become label rows, are grouped by product description into ObservableGroupCollection
 * instances whose Key labels each group, and are bound as a list of groups. The only shared state
 * is idPromo, so it must be assigned before either load starts.
 */
using TelviNix.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExternalPromotionDetail : TabbedPage
    {
        /// <summary>
        /// Set once in the constructor and read by both loaders as the query key.
        /// </summary>
        private int idPromo;

        public ExternalPromotionDetail(int idPromotion)
        {
            InitializeComponent();
            // This must come before the two load calls below, because they read idPromo after
            // their first await.
            idPromo = idPromotion;
            this.Title = Resx.AppResources.ActivePromotionDetail;
            cpProducts.Title = Resx.AppResources.Products;
            cpOrders.Title = Resx.AppResources.Orders;
            // Neither load is awaited, so the constructor returns before the lists are filled, and
            // each ListView gets its items whenever its own query completes, in either order.
            populateLvProductsAsync();
            populateLvOrdersAsync();
        }

        /// <summary>
        /// Each database row becomes a display row whose numeric fields are already turned into
        /// labelled text, so the item template binds plain strings.
        /// </summary>
        private async void populateLvProductsAsync()
        {
            var products = await App.Database.GetProductsByIdPromotion(idPromo);

            var listProducts = new List<ExternalPromotionProductDisplay>();
            foreach (var item in products)
            {
                // A missing partner still gets the text "Partner: ND", but IsPartnerVisible is
                // false, so the template can hide it. The price uses the current culture's number
                // format: 9.5 with currency "EUR" becomes "<PromoPrice>: 9.5 EUR", or "9,5" under
                // a comma-decimal culture.
                listProducts.Add(new ExternalPromotionProductDisplay
                {
                    Id = item.Id,
                    SkuProduct = item.SkuProduct,
                    ProductName = item.ProductName,
                    PromotionPrice = Resx.AppResources.PromoPrice + ": " + item.PromotionPrice.ToString() + " " + item.Currency,
                    RequiredQuantity = Resx.AppResources.RequiredQuantity + ": " + item.RequiredQuantity.ToString(),
                    PartnerName = string.IsNullOrEmpty(item.PartnerName) ? (Resx.AppResources.Partner + ": " + "ND") : (Resx.AppResources.Partner + ": " + item.PartnerName),
                    IsPartnerVisible = !string.IsNullOrEmpty(item.PartnerName)
                });
            }
            // The finished list is assigned in one step, so the ListView never sees a partly built
            // list.
            lvProducts.ItemsSource = listProducts;
        }

        private async void populateLvOrdersAsync()
        {
            var orders = await App.Database.GetOrdersByIdPromotion(idPromo);

            // Captured once so every order date in this pass is formatted with the same culture.
            var culture = CultureInfo.CurrentCulture;
            var listOrders = new List<ExternalPromotionOrderDisplay>();
            foreach (var item in orders)
            {
                // A null date or DateTime.MinValue prints "ND". Any other date is converted to
                // local time and printed in the culture's short date pattern ("d").
                listOrders.Add(new ExternalPromotionOrderDisplay
                {
                    Id = item.Id,
                    IdPromotionProduct = item.IdPromotionProduct,
                    Quantity = Resx.AppResources.OrderedQuantity + ": " + item.Quantity.ToString(),
                    OrderDate = item.OrderDate != null && item.OrderDate != DateTime.MinValue ? (Resx.AppResources.OrderDate + ": " + item.OrderDate.Value.ToLocalTime().ToString("d", culture)) : (Resx.AppResources.OrderDate + ": " + "ND"),
                    Wholesaler = Resx.AppResources.Distributor + ": " + item.Wholesaler,
                    Sku = item.Sku,
                    ProductName = item.ProductName,
                    ProductDescription = item.ProductDescription
                });
            }

            // Sorting before grouping makes the groups appear in the order their first order turns
            // up by IdPromotionProduct, with orders inside a group kept in that order. The key is
            // the description, so products sharing a description share one header.
            var sorted = from p in listOrders
                         orderby p.IdPromotionProduct
                         group p by p.ProductDescription.ToString() into g
                         select new ObservableGroupCollection<string, ExternalPromotionOrderDisplay>(g);

            // Materializing here runs the query once instead of on each enumeration by the
            // ListView.
            List<ObservableGroupCollection<string, ExternalPromotionOrderDisplay>> list = sorted.ToList();

            // Each element is a group whose Key is a product description, so the ListView receives
            // groups rather than single orders.
            lvOrders.ItemsSource = list;
        }

        #region INNER CLASSES

        /// <summary>
        /// The product loader sets only Id, SkuProduct, ProductName, PromotionPrice,
        /// RequiredQuantity, PartnerName and IsPartnerVisible. The other properties keep their
        /// default values.
        /// </summary>
        private class ExternalPromotionProductDisplay
        {
            public int Id { get; set; }
            public string SkuProduct { get; set; }
            public int IdPromotion { get; set; }
            public decimal OriginalPrice { get; set; }
            public string PromotionPrice { get; set; }
            public string RequiredQuantity { get; set; }
            public string StockQuantity { get; set; }
            public int IdPartner { get; set; }
            public string ProductName { get; set; }
            public string PartnerName { get; set; }
            public string OrderedQuantity { get; set; }
            public string MissingQuantity { get; set; }
            public string Currency { get; set; }
            /// <summary>
            /// For example, SKU "A1" and name "Soap" give "A1 - Soap".
            /// </summary>
            public string Description
            {
                get
                {
                    return string.Format("{0} - {1}", SkuProduct, ProductName);
                }
            }
            public bool IsEnabled { get; set; }
            public bool IsPartnerVisible { get; set; }
        }

        /// <summary>
        /// Quantity, OrderDate and Wholesaler hold labelled text, not raw values.
        /// ProductDescription is the grouping key in populateLvOrdersAsync.
        /// </summary>
        private class ExternalPromotionOrderDisplay
        {
            public int Id { get; set; }
            public int IdPromotionProduct { get; set; }
            public string Quantity { get; set; }
            public string OrderDate { get; set; }
            public decimal OrderPrice { get; set; }
            public string OrderType { get; set; }
            public string Currency { get; set; }
            public string PriceComplete { get; set; }
            public string StockQuantity { get; set; }
            public string Wholesaler { get; set; }
            public string Sku { get; set; }
            public string ProductName { get; set; }
            public string ProductDescription { get; set; }
        }

        /// <summary>
        /// Key feeds both GroupDisplayBinding and the group header label. The items are copied from
        /// the grouping when it is constructed.
        /// </summary>
        public class ObservableGroupCollection<S, T> : ObservableCollection<T>
        {
            /// <summary>
            /// Read-only and fixed at construction, so a group's header cannot drift from the items
            /// it was built with.
            /// </summary>
            readonly S _key;

            /// <summary>
            /// Because the items are copied, later changes to this collection do not affect the
            /// source grouping.
            /// </summary>
            public ObservableGroupCollection(IGrouping<S, T> group)
                : base(group)
            {
                _key = group.Key;
            }

            public S Key
            {
                get { return _key; }
            }
        }

        #endregion
    }
}
