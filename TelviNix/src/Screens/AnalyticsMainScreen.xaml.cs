/*
 * Acts as a hub page for one visit at one point of sale: the constructor stores both ids, and each
 * tap handler opens a different analytics screen built from that same pair. Every handler follows
 * one pattern, disabling the page before pushing and re-enabling it once the push finishes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Net.Http;
using ZXing.Mobile;
using ZXing;
using Image = FFImageLoading.Forms.CachedImage;

namespace TelviNix.Screens {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalyticsMainScreen : ContentPage {
        /// <summary>
        /// Set once in the constructor and passed unchanged to every screen opened from here.
        /// </summary>
        int visitId;
        int posId;
        public AnalyticsMainScreen(int visitId, int posId) {
            InitializeComponent();

            this.visitId = visitId;
            this.posId = posId;

        }
        async void bShareTapped(object sender, EventArgs e) {
            // Disabling the page while the push runs keeps a second tap from stacking a duplicate
            // screen.
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsShareScreen(visitId, posId));
            // PushAsync completes when the new page is shown, not when it closes, so this page is
            // re-enabled while hidden and is ready when the user returns.
            this.IsEnabled = true;

        }
        async void bPhotosTapped(object sender, EventArgs e) {
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsPhotosScreen(visitId, posId));
            this.IsEnabled = true;

        }
        async void bPlanogramComplianceTapped(object sender, EventArgs e) {
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsPlanogramComplianceScreen(visitId, posId));
            this.IsEnabled = true;

        }
        async void bPromotionsTapped(object sender, EventArgs e) {
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsPromotionsScreen(visitId, posId));
            this.IsEnabled = true;

        }
        async void bOOSTapped(object sender, EventArgs e) {
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsOosScreen(visitId, posId));
            this.IsEnabled = true;

        }
        async void bStockSelloutTapped(object sender, EventArgs e) {
            this.IsEnabled = false;
            await this.Navigation.PushAsync(new AnalyticsStockSelloutScreen(visitId, posId));
            this.IsEnabled = true;
        }
	}
}
