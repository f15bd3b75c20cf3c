/*
 * Drives the home page of one open visit, whose id is read from the application properties. The
 * constructor starts an async load of the visit, the point of sale and the user's header. The same
 * load calculates how many surveys are still to be compiled, and that count is recalculated on
 * every appearance. The menu buttons push the visit's sub-screens and share the page's IsBusy flag
 * as a guard against double taps. Check-out runs through a notes popup whose callback saves the
 * note and rating, GPS and photo, then marks the visit finished. The back button instead asks
 * before quitting the visit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelviNix.Model;
using TelviNix.Utility;
using TelviNix.Manager;
using TelviNix.Resx;
using TelviNix.Popup;

using Rg.Plugins.Popup.Services;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VisitHomeScreen : ContentPage
	{
        /// <summary>
        /// Set once in the constructor from the "idVisit" property; idPos and idChain are filled
        /// only after Populate's database read completes.
        /// </summary>
        int idVisit;
        int idPos;
        int idChain;

        public VisitHomeScreen()
		{
			// Read before InitializeComponent; int.Parse throws if the stored value is not an
			// integer, so the page cannot be built without a current visit.
			idVisit = int.Parse(Application.Current.Properties["idVisit"].ToString());
			InitializeComponent();
			// Populate is async void, so the constructor returns before the visit is loaded, and
			// handlers that use idPos or idChain depend on that load having finished.
			Populate();
		}

		private async void Populate() 
		{
			Visit visit = await App.Database.GetVisit(idVisit);
			idPos = visit.idPos;
            idChain = visit.pos.IdChain;
            // Strips a leading "ZENDUSER " prefix, which is nine characters with its space, so
            // "ZENDUSER Bar" is shown as "Bar"; any other name is shown unchanged.
            Title = visit.pos.BusinessName.StartsWith("ZENDUSER ") ? visit.pos.BusinessName.Substring(9) : visit.pos.BusinessName;
			String userId = Application.Current.Properties["userId"].ToString();
			AspNetUser user = await App.Database.GetUser(userId);
			this.lNameSurname.Text = user.Name + " " + user.Surname;
			if (user.ProfileImage != null)
            {
				// The lambda builds a new MemoryStream over the stored bytes each time the image
				// source is read.
				this.iPhoto.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(user.ProfileImage));
			}
			else
            {
                this.iPhoto.Source = ImageSource.FromFile("defaultImage.png");
            }
			// Called here, after idPos has been set from the visit, so the first badge count uses
			// the real point of sale.
			UpdateLabels();
		}

		/// <summary>
		/// Counts the surveys of the point of sale that have no compiled record for this visit,
		/// then shows that number on the questionnaires badge. For example, 3 surveys with 1
		/// compiled gives "2". A count of 0, or a null survey list, hides the badge and clears its
		/// text.
		/// </summary>
		private async void UpdateLabels()
        {
			int nSurveysToBeCompiled = 0;
			List<Survey> surveys = await App.Database.GetSurveys(idPos);
			if (surveys != null)
            {
				foreach (Survey survey in surveys)
                {
					if (!(await App.Database.CheckIfCompiledSurvey(survey.header.Id, idVisit)))
                    {
						nSurveysToBeCompiled++;
					}
				}
			}
			this.bQuestionnairesCount.IsVisible = nSurveysToBeCompiled > 0;
			this.bQuestionnairesCount.Text = nSurveysToBeCompiled > 0 ? nSurveysToBeCompiled.ToString() : "";
		}

        protected override void OnAppearing()
        {
			// Refreshes the badge whenever the page shows again, for example after returning from
			// the survey screen with a newly compiled survey.
			UpdateLabels();
        }

		private async void OnProductsButtonClicked(object sender, EventArgs e)
		{
			// A tap while IsBusy is set is ignored; the flag is cleared once PushAsync completes,
			// so it only covers the push itself.
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			// The false flag opens the brand product flow; the competitors button passes true to
			// the same screen.
			await Navigation.PushAsync(new ProductsChooseSpaceScreen(idVisit, false));

			this.IsBusy = false;
		}

		private async void OnRankButtonClicked(object sender, EventArgs e)
		{
			// The rank and trophy buttons only show the same "function enabled soon" alert.
			await DisplayAlert(
						AppResources.Message,
						AppResources.FunctionEnableSoon,
						AppResources.Ok
					);
		}

		private async void OnTrophyButtonClicked(object sender, EventArgs e)
		{
			await DisplayAlert(
						AppResources.Message,
						AppResources.FunctionEnableSoon,
						AppResources.Ok
					);
		}

		private async void OnAnalyticsButtonClicked(object sender, EventArgs e)
		{
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			await Navigation.PushAsync(new AnalyticsMainScreen(idVisit, idPos));

			this.IsBusy = false;
		}

		private async void OnNotesButtonClicked(object sender, EventArgs e)
		{
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			await Navigation.PushAsync(new VisitNotesScreen(idPos));

			this.IsBusy = false;
		}

		private async void OnOrdersButtonClicked(object sender, EventArgs e)
		{
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			await Navigation.PushAsync(new OrderInsertOrderScreen(idVisit));

			this.IsBusy = false;
		}

		private async void OnCompetitorsButtonClicked(object sender, EventArgs e)
		{
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			await Navigation.PushAsync(new ProductsChooseSpaceScreen(idVisit, true));

			this.IsBusy = false;
		}

		private async void OnQuestionnairesButtonClicked(object sender, EventArgs e)
		{
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;

			await Navigation.PushAsync(new SurveyChooseSurveyScreen(idPos, idVisit));

			this.IsBusy = false;
		}

		/// <summary>
		/// Builds one message from every pre-check-out rule the visit's flags turn on, adding one
		/// resource line per problem, each ending in a newline. An empty string means every enabled
		/// check passed.
		/// </summary>
		private async Task<string> CheckVisitBeforeCheckout()
		{
			Visit visit = await App.Database.GetVisit(idVisit);

			string message = "";

			// Controlli inventario brand
			if (visit.doChkBrandProd)
			{
				// Brand spaces are the enabled spaces requested with false, filtered to idBrand
				// equal to 1; the competitor branch requests with true and keeps every other
				// idBrand.
				List<InventorySpace> inventorySpaces = (await App.Database.GetEnabledInventorySpaces(idPos, false)).FindAll(i => i.idBrand == 1);

				// Ricavo gli effettivi record di visita
				List<InventorySpaceVisit> inventorySpacesVisits = new List<InventorySpaceVisit>();
				foreach (InventorySpace inventorySpace in inventorySpaces)
				{
					InventorySpaceVisit inventorySpacesVisit =
						await App.Database.GetInventorySpaceVisit(visit.id, inventorySpace.localId);

					// Spaces with no visit record for this visit are skipped, so only spaces
					// actually opened during the visit are checked for products.
					if (inventorySpacesVisit != null)
					{
						inventorySpacesVisits.Add(inventorySpacesVisit);
					}
				}

				// Non ci sono inventari di brand compilati => ERRORE
				if (inventorySpacesVisits.Count == 0)
				{
                    message += AppResources.VisitHomeScreenCheckVisitBrandInventory + Environment.NewLine;
				}
				else
				{
					int productsPre;
					int productsPost;

					// The pre and post messages are added once per space, so two spaces both
					// lacking a pre inventory add the pre message twice.
					foreach (InventorySpaceVisit inventorySpacesVisit in inventorySpacesVisits)
					{
						productsPre = (await App.Database.GetInventoryProducts(
							inventorySpacesVisit.idInvSpace,
							inventorySpacesVisit.idVisit,
							(int)Constants.InventoryType.PreDOWithoutCategory)).Count;

						productsPost = (await App.Database.GetInventoryProducts(
							inventorySpacesVisit.idInvSpace,
							inventorySpacesVisit.idVisit,
							(int)Constants.InventoryType.PostDOWithoutCategory)).Count;

						if (visit.doInvPre && productsPre == 0)
						{
                            message += AppResources.VisitHomeScreenCheckVisitBrandPreInventory + Environment.NewLine;
						}

						if (visit.doInvPost && productsPost == 0)
						{
                            message += AppResources.VisitHomeScreenCheckVisitBrandPostInventory + Environment.NewLine;
						}
					}
				}
			}

			// Controlli inventario concorrenti
			if (visit.doChkCompetitorProd)
			{
				List<InventorySpace> inventorySpaces = (await App.Database.GetEnabledInventorySpaces(idPos, true)).FindAll(i => i.idBrand != 1);

				// Ricavo gli effettivi record di visita
				List<InventorySpaceVisit> inventorySpacesVisits = new List<InventorySpaceVisit>();
				foreach (InventorySpace inventorySpace in inventorySpaces)
				{
					InventorySpaceVisit inventorySpacesVisit =
						await App.Database.GetInventorySpaceVisit(visit.id, inventorySpace.localId);

					if (inventorySpacesVisit != null)
					{
						inventorySpacesVisits.Add(inventorySpacesVisit);
					}
				}

				// Non ci sono inventari di concorrenti compilati => ERRORE
				if (inventorySpacesVisits.Count == 0)
				{
                    message += AppResources.VisitHomeScreenCheckVisitCompetitorsInventory + Environment.NewLine;
				}
				else
				{
					int productsPost;

					foreach (InventorySpaceVisit inventorySpacesVisit in inventorySpacesVisits)
					{
						productsPost = (await App.Database.GetInventoryProducts(
							inventorySpacesVisit.idInvSpace,
							inventorySpacesVisit.idVisit,
							(int)Constants.InventoryType.PostDOWithoutCategory)).Count;

						if (visit.doInvPost && productsPost == 0)
						{
                            message += AppResources.VisitHomeScreenCheckVisitCompetitorsPostInventory + Environment.NewLine;
						}
					}
				}
			}

			// Controlli ordini
			bool ordersEmpty;
			List<TelviNix.Model.Order> orders = await App.Database.GetOrder(idVisit);
			// A null order list and an empty one are both treated as no orders.
			if (orders == null || orders.Count <= 0)
			{
				ordersEmpty = true;
			}
			else
			{
				ordersEmpty = false;
			}

			if (visit.takeOrder && ordersEmpty)
			{
                message += AppResources.VisitHomeScreenCheckVisitOrders + Environment.NewLine;
			}

			// Controlli questionari
			int nSurveysToBeCompiled = 0;
			List<Survey> surveys = await App.Database.GetSurveys(idPos);
			if (surveys != null)
			{
				foreach (Survey survey in surveys)
				{
					if (!(await App.Database.CheckIfCompiledSurvey(survey.header.Id, idVisit)))
					{
						nSurveysToBeCompiled++;
					}
				}
			}

			if (visit.doSurvey && nSurveysToBeCompiled > 0)
			{
                message += AppResources.VisitHomeScreenCheckVisitSurveys + Environment.NewLine;
			}

			// Controlli merchandising
			if (visit.doChkBrandPromo)
			{
				List<InventoryPromotion> inventoryPromotionsList =
					await App.Database.GetInventoryPromotions(idVisit, false, false);

				// Non ci sono merchandising brand compilati => ERRORE
				if (inventoryPromotionsList != null && inventoryPromotionsList.Count <= 0)
				{
                    message += AppResources.VisitHomeScreenCheckVisitBrandPromotions + Environment.NewLine;
				}
			}
			if (visit.doChkCompetitorPromo)
			{
				List<InventoryPromotion> inventoryPromotionsList =
					await App.Database.GetInventoryPromotions(idVisit, true, false);

				// Non ci sono merchandising concorrenti compilati => ERRORE
				if (inventoryPromotionsList != null && inventoryPromotionsList.Count <= 0)
				{
                    message += AppResources.VisitHomeScreenCheckVisitCompetitorsPromotions + Environment.NewLine;
				}
			}

			return message;
		}

		private async void CheckOutButtonClicked(object sender, EventArgs e)
		{
			this.IsBusy = true;

			// The page waits for the popup's backParameters callback; the check-out itself
			// continues in OnCallBackPopup.
			InsertNotesPopup popup = new InsertNotesPopup();
			popup.backParameters += OnCallBackPopup;
			await PopupNavigation.Instance.PushAsync(popup, true);
			this.IsBusy = false;
			return;
		}

		private async void OnCallBackPopup(object sender, object[] parameters)
        {
            try
            {
                // A null array returns before closing the popup or changing anything in the visit.
                if (parameters == null)
                {
                    return;
                }

                await PopupNavigation.Instance.PopAsync(true);
                this.IsBusy = true;
                try
                {
                    // Push-notification lookup failures are caught and ignored, so they never stop
                    // the check-out.
                    await Task.Run(() =>
                    {
                        return ConnectionManager.DefaultManager.lookForPushNotifications(
                            Application.Current.Properties["userId"].ToString(),
                            NotificationType.checkout,
                            idPos);
                    });
                }
                catch (Exception)
                {
                }
                Visit visit = await App.Database.GetVisit(idVisit);
                // The check-out time comes from the server clock rather than the device clock.
                visit.dateCheckOut = await ConnectionManager.DefaultManager.GetServerDateTime();

                //inserimento note visita
                if (parameters[0] != null && parameters[0].ToString().Length > 0)
                {
                    VisitNote vn = new VisitNote()
                    {
                        note = parameters[0].ToString(),
                        visitId = idVisit,
                        type = 1
                    };
                    await App.Database.SaveVisitNote(vn);
                }

                if (parameters[1] != null)
                {
                    VisitRating vr = new VisitRating()
                    {
                        rating = Convert.ToDecimal(parameters[1]),
                        visitId = idVisit,
                        type = 1
                    };
                    await App.Database.SaveVisitRating(vr);
                }

                // When GPS is available and no position is found, the method returns without
                // finishing the visit. The note and rating already saved are not removed.
                if (Constants.gpsAvaialable)
                {
                    var position = await Functions.getGpsCoordinates();
                    if (position == null)
                    {
                        this.IsBusy = false;
    
                        await DisplayAlert(
                            AppResources.Warning,
                            AppResources.ChoosePosScreenGPSError,
                            AppResources.Ok
                        );

                        return;
                    }

                    visit.latCheckOut = position.Latitude;
                    visit.lngCheckOut = position.Longitude;
                }

                //foto check out
                TakePictureResult result = await Functions.takePicture();
                // An error shows an alert and an abort returns quietly; in both cases the visit
                // stays open and the user can try the check-out again.
                if (result.result == TakePictureResult.Result.Error)
                {
                    this.IsBusy = false;
                    await DisplayAlert(
                        AppResources.Error,
                        AppResources.ChoosePosScreenPhotoError,
                        AppResources.Ok
                    );
                    return;
                }
                else if (result.result == TakePictureResult.Result.Abort)
                {
                    this.IsBusy = false;
                    return;
                }

                // The photo is flagged as a check-out photo, not a check-in photo, and is tied to
                // this visit.
                Photo photo = new Photo()
                {
                    idVisit = idVisit,
                    checkIn = false,
                    checkOut = true,
                    byteArrayImage = result.image
                };
                await App.Database.SavePhoto(photo);

                visit.dateUpd = await ConnectionManager.DefaultManager.GetServerDateTime();
                // The finished state marks the visit as checked out; it is saved only after every earlier
                // step has succeeded.
                visit.state = (int)VisitState.Finished;
                await App.Database.SaveVisit(visit, true);

                this.IsBusy = false;

                // Replacing MainPage discards this page's navigation stack, so the finished visit
                // cannot be reached with back.
                Application.Current.MainPage = new MainPage();
            }
            catch (Exception ex)
            {
                // Errors are sent to the server and shown; the visit stays open and the page is
                // enabled again.
                await Task.Run(() =>
                {
                    return ConnectionManager.DefaultManager.sendError("Functions checkout " + ex.Message);
                });
                this.IsBusy = false;
                await DisplayAlert(AppResources.Error, AppResources.VisitHomeScreenCheckOutError, AppResources.Ok);
            }
		}

		/// <summary>
		/// Static so it can be called without a page instance; it reads the visit id again from the
		/// properties, as a long, and always returns true once the database call completes.
		/// </summary>
		public static async Task<bool> QuitVisit()
		{
			long idVisit = Int64.Parse(Application.Current.Properties["idVisit"].ToString());

			await App.Database.QuitVisit(idVisit);

			return true;
		}

        private async void OnPlanogramButtonClicked(object sender, EventArgs e)
        {
			if (IsBusy)
			{
				return;
			}

			this.IsBusy = true;
			
			await Navigation.PushAsync(new PlanogramChoosePlanogramScreen(idPos, idChain));

			this.IsBusy = false;
		}

        /// <summary>
        /// Returning true consumes the hardware back press, so the page stays unless the user
        /// confirms. The confirmation is dispatched to the main thread because this override cannot
        /// await. On yes, the visit is quit and the app returns to MainPage. Exceptions inside the
        /// dialog flow are swallowed, which leaves the page as it was.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    bool result = await DisplayAlert(
                        AppResources.Warning,
                        AppResources.VisitHomeScreenQuitVisitWarning,
                        AppResources.Yes,
                        AppResources.No
                    );

                    if (result)
                    {
                        await VisitHomeScreen.QuitVisit();
                        Application.Current.MainPage = new MainPage();
                    }
                }
                catch (Exception) {}
            });

            return true;
        }
    }
}
