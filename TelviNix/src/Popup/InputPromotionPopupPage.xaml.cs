/*
 * Shows a popup form that creates or edits an inventory promotion for a visit. The constructor
 * fills the entries and starts Populate, which loads the drop-down sources and, for a positive
 * promotion id, the stored promotion and its photos. Camera clicks add photos to a list whose
 * count is shown. Confirm copies the form into the promotion, saves it and its new photos only for
 * an existing id, and raises backAction with a true flag, the promotion, the photo list and the
 * quantity text. Close, the back button and background taps raise it with false and nulls.
 */
using TelviNix.Behaviors;
using TelviNix.Interfaces;
using TelviNix.Model;
using TelviNix.Model.Helper;
using TelviNix.Resx;
using TelviNix.Utility;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ComboBox;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InputPromotionPopupPage : PopupPage
	{
		/// <summary>
		/// The payload array is positional: [accepted flag, promotion, photos, quantity text], so
		/// subscribers must index it in that order.
		/// </summary>
		public event EventHandler<object[]> backAction;
		private long idVisit;
		private bool isCompetitor;
		private int idBrand;
		private long idPromotion;
		private InventoryPromotion promotion;
		/// <summary>
		/// A photo with Id 0 has not been stored yet; Confirm uses that to pick which photos to
		/// save.
		/// </summary>
		private List<PromotionPhoto> photos = new List<PromotionPhoto>();

		/// <summary>
		/// idPromotion -1 opens an empty form whose result the caller saves; an existing id is
		/// edited and saved here.
		/// </summary>
		public InputPromotionPopupPage(long idVisit, bool isCompetitor, int idBrand, long idPromotion, string barcode = "", string price = "", string quantity = "")
		{
			InitializeComponent();
			// Field initializers run before the constructor body, so the templates already exist
			// here.
			cbPromotionRange.ItemTemplate = promotionRangeItemTemplate;
			cbPromotionType.ItemTemplate = promotionTypeItemTemplate;

			this.idVisit = idVisit;
			this.isCompetitor = isCompetitor;
			this.idBrand = idBrand;
			this.idPromotion = idPromotion;
			eBarcode.Text = barcode;
			ePrice.Text = price;
			eQuantity.Text = quantity;
			// Populate is async void, so the constructor returns before the database loads finish,
			// and a stored promotion later overwrites the price and barcode set above.
			Populate();
		}

		private async void Populate()
		{
			List<PromotionRangeDisplay> ranges = new List<PromotionRangeDisplay>
			{
				new PromotionRangeDisplay { promotionRangeId = 1, promotionRangeText = AppResources.National },
				new PromotionRangeDisplay { promotionRangeId = 2, promotionRangeText = AppResources.NotNational },
				new PromotionRangeDisplay { promotionRangeId = 3, promotionRangeText = AppResources.NotAvailable }
			};
			List<PromotionType> types = await App.Database.GetPromotionTypes();
			cbPromotionRange.DataSource = ranges;
			cbPromotionType.DataSource = types;
			// Defaults to the first entries; types.First() needs at least one promotion type in
			// the database.
			cbPromotionRange.SelectedItem = ranges.First();
			cbPromotionType.SelectedItem = types.First();

			if (idPromotion > 0)
			{
				promotion = await App.Database.GetInventoryPromotion(idPromotion);
				// Find yields null when the stored range or type id matches no entry.
				cbPromotionRange.SelectedItem = ranges.Find(r => r.promotionRangeId == promotion.promotionRange);
				cbPromotionType.SelectedItem = types.Find(t => t.Id == promotion.promotionTypeId);
				eName.Text = promotion.name;
				eDescription.Text = promotion.description;
				// Missing dates fall back to today.
				dpDateFrom.Date = promotion.dateFrom ?? DateTime.Today;
				dpDateTo.Date = promotion.dateTo ?? DateTime.Today;
				// Invariant culture writes "." as the decimal point, matching the parse in
				// Confirm; 12.5 becomes "12.5".
				ePrice.Text = promotion.price.ToString(CultureInfo.InvariantCulture);
				eOriginalPrice.Text = promotion.originalPrice.ToString(CultureInfo.InvariantCulture);
				eBarcode.Text = promotion.barcode;
				foreach (Photo photo in await App.Database.GetPhotosByIdPromotion(idPromotion))
					photos.Add(new PromotionPhoto { Id = photo.id, Image = photo.byteArrayImage, Edited = !photo.Main });
			}
			lPhotos.Text = photos.Count.ToString();
		}

		private async void OnCameraButtonClicked(object sender, EventArgs e)
		{
			TakePictureResult result = await Functions.takePicture();
			// Any result other than Error or Ok leaves the photo list unchanged.
			if (result.result == TakePictureResult.Result.Error)
			{
				await DisplayAlert(AppResources.Error, AppResources.ChoosePosScreenPhotoError, AppResources.Ok);
			}
			else if (result.result == TakePictureResult.Result.Ok)
			{
				photos.Add(new PromotionPhoto { Image = result.image });
				lPhotos.Text = photos.Count.ToString();
			}
		}

		/// <summary>
		/// Prices are read with "." as the decimal separator, as on the product screen.
		/// </summary>
		private async void OnConfirmButtonClicked(object sender, EventArgs e)
		{
			NumberFormatInfo dot = new NumberFormatInfo { NumberDecimalSeparator = "." };
			// Text that fails to parse leaves the price at 0: "12.5" gives 12.5, "abc" gives 0.
			decimal.TryParse(ePrice.Text, NumberStyles.Any, dot, out decimal price);
			decimal.TryParse(eOriginalPrice.Text, NumberStyles.Any, dot, out decimal originalPrice);
			// A new promotion is built only when none was loaded, so dateIns is set once and kept
			// on later edits.
			if (promotion == null)
				promotion = new InventoryPromotion { idVisit = idVisit, idBrand = idBrand, dateIns = DateTime.UtcNow };
			promotion.promotionRange = ((PromotionRangeDisplay)cbPromotionRange.SelectedItem).promotionRangeId;
			promotion.promotionTypeId = ((PromotionType)cbPromotionType.SelectedItem).Id;
			promotion.name = eName.Text;
			promotion.description = eDescription.Text;
			promotion.dateFrom = dpDateFrom.Date;
			promotion.dateTo = dpDateTo.Date;
			promotion.price = price;
			promotion.originalPrice = originalPrice;
			// The ?. leaves currency null when no IRegionInfoHelper is registered.
			promotion.currency = DependencyService.Get<IRegionInfoHelper>()?.GetCurrentCurrency();
			promotion.barcode = eBarcode.Text ?? "";
			promotion.dateUpd = DateTime.UtcNow;

			// A new promotion is not saved here; the caller receives it and the photos through
			// backAction.
			if (idPromotion > 0)
			{
				await App.Database.SaveInventoryPromotion(promotion);
				// Storing the returned id sets Id to nonzero, so a second confirm does not save
				// the same photo again.
				foreach (PromotionPhoto photo in photos.Where(p => p.Id == 0))
					photo.Id = await App.Database.SavePhoto(new Photo { idVisit = idVisit, idPromotion = idPromotion, byteArrayImage = photo.Image });
			}
			// The quantity is passed on as raw, unparsed text.
			backAction(this, new object[] { true, promotion, photos, eQuantity.Text });
		}

		private void OnCloseButtonClicked(object sender, EventArgs e)
		{
			backAction(this, new object[] { false, null, null, null });
		}

		protected override Task OnAppearingAnimationEndAsync()
		{
			// Fades the content to full opacity over 250 ms.
			return Content.FadeTo(1, 250, Easing.Linear);
		}

		protected override bool OnBackButtonPressed()
		{
			OnCloseButtonClicked(this, EventArgs.Empty);
			// The caller is told the popup was cancelled before the base class handles the key.
			return base.OnBackButtonPressed();
		}

		protected override bool OnBackgroundClicked()
		{
			OnCloseButtonClicked(this, EventArgs.Empty);
			return base.OnBackgroundClicked();
		}

		/// <summary>
		/// Binding target for the promotion range drop-down; its property name must stay
		/// "promotionRangeText" because the item template binds to that string path.
		/// </summary>
		private class PromotionRangeDisplay 
		{
			/// <summary>
			/// Values 1 to 3 are stored in the promotion's promotionRange.
			/// </summary>
			public int promotionRangeId { get; set; }
			public string promotionRangeText { get; set; }
		}

		// Item templates of the brand, promotion range and promotion type drop-downs
		private readonly DataTemplate brandItemTemplate = CreateComboBoxItemTemplate("Alias");
		/// <summary>
		/// The binding path is a plain string, so renaming the bound property silently leaves
		/// labels empty instead of failing to compile.
		/// </summary>
		private readonly DataTemplate promotionRangeItemTemplate = CreateComboBoxItemTemplate("promotionRangeText");
		private readonly DataTemplate promotionTypeItemTemplate = CreateComboBoxItemTemplate("Description");

		private static DataTemplate CreateComboBoxItemTemplate(string bindingPath)
		{
			// The factory runs once per displayed item, giving every row its own label and
			// separator.
			return new DataTemplate(() =>
			{
				var customLabel = new Label
				{
					StyleId = "customLabel",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					TextColor = Color.Black
				};
				// The path is resolved against each item's BindingContext at runtime.
				customLabel.SetBinding(Label.TextProperty, bindingPath);

				var separator = new BoxView
				{
					HeightRequest = 1,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Color = Color.Black
				};

				// Each row stacks the label above a separator line one unit high.
				var layout = new StackLayout();
				layout.Children.Add(customLabel);
				layout.Children.Add(separator);
				return layout;
			});
		}
	}
}
