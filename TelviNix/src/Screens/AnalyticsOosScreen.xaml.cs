/*
 * Builds an out-of-stock view for a point of sale: it fetches the products reported missing on its
 * last visit, shows each one in a list, and charts how many fall in each category. Populate runs
 * once from the constructor. It resolves each barcode against the local database, then groups the
 * rows by category for the chart. It also builds a color list that lines up with the chart groups.
 * When nothing is returned, a bound message is shown instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelviNix.Model;
using TelviNix.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;  

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsOosScreen : ContentPage
    {
        //Message
        private string message = "";
        private bool isVisibleMessage;
        /// <summary>
        /// Maps a category name to the hex color used for its chart slice; filled at the start of
        /// Populate.
        /// </summary>
        private Dictionary<string, string> lColor;

        /// <summary>
        /// Both setters raise a property change so anything bound to them sees the new value.
        /// </summary>
        public string Message
        {
            get { return message; }
            set
            {
                message = value;
                this.OnPropertyChanged("Message");
            }
        }

        public bool IsVisibleMessage
        {
            get { return isVisibleMessage; }
            set
            {
                isVisibleMessage = value;
                this.OnPropertyChanged("IsVisibleMessage");
            }
        }

        /// <summary>
        /// Holds one color per chart group, in the same order as the grouped items given to the
        /// chart.
        /// </summary>
        public List<Color> colors { get; set; }

        //Constructor
        public AnalyticsOosScreen(int visitId, int posId)
        {
            colors = new List<Color>();
            lColor = new Dictionary<string, string>();
            InitializeComponent();
            // Populate is async void and not awaited, so the page can appear before its data
            // arrives.
            Populate(visitId, posId);
        }

        private async void Populate(int visitId, int posId)
        {
            IsBusy = true;
            // These entries must exist before the product loop below looks up colors.
            lColor.Add("Main Units", "#109618");
            lColor.Add("Options", "#AAAA11");
            lColor.Add("Consumables", "#316395");
            lColor.Add("N/A","#8B0707");
            List<InventoryProduct> oosProducts = await Manager.ConnectionManager.DefaultManager.getLastVisitOOS(posId);
            if (oosProducts != null)
            {
                List<ProductDisplay> productsDisplay = new List<ProductDisplay>();
                foreach (var oosProduct in oosProducts)
                {
                    // Barcodes with no local match are still listed, with the barcode as SKU and
                    // the category "N/A".
                    var product = await App.Database.GetDataFeedProduct(oosProduct.barcode);
                    if (product != null)
                    {
                        productsDisplay.Add(
                            new ProductDisplay
                            {
                                ProductName = product.ProductName,
                                ProductSku = product.Sku,
                                ProductCategory = product.CategoryType,
                                Qty = 1,
                                ProductCategoryColor = product.CategoryType != null && lColor.ContainsKey(product.CategoryType) ? lColor[product.CategoryType] : "#FFFFFF00"
                            });
                    }
                    else
                    {
                        productsDisplay.Add(
                            new ProductDisplay
                            {
                                ProductName = "",
                                ProductSku = oosProduct.barcode,
                                ProductCategory = "N/A",
                                Qty = 1,
                                ProductCategoryColor = "#FFFFFF00"
                            }
                            );
                    }
                }
                lvOutOfStock.ItemsSource = productsDisplay;
                // Each row counts as 1, so Sum gives items per category: two "Options" rows and
                // one unknown give Options=2 and N/A=1. Max keeps one color string per group.
                List<ProductDisplay> datos = productsDisplay.GroupBy(p => p.ProductCategory).Select(group => new ProductDisplay { ProductCategory = group.Key, Qty = group.Sum(q => q.Qty), ProductCategoryColor = group.Max(q => q.ProductCategoryColor)}).ToList();
                cOutOfStock.ItemsSource = datos;
                foreach (var d in datos)
                {
                    // Adding in datos order keeps each brush aligned with its group.
                    colors.Add(Color.FromHex(d.ProductCategoryColor));
                }
                cOutOfStock.ColorModel.CustomBrushes = colors;
            }
            // A null result and an empty list both show the no-elements message.
            if (oosProducts == null || oosProducts.Count == 0)
            {
                IsVisibleMessage = true;
                Message = AppResources.AnalyticsOosScreenNoElements;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Serves both as a list row and as a chart point with a summed Qty.
        /// </summary>
        private class ProductDisplay
        {
            public string ProductName { get; set; }
            public string ProductSku { get; set; }
            public string ProductCategory { get; set; }
            public string ProductCategoryColor { get; set; }
            public int Qty { get; set; }
        }
    }
}
