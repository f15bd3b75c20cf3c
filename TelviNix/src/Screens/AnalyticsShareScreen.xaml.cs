/*
 * Fills four share-of-space charts on this page. The constructor starts Populate, which reads
 * Share records from the local database and falls back to the server when that store is empty. It
 * then picks four subsets: pegs or shelf, each either limited to the given posId or with no posId
 * filter. CollapseChartShareItems turns each subset into one chart row per brand, and the rows are
 * bound to the charts. Populate is async void, so the constructor returns before the data arrives,
 * and IsBusy marks the load.
 */
using TelviNix.Behaviors;
using TelviNix.Manager;
using TelviNix.Model;
using Newtonsoft.Json;
using Syncfusion.DataSource.Extensions;
using Syncfusion.SfDataGrid.XForms;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsShareScreen : ContentPage
    {
        public AnalyticsShareScreen(int visitId, int posId)
        {
            InitializeComponent();
            Populate(visitId, posId);
        }

        /// <summary>
        /// The visitId parameter is not used in the filters below; only posId narrows the records.
        /// </summary>
        private async void Populate(int visitId, int posId)
        {
            IsBusy = true;
            var shareResults = await App.Database.GetShare();

            if (shareResults.Count <= 0)
            {
                // Reading the "userId" key throws if it was never stored in
                // Application.Current.Properties, so it must be set before this page is built.
                var uId = Application.Current.Properties["userId"].ToString();
                shareResults = await ConnectionManager.DefaultManager.GetReportShare(uId, posId);
            }
            // If no list comes back, the charts get no items source and only IsBusy is reset.
            if (shareResults != null)
            {
                // A record counts toward pegs only when both of its pegs flags are true, and here
                // it must also match posId.
                var reportPegsPosDisplay = CollapseChartShareItems(shareResults.FindAll(rs => rs.BrandShareOfPegs && rs.SpaceTypeShareOfPegs && rs.PosId == posId), ChartType.Pegs);
                cSharePegsPos.ItemsSource = reportPegsPosDisplay;

                var reportShelfPosDisplay = CollapseChartShareItems(shareResults.FindAll(rs => rs.BrandShareOfShelf && rs.SpaceTypeShareOfShelf && rs.PosId == posId), ChartType.Shelf);
                cShareShelfPos.ItemsSource = reportShelfPosDisplay;

                // This uses the same pegs filter as above but without the posId condition, so it
                // covers every point of sale in shareResults.
                var reportPegsPosDisplayChain = CollapseChartShareItems(shareResults.FindAll(rs => rs.BrandShareOfPegs && rs.SpaceTypeShareOfPegs), ChartType.Pegs);
                cSharePegsChain.ItemsSource = reportPegsPosDisplayChain;

                var reportShelfPosDisplayChain = CollapseChartShareItems(shareResults.FindAll(rs => rs.BrandShareOfShelf && rs.SpaceTypeShareOfShelf), ChartType.Shelf);
                cShareShelfChain.ItemsSource = reportShelfPosDisplayChain;
            }
            IsBusy = false;
        }
        /// <summary>
        /// Groups the records by BrandName, giving one row per brand in lookup order. An empty
        /// input list gives an empty result.
        /// </summary>
        private List<GenericChartItemDisplay> CollapseChartShareItems(List<Share> reportShare, ChartType chartType)
        {
            List<GenericChartItemDisplay> reportChart = new List<GenericChartItemDisplay>();

            //Collapse data by brand
            foreach (var group in reportShare.ToLookup(rs => rs.BrandName))
            {
                var confirmedSpaces = group.Where(g => g.SpaceConfirmed);

                //Calculations
                var totalScore = 0;
                var totalPotential = 0;
                var totalShare = 0.0;

                // Shelf, Projector and Pallet all sum SlotsCalculated, and Pegs sums
                // PegsCalculated; only Shelf and Pegs are passed in by Populate.
                switch (chartType)
                {
                    case ChartType.Shelf:
                        totalScore = group.Where(rs => rs.SpaceConfirmed).Sum(rs => rs.SlotsCalculated);
                        totalPotential = group.Sum(rs => rs.SlotsCalculated);
                        if (confirmedSpaces.Count() > 0)
                        {
                            // Averages the per-visit totals of the confirmed rows. For example,
                            // visit 1 with slots 3 and 5 and visit 2 with slot 4 give sums of 8
                            // and 4, so the average is 6. The Count check is needed because
                            // Average throws on an empty sequence.
                            totalShare = confirmedSpaces.GroupBy(g => g.VisitId).Select(g => g.Sum(gr => gr.SlotsCalculated)).Average();
                        }
                        break;
                    case ChartType.Projector:
                        totalScore = group.Where(rs => rs.SpaceConfirmed).Sum(rs => rs.SlotsCalculated);
                        totalPotential = group.Sum(rs => rs.SlotsCalculated);
                        if (confirmedSpaces.Count() > 0)
                        {
                            totalShare = confirmedSpaces.GroupBy(g => g.VisitId).Select(g => g.Sum(gr => gr.SlotsCalculated)).Average();
                        }
                        break;
                    case ChartType.Pallet:
                        totalScore = group.Where(rs => rs.SpaceConfirmed).Sum(rs => rs.SlotsCalculated);
                        totalPotential = group.Sum(rs => rs.SlotsCalculated);
                        if (confirmedSpaces.Count() > 0)
                        {
                            totalShare = confirmedSpaces.GroupBy(g => g.VisitId).Select(g => g.Sum(gr => gr.SlotsCalculated)).Average();
                        }
                        break;
                    case ChartType.Pegs:
                        totalScore = group.Where(rs => rs.SpaceConfirmed).Sum(rs => rs.PegsCalculated);
                        totalPotential = group.Sum(rs => rs.PegsCalculated);
                        if (confirmedSpaces.Count() > 0)
                        {
                            totalShare = confirmedSpaces.GroupBy(g => g.VisitId).Select(g => g.Sum(gr => gr.PegsCalculated)).Average();
                        }
                        break;
                }

                // The percentage is computed as (totalScore * 100) / totalPotential. For example,
                // a score of 3 out of 4 gives Value2 "3/4 (75%)" and Value3 75. A potential of
                // zero would divide by zero, so that case gives "0/0 (0%)" and 0 instead.
                reportChart.Add(new GenericChartItemDisplay
                {
                    Label = group.Key,
                    Value1 = totalShare,
                    Value2 = totalPotential > 0 ? (totalScore.ToString() + "/" + totalPotential.ToString() + " (" + ((double)(totalScore * 100) / totalPotential).ToString("0") + "%)") : "0/0 (0%)",
                    Value3 = totalPotential > 0 ? (double)(totalScore * 100) / totalPotential : 0
                });
            }
            return reportChart;
        }
        /// <summary>
        /// Row type for chart binding. Only Label and Value1 to Value3 are set here, so the other
        /// values stay null.
        /// </summary>
        private class GenericChartItemDisplay
        {

            public string Label { get; set; }

            public object Value1 { get; set; }

            public object Value2 { get; set; }

            public object Value3 { get; set; }

            public object Value4 { get; set; }

            public object Value5 { get; set; }

            public object Value6 { get; set; }

            public object Value7 { get; set; }

            public object Value8 { get; set; }


        }
        /// <summary>
        /// Chooses which measured column CollapseChartShareItems sums for each brand.
        /// </summary>
        private enum ChartType
        {
            Shelf,
            Pallet,
            Pegs,
            Projector
        }
    }
}
