/*
 * Shows a popup with a map centred on a decimal coordinate, a labelled marker and a title. The
 * constructor stores the coordinate before the markup loads, then Init fills the map. The buttons
 * either close the popup or open the platform's maps web address for the coordinate.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace TelviNix.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ViewMapPopupPage : PopupPage
	{
		decimal lat, lng;
		string label;

		public ViewMapPopupPage (decimal lat, decimal lng, string label)
		{
			this.lat = lat;
			this.lng = lng;
			this.label = label;

			InitializeComponent ();

			// Init must run after InitializeComponent because it uses controls created from the
			// markup.
			Init();
		}

		private void Init()
		{
			// A coordinate of exactly 0,0 counts as no location, so the goto button is disabled
			// and dimmed.
			if(lat == 0 && lng == 0)
			{
				bGoto.IsEnabled = false;
				bGoto.Opacity = 0.5;
			}

			lTitle.Text = label;
			Map.ZoomLevel = 8;
			((Syncfusion.SfMaps.XForms.ImageryLayer)Map.Layers[0]).GeoCoordinates = new Point((double)lat, (double)lng);
			Map.Layers[0].Markers.Add(
				new Syncfusion.SfMaps.XForms.MapMarker()
				{
					Label = label,
					Latitude = lat.ToString(),
					Longitude = lng.ToString()
				});
		}

		public async void CloseButtonClicked(object sender, EventArgs e)
		{
			try
			{
				
				await PopupNavigation.Instance.PopAsync(false);
			}
			catch (Exception exc)
			{
				await PopupNavigation.Instance.PopAsync(false);
				
			}


		}

		async void OnCloseButtonClicked(object sender, EventArgs e)
		{
			await PopupNavigation.Instance.PopAsync();

		}

		void GotoButtonClicked(object sender, EventArgs e)
		{
			var uri = "";

			if(Device.RuntimePlatform == "iOS")
			{
				// Decimal ToString follows the current culture, so commas become dots; for example
				// 45,5 becomes 45.5.
				uri = string.Format("http://maps.apple.com/maps?q={0},{1}", lat.ToString().Replace(',', '.'), lng.ToString().Replace(',', '.'));
			}
			else if(Device.RuntimePlatform == "Android")
			{
				uri = string.Format("http://maps.google.com/maps?q={0},{1}", lat.ToString().Replace(',', '.'), lng.ToString().Replace(',', '.'));
			}

			// On platforms other than iOS and Android the uri stays empty, so nothing opens.
			if(uri != null && uri != "")
			{
				Device.OpenUri(new Uri(uri));
			}

		}
	}
}
