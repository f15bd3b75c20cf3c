using Rg.Plugins.Popup.Services;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ProductPopup : Rg.Plugins.Popup.Pages.PopupPage
	{
		long productId;
		long visitId;
		long idExternalPromotion;
		string barcode;
		bool isPromoProductModified = false;
		long quantity;
		decimal prodPrice;

		public event EventHandler<object[]> backParameters;

		public ProductPopup(long productId, long visitId, string barcode, string SKU, decimal price, long quantity, long idExternalPromotion)
		{
			InitializeComponent();

			lBarcode.Text = barcode;
			if (SKU != null && SKU.Length > 0)
			{
				lSku.Text = SKU;
			}
			else 
			{
				lSku.IsVisible = false;
				lSkuText.IsVisible = false;
				bvSku.IsVisible = false;
			}
			// The price is shown with '.' so that the parse in isChanged reads it back regardless
			// of the device culture.
			ePrice.Text = price.ToString().Replace(',', '.');
			eQuantity.Text = quantity.ToString();

			this.productId = productId;
			this.barcode = barcode;
			this.visitId = visitId;
			this.idExternalPromotion = idExternalPromotion;
			this.prodPrice = price;
			this.quantity = quantity;

		}

		protected void InvokeCallback(bool toBeRemoved = false, bool removePromotions = false, bool toBeUpdated = false)
		{
			// Only products tied to an external promotion get the modified check; for others
			// isPromoProductModified stays false.
			if (idExternalPromotion != 0)
			{
				isChanged();
			}
			// Parameter order is positional: productId, toBeRemoved, removePromotions,
			// toBeUpdated, price text, quantity text, barcode, idExternalPromotion,
			// isPromoProductModified. Subscribers index into this array, so reordering breaks
			// them.
			object[] parameters = { productId, toBeRemoved, removePromotions, toBeUpdated, ePrice.Text, eQuantity.Text, lBarcode.Text, idExternalPromotion, isPromoProductModified };
			// Closing, back and background taps all reach here too, with every flag false.
			backParameters.Invoke(this, parameters);
		}

		private void isChanged()
		{
			decimal newPrice = 0;

			try
			{
				// Price is parsed with '.' as the decimal separator, matching how the constructor
				// wrote it; a typed ',' is read as that separator too. If parsing fails newPrice is
				// 0, which counts as a change.
				decimal.TryParse(ePrice.Text?.Replace(',', '.'), NumberStyles.Any, new NumberFormatInfo { NumberDecimalSeparator = "."}, out newPrice);
			}
			catch (Exception) { }

			// Empty or non-numeric quantity text reads as 0, which counts as a change.
			long.TryParse(eQuantity.Text, out long newQuantity);
			if (quantity != newQuantity || prodPrice != newPrice)
			{
				isPromoProductModified = true;
			}
		}

		// ### Methods for supporting animations in your popup page ###

		// Invoked before an animation appearing
		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		// Invoked before an animation disappearing
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

		// Invoked after an animation appearing
		protected override Task OnAppearingAnimationEndAsync()
		{
			return Content.FadeTo(1, 250, Easing.Linear);
		}

		private void OnCloseButtonClicked(object sender, EventArgs e)
		{
			InvokeCallback();
		}

		// Invoked before an animation disappearing
		protected override Task OnDisappearingAnimationBeginAsync()
		{
			return Content.FadeTo(1, 250, Easing.Linear);
		}

		protected override bool OnBackButtonPressed()
		{
			InvokeCallback();
			return base.OnBackButtonPressed();
		}

		// Invoked when background is clicked
		protected override bool OnBackgroundClicked()
		{
			InvokeCallback();
			return base.OnBackgroundClicked();
		}

		private void OnConfirmButtonClicked(object sender, EventArgs e)
		{
			InvokeCallback(false, false, true);
		}

		private async void OnDeleteButtonTapped(object sender, EventArgs e)
		{
			var inventoryPromo = await App.Database.GetInventoryPromotions(this.visitId, this.barcode);
			var occurences = await App.Database.GetInventoryProductsOccurences(this.visitId, this.barcode);

			// The promotions prompt appears only when this barcode occurs at most once in the
			// visit, so removing a duplicate row leaves promotions alone.
			if (inventoryPromo.Count > 0 && occurences <= 1)
			{
				bool isConfirmed = await this.DisplayAlert(
				Resx.AppResources.Confirm,
				Resx.AppResources.ProductPopupConfirmDeleteAlsoPromotions,
				Resx.AppResources.Yes,
				Resx.AppResources.No);
			
				if (isConfirmed)
				{
					InvokeCallback(true, true);
				}
			}
			else
			{
				bool isConfirmed = await this.DisplayAlert(
				Resx.AppResources.Confirm,
				Resx.AppResources.GenericDeleteRowConfirmMessage,
				Resx.AppResources.Yes,
				Resx.AppResources.No);
			
				if (isConfirmed)
				{
					InvokeCallback(true, false);
				}
			}
		}
	}
}
