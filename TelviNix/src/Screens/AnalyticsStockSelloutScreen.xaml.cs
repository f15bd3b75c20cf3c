/*
 * Loads weekly stock and sell-out figures for a point of sale, merges them into one list of
 * StockSellout rows, and shows per-week totals in a two-series chart and a grid. Stock and
 * sell-out come from the local database, and the connection manager is queried when a local list
 * has no entries. Per-SKU totals feed a multi-select page. When this page appears again with that
 * page set, the weekly totals are recomputed for the chosen SKUs only. ChangeAxis sets the chart's
 * axis limits from each newly computed weekly list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Utility;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsStockSelloutScreen : ContentPage
    {
        /// <summary>
        /// Per-SKU totals across all weeks; passed to the multi-select page as the choices.
        /// </summary>
        List<StockSellout> lStockSelloutBySKU;
        /// <summary>
        /// One row per stock or sell-out record. A row fills only stock or only sellout and leaves
        /// the other at 0, so summing a group adds both kinds.
        /// </summary>
        List<StockSellout> lStockSellout;
        List<StockSellout> lStockSelloutSelected;
        /// <summary>
        /// Null until SelectedSkuTapped runs. It is kept so OnAppearing can read the selection
        /// after navigation returns.
        /// </summary>
        SelectMultipleBasePage<StockSellout> multiPage;

        public AnalyticsStockSelloutScreen(int visitId, int posId)
        {
            InitializeComponent ();
            // Populate is async void and not awaited, so the constructor returns before the fields
            // and bindings are set.
            Populate(visitId,posId);
        }

        async void Populate(int visitId, int posId){
            IsBusy = true;

            List<Stock> stock = await App.Database.GetStock();
            List<SellOut> sellout = await App.Database.GetSellOut();

            if (stock.Count <= 0) {
                stock = await ConnectionManager.DefaultManager.getReportStock(posId);
            }

            if (sellout.Count <= 0) {
                sellout = await ConnectionManager.DefaultManager.getReportSellOut(posId);
            }

            await App.Database.GetDataFeedProducts();

            if (stock != null && sellout != null) {
                //Bind All Sellout
                lStockSellout = stock.Select(s => new StockSellout() { week = s.weekRef, year = s.yearRef , stock = s.stockVolume, sku = s.sku }).ToList();
                // Sell-out rows are appended after the stock rows. For example, week 10 with stock
                // 50 and sell-out 8 becomes two rows: (stock 50, sellout 0) and (stock 0, sellout
                // 8).
                lStockSellout.AddRange(sellout.Select(s => new StockSellout() { week = s.weekRef, year = s.yearRef, sellout = s.sellOutVolume, sku = s.sku }).ToList());


                foreach (var stockSellout in lStockSellout)
                {
                    // One awaited lookup per row, in order. A missing product or a product with no
                    // name leaves an empty productName.
                    var product = await App.Database.GetDataFeedProductBySku(stockSellout.sku);
                    stockSellout.productName = product != null && product.ProductName != null ? product.ProductName : "";
                }

                //Bind Sellout By SKU
                lStockSelloutBySKU = lStockSellout.GroupBy(s => new { s.sku }).Select(s =>
                           new StockSellout()
                           {
                               sku = s.Key.sku,
                               stock = s.Sum(sv => sv.stock),
                               sellout = s.Sum(so => so.sellout),
                               productName = s.Max(a => a.productName)
                           }
                    ).ToList();


                //Bind Sellout Graphic
                List<StockSellout> ocStockYWeek = lStockSellout.GroupBy(s => new { s.week, s.year }).Select(s =>
                        new StockSellout(){
                               week = s.Key.week,
                               year = s.Key.year,
                               sellout = s.Sum(so => so.sellout),
                               stock = s.Sum(sk => sk.stock)
                    }).OrderBy(s=>s.year).ThenBy(s=>s.week).ToList();

                // At first every SKU is the selection handed to the multi-select page.
                lStockSelloutSelected = lStockSelloutBySKU;

                // Both series and the grid bind the same weekly list, ordered by year and then
                // week.
                cStockSelloutChart.Series[0].ItemsSource = ocStockYWeek;
                cStockSelloutChart.Series[1].ItemsSource = ocStockYWeek;
                dgStockSellout.ItemsSource = ocStockYWeek;

                ChangeAxis(ocStockYWeek);
            }

            IsBusy = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (multiPage != null)
            {
                lSelectedSku.Text = "";
                // The selection is replaced on every appearance once multiPage exists, not only on
                // return from that page.
                this.lStockSelloutSelected = multiPage.GetSelection();
                lSelectedSku.Text = lStockSelloutSelected.Count.ToString() + " SKU selected";
                // With an empty selection, the filter below yields an empty list and ChangeAxis
                // returns early, so the earlier axis limits stay in place.
                if(lStockSelloutSelected.Count == 0){
                    lSelectedSku.Text = "Look for SKUs";
                }
                // Keeps only rows whose sku is selected, then regroups by year and week the same
                // way as Populate.
                List<StockSellout> ocStockYWeek = lStockSellout.Where(s => lStockSelloutSelected.Select(a => a.sku).Contains(s.sku)).ToList().GroupBy(s => new { s.year, s.week }).Select(s =>
                           new StockSellout()
                           {
                               week = s.Key.week,
                               year = s.Key.year,
                               sellout = s.Sum(so => so.sellout),
                               stock = s.Sum(sk => sk.stock)
                           }).OrderBy(s => s.year).ThenBy(s => s.week).ToList();
                
                cStockSelloutChart.Series[0].ItemsSource = ocStockYWeek;
                cStockSelloutChart.Series[1].ItemsSource = ocStockYWeek;
                dgStockSellout.ItemsSource = ocStockYWeek;

                ChangeAxis(ocStockYWeek);
            }
            else
            {
                lSelectedSku.Text = "Look for SKUs";
            }
        }

        /// <summary>
        /// Sets the sell-out series' own Y axis and the chart's secondary (stock) axis from the
        /// weekly totals.
        /// </summary>
        void ChangeAxis(List<StockSellout> lStockSelloutDateRef)
        {
            if(lStockSelloutDateRef == null || lStockSelloutDateRef.Count == 0){
                return;
            }

            // Padding added above each maximum; it grows to 5 for wider spreads.
            int range = 2;

            int minsellout = lStockSelloutDateRef.Min(l => l.sellout);
            int maxsellout = lStockSelloutDateRef.Max(l => l.sellout);
            int minsellout2 = Math.Min(minsellout,0);
            int maxstock = lStockSelloutDateRef.Max(l => l.stock);

            // With sell-out from 3 to 30, the spread is 27, which is over 20, so range becomes 5
            // and the sell-out axis maximum becomes 35.
            if (maxsellout - minsellout > 20 || maxstock - minsellout2 > 20)
            {
                range = 5;
            }

            ((cStockSelloutChart.Series[1]as LineSeries).YAxis as NumericalAxis).RangePadding = NumericalPadding.Round;
            ((cStockSelloutChart.Series[1] as LineSeries).YAxis as NumericalAxis).Maximum = maxsellout + range;
            (cStockSelloutChart.SecondaryAxis as NumericalAxis).RangePadding = NumericalPadding.Round;
            (cStockSelloutChart.SecondaryAxis as NumericalAxis).Maximum = maxstock + range;

            (cStockSelloutChart.SecondaryAxis as NumericalAxis).Minimum = (minsellout2 < 0) ? (minsellout2 - range) : minsellout2;
        }

        async void SelectedSkuTapped(object sender, EventArgs e){

            // A new page is built on each tap, seeded with the per-SKU totals and the current
            // selection.
            multiPage = new SelectMultipleBasePage<StockSellout>(lStockSelloutBySKU, lStockSelloutSelected)
            {
                Title = "SKU sellout"
            };

            await Navigation.PushAsync(multiPage);
        }

        void bStockSelloutTapped(object sender, EventArgs e)
        {
        }

        class StockSellout
        {
            public int week { get; set; }
            public int year { get; set; }
            public string sku { get; set; }
            public int stock { get; set; }
            public int sellout { get; set; }
            public string productName { get; set; }
            /// <summary>
            /// Joins sku and product name with a space.
            /// </summary>
            public string pickerText { get { return sku + " " + productName; } }
        }
    }
}
