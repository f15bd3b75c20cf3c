/*
 * Shows the external promotions of one chain, loaded from the local database, and runs the flow
 * for evaluating one of them during a visit. Tapping a row opens the promotion's detail page. The
 * Evaluate flow goes from EvaluateButtonLv_Clicked to a tick popup, then BtnEvaluate_Clicked, and
 * for the red level on to a not-present popup whose confirm saves the evaluation. Handlers pass
 * the promotion id and chosen level to each other through the ClassId strings of controls rather
 * than through fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

using TelviNix.Model;
using Xamarin.Forms.Xaml;
using TelviNix.Resx;
using System.Globalization;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChooseExternalPromotionsConfirmed : ContentPage
	{
		long idVisit;
		long idSpace;
        long idChain;
		ObservableCollection<ExternalPromotionDisplay> promos;

		public ChooseExternalPromotionsConfirmed(long idVis, long idSp, long idChain)
		{
			InitializeComponent();
			Title = AppResources.ActivePromotion;
			idVisit = idVis;
			idSpace = idSp;
            this.idChain = idChain;
            Populate();
		}

		/// <summary>
		/// Runs as async void from the constructor, so the constructor returns before the list is
		/// filled and nothing awaits it.
		/// </summary>
		async void Populate()
		{
			IsBusy = true;
			// Convert.ToInt32 throws OverflowException if idChain is outside the int range.
			List<ExternalPromotion> lpromos = await App.Database.GetExternalPromotionsByIdChain(Convert.ToInt32(idChain), false);
			promos = new ObservableCollection<ExternalPromotionDisplay>();
			// Index records each item's position in the returned order, so the first three
			// promotions get 0, 1 and 2.
			int i = 0;
			var culture = CultureInfo.CurrentCulture;
			foreach (var promo in lpromos)
			{
				// Dates are converted to local time and formatted with the culture's short date
				// pattern "d", so ValidationPeriod reads like "Validity: 3/1/2024 - 3/31/2024" in
				// en-US. PromotionProductsMemo must not be null, because Replace is called on it
				// to turn each "<br />" into a comma.
				promos.Add(new ExternalPromotionDisplay { Index = i, Id = promo.Id, Name = AppResources.Name + ": " + promo.Name, Chain = promo.Chain, Country = promo.Country, ChainCountry = AppResources.Chain + ": " + promo.Chain + " " + promo.Country, DateFrom = promo.DateFrom.ToLocalTime().ToString("d", culture), DateFromDate = promo.DateFrom.ToLocalTime(), DateToDate = promo.DateTo.ToLocalTime(), DateTo = promo.DateTo.ToLocalTime().ToString("d", culture), ValidationPeriod = AppResources.Validity + ": " + promo.DateFrom.ToLocalTime().ToString("d", culture) + " - " + promo.DateTo.ToLocalTime().ToString("d", culture), PromotionProductsMemo = promo.PromotionProductsMemo.Replace("<br />", ",") });
				i++;
			}
			lvExternalPromotionsConfirmed.ItemsSource = promos;
			IsBusy = false;
		}


		void LvExternalPromotionsConfirmed_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
		{
			var listView = (Syncfusion.ListView.XForms.SfListView)sender;
			var promo = (ExternalPromotionDisplay)e.ItemData;
			// Clearing the selection stops the tapped row from staying selected.
			listView.SelectedItem = null;
			openPromoDetailPage(promo.Id);
		}
		async void openPromoDetailPage(int id)
		{
			await Navigation.PushAsync(new ExternalPromotionDetail(id));
		}

		private async void EvaluateButtonLv_Clicked(object sender, EventArgs e)
		{
			// The button's ClassId must hold the promotion id as a numeric string, or Convert
			// throws FormatException.
			int promoId = Convert.ToInt32(((Button)sender).ClassId);
			List<ExternalPromotionEvaluation> lpromosEvaluated = await App.Database.GetExternalPromotionEvaluation(idVisit, Convert.ToInt64(promoId));
			// The popup opens only if this visit has no evaluation of this promotion yet. It opens
			// with Evaluate disabled and its level cleared, and with all ticks dimmed. The
			// promotion id is stored in lblEvaluate.ClassId for BtnEvaluate_Clicked.
			if (lpromosEvaluated.Count == 0)
			{

				btnEvaluate.IsEnabled = false;
				btnEvaluate.ClassId = "";
				lblEvaluate.ClassId = promoId.ToString();
				imgGreenTick.Opacity = 0.1;
				imgYellowTick.Opacity = 0.1;
				imgRedTick.Opacity = 0.1;
				popupEvaluateView.IsVisible = true;
			}
			else
			{
				await DisplayAlert(AppResources.Warning, AppResources.PromoAlreadyEvaluated, AppResources.Ok);
			}
		}

		void ImgTick_Tapped(object sender, EventArgs e)
		{

			// The tapped image's ClassId is the level: "1" green, "2" yellow, "3" red. The chosen
			// tick goes to full opacity, and the level is copied to btnEvaluate.ClassId.
			switch (((FFImageLoading.Forms.CachedImage)sender).ClassId)
			{
				case "1":
					imgGreenTick.Opacity = 1;
					imgYellowTick.Opacity = 0.1;
					imgRedTick.Opacity = 0.1;
					btnEvaluate.ClassId = "1";
					break;
				case "2":
					imgGreenTick.Opacity = 0.1;
					imgYellowTick.Opacity = 1;
					imgRedTick.Opacity = 0.1;
					btnEvaluate.ClassId = "2";
					break;
				case "3":
					imgGreenTick.Opacity = 0.1;
					imgYellowTick.Opacity = 0.1;
					imgRedTick.Opacity = 1;
					btnEvaluate.ClassId = "3";
					break;
				default:
					break;
			}
			btnEvaluate.IsEnabled = true;
		}

		void BtnCancel_Clicked(object sender, EventArgs e)
		{
			popupEvaluateView.IsVisible = false;
		}

		async void BtnEvaluate_Clicked(object sender, EventArgs e)
		{
			var button = (Button)sender;
			string promoId = lblEvaluate.ClassId;
			string evaluationLevel = button.ClassId;
			popupEvaluateView.IsVisible = false;
			// Levels 1 and 2 go to the detailed evaluation screen. Level 3 opens the not-present
			// popup.
			if (Convert.ToInt64(evaluationLevel) == 1 || Convert.ToInt64(evaluationLevel) == 2)
			{
				await Navigation.PushAsync(new EvaluationPromotionScreen(Convert.ToInt64(promoId), Convert.ToInt64(evaluationLevel), idSpace, idVisit));
			}
			else
			{
				// With promotion 42 this gives "btnConfirm_42". The confirm handler splits on '_'
				// and takes element 1 to get 42 back.
				btnConfirmPromoNotPresent.ClassId = "btnConfirm_" + promoId;
				eNotesPromoNotPresent.Text = "";
				popupEvaluateView.IsVisible = false;
				popupPromoNotPresent.IsVisible = true;
			}
		}

		async void BtnConfirmPromoNotPresent_Clicked(object sender, EventArgs e)
		{
			var button = (Button)sender;
			// Because of Trim, notes made only of whitespace are rejected like empty ones.
			if (string.IsNullOrEmpty(eNotesPromoNotPresent.Text.Trim()))
			{
				await DisplayAlert(AppResources.Warning, AppResources.CompileFieldsCorrectly, AppResources.Ok);
			}
			else
			{
				ExternalPromotionEvaluation promoEvaluations = new ExternalPromotionEvaluation();

				int idPromo = Convert.ToInt32(button.ClassId.Split('_')[1]);

				ExternalPromotion promo = await App.Database.GetExternalPromotionById(idPromo, false);

				promoEvaluations.DateFrom = promo.DateFrom;
				promoEvaluations.DateTo = promo.DateTo;
				promoEvaluations.Notes = eNotesPromoNotPresent.Text.Trim();
				promoEvaluations.EvaluationDate = DateTime.UtcNow;
				promoEvaluations.EvaluationUser = Application.Current.Properties["userId"].ToString();
				promoEvaluations.IdVisit = idVisit;


				// This local idChain hides the field and comes from the visit's point of sale. It
				// stays 0, and country stays "", when the visit or point of sale is not found.
				long idPos = 0;
				long idChain = 0;
				string country = "";
				Visit v = await App.Database.GetVisit(idVisit);
				if(v != null)
				{
					idPos = v.idPos;
					PointOfSale pos = await App.Database.GetPointOfSale(v.idPos);
					if(pos != null)
					{
						idChain = pos.IdChain;
						country = pos.Country;
					}
				}
				promoEvaluations.IdChain = idChain;
				promoEvaluations.Country = country;
				promoEvaluations.IdPos = idPos;
				promoEvaluations.EvaluationLevel = 3;
				promoEvaluations.Synchronized = false;
				promoEvaluations.IdExternalPromotion = idPromo;
				// The .id access needs GetInventorySpaceVisit to return a record for this visit
				// and space.
				long idInvSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id;
				promoEvaluations.IdInvSpaceVisit = idInvSpaceVisit;

				// Once the record is saved, a later Evaluate click for the same promotion finds it
				// and shows the already-evaluated alert.
				await App.Database.SaveExternalPromotionEvaluation(promoEvaluations);
				popupPromoNotPresent.IsVisible = false;


			}
		}

		void BtnExit_Clicked(object sender, EventArgs e)
		{
			popupPromoNotPresent.IsVisible = false;
		}

		/// <summary>
		/// Row model bound to the list. It holds ready-formatted label strings, plus DateFromDate
		/// and DateToDate as local DateTime values.
		/// </summary>
		class ExternalPromotionDisplay
		{
			public int Index { get; set; }
			public int Id { get; set; }
			public string Name { get; set; }
			public string Country { get; set; }
			public string Chain { get; set; }
			public string ChainCountry { get; set; }
			public string DateFrom { get; set; }
			public DateTime DateFromDate { get; set; }
			public DateTime DateToDate { get; set; }
			public string DateTo { get; set; }
			public string ValidationPeriod { get; set; }
			public string PromotionProductsMemo { get; set; }

		}
	}
}
