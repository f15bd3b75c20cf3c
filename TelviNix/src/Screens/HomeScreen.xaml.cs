/*
 * Home page that shows three visit rows (mandatory, autoschedulable, closed) with their counts,
 * the number of active external promotions, and a toolbar button for uploading pending visits.
 * Each time the page appears, Init reads the user from the application properties and Populate
 * reloads everything: it optionally registers the push token, clears local visits, downloads
 * visits, surveys, contacts and promotions, and rebuilds the list. The visit lists that Populate
 * fills are the fields OnItemSelected later passes to ChoosePosScreen. SyncButtonClicked uploads
 * pending visits and then calls Populate again. StateActivityIndicator dims and disables the list
 * and promotion panel while any of this work runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using Plugin.Connectivity;
using TelviNix.Model;
using SQLite;
using System.Drawing;
using TelviNix.Resx;
using System.Collections.ObjectModel;
using TelviNix.Manager;
using Rg.Plugins.Popup.Services;
using Syncfusion.SfChart.XForms;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Essentials;
using Plugin.FirebasePushNotification;

namespace TelviNix.Screens
{
	public partial class HomeScreen : ContentPage
	{
		private ObservableCollection<VisitDisplay> visits;
		private string userId;
		private string userName;
		/// <summary>
		/// Count of locally stored visits awaiting upload, set by Populate; it drives the toolbar
		/// text and icon and lets SyncButtonClicked stop early at zero.
		/// </summary>
		private int numberVisitsToSync;
		/// <summary>
		/// Guards against overlapping syncs; every exit path of SyncButtonClicked resets it.
		/// </summary>
		private bool isSynchronizing;
		private List<Visit> mandatoryVisits = new List<Visit>();
		private List<Visit> autoschedulableVisits = new List<Visit>();
		private List<Visit> closedVisits = new List<Visit>();

		/// <summary>
		/// One list row; Section holds a Procedure value cast to int, which OnItemSelected uses to
		/// choose the visit list to open.
		/// </summary>
		public class VisitDisplay
		{
			public string Source { get; set; }
			public string Text { get; set; }
			public int Counter { get; set; }
			public int Section { get; set; }
		}

		public HomeScreen()
		{
			this.InitializeComponent();

			// numberVisitsToSync is still 0 here, so the button starts green with a count of 0
			// until Populate updates it; on iOS the 32-pixel icon files are used.
			var tbi = new ToolbarItem {
				Icon = Device.RuntimePlatform == "iOS" ? (FileImageSource)(numberVisitsToSync == 0 ? "syncGreen32.png" : "syncRed32.png") : (FileImageSource)(numberVisitsToSync == 0 ? "syncGreen.png" : "syncRed.png"),
				Text = AppResources.VisitsToSynchronize + ": " + numberVisitsToSync.ToString(),
				Command = new Xamarin.Forms.Command(SyncButtonClicked)
			};

			this.ToolbarItems.Add(tbi);
		}

		protected override void OnAppearing()
		{
			// Runs on every appearance, including a return from a pushed screen, so the data
			// reloads each time; Init is async void, so this method does not wait for it.
			Init();
		}

		async void Init()
		{
			// Both keys must already be stored, since the Properties indexer throws when a key is
			// missing.
			userId = Xamarin.Forms.Application.Current.Properties["userId"].ToString();
			userName = Xamarin.Forms.Application.Current.Properties["userName"].ToString();
			lTitle.Text = AppResources.Welcome + ", " + userName;
			await Populate();
		}

		public async Task Populate()
		{
			StateActivityIndicator(true);
			lDownloading.Text = AppResources.DownloadingRegisterForPushNotifications;
			lblActivePromo.Text = AppResources.ActivePromotion;

			if(Constants.mustSynchronizeToken)
			{
				await ConnectionManager.DefaultManager.registerForPushNotifications(Xamarin.Forms.Application.Current.Properties["userId"].ToString(), CrossFirebasePushNotification.Current.Token);
			}


			lDownloading.Text = AppResources.DownloadingVisits;
			ConnectionManager apiManager = ConnectionManager.DefaultManager;
			// Local cleanup happens before the downloads, so the counts below reflect a fresh
			// state.
			if(!Constants.AllowKeepOpenedVisitsWhenRestart)
			{
				await App.Database.DeleteOpenedVisits();
			}
			await App.Database.DeleteOldVisits();
			// Mandatory visits are planned plus confirmed, so 3 planned and 2 confirmed give a
			// counter of 5.
			mandatoryVisits = await apiManager.getPlannedVisits(userId);
			mandatoryVisits.AddRange(await apiManager.getConfirmedVisits(userId));
			autoschedulableVisits = await apiManager.getAutoschedulableVisits(userId);
			closedVisits = await App.Database.GetMandatoryVisitsByState((int)VisitState.Finished);
			var toSyncVisits = await App.Database.GetSynchroVisits();
			numberVisitsToSync = toSyncVisits.Count;

			// Finished visits with no upload date should equal the pending-sync count; if they
			// differ, say 4 against 3, an error is reported and loading continues.
			if(closedVisits.FindAll(v => v.dateSynchroUpload == null).Count != numberVisitsToSync)
			{
				await apiManager.sendError(string.Format("Mismatch closed visits sync: {0} - {1}", closedVisits.FindAll(v => v.dateSynchroUpload == null).Count, numberVisitsToSync));
			}

			// Surveys and contacts are fetched one point of sale at a time, so load time grows
			// with the number of mandatory visits.
			foreach(Visit visit in mandatoryVisits)
			{
				await apiManager.getSurveys(userId, visit.idPos);
				await apiManager.getContacts(visit.idPos);
			}

			visits = new ObservableCollection<VisitDisplay>();
			visits.Add(new VisitDisplay { Section = (int)Procedure.MandatoryVisits, Source = "mandatoryJob.png", Text = AppResources.MandatoryJobs, Counter = mandatoryVisits.Count });
			visits.Add(new VisitDisplay { Section = (int)Procedure.AutoschedulableVisits, Source = "autoschedulableJob.png", Text = AppResources.AutoschedulableJobs, Counter = autoschedulableVisits.Count });
			visits.Add(new VisitDisplay { Section = (int)Procedure.ClosedVisits, Source = "closedJob.png", Text = AppResources.ClosedJobs, Counter = closedVisits.Count });

			lvVisits.ItemsSource = visits;
			// Clears the selection after each tap and ignores taps with no item.
			lvVisits.ItemTapped += (sender, e) =>
			{
				if (e.Item == null)
				{
					return;
				}
				((ListView)sender).SelectedItem = null;
			};

			// Item 0 is the sync button added in the constructor.
			if(ToolbarItems.Count > 0)
			{
				ToolbarItems[0].Text = AppResources.VisitsToSynchronize + ": " + numberVisitsToSync.ToString();
				ToolbarItems[0].Icon = Device.RuntimePlatform == "iOS" ? (FileImageSource)(numberVisitsToSync == 0 ? "syncGreen32.png" : "syncRed32.png") : (FileImageSource)(numberVisitsToSync == 0 ? "syncGreen.png" : "syncRed.png");
			}

			lDownloading.Text = AppResources.DownloadingActivePromotions;
			// The promotion counter is read back from the local database after the download, not
			// from the download result.
			await ConnectionManager.DefaultManager.DownloadingExternalPromotion(Xamarin.Forms.Application.Current.Properties["userId"].ToString(), DateTime.UtcNow);
			List<ExternalPromotion> externalPromotions = await App.Database.GetAllExternalPromotions(false);
			lblCounter.Text = externalPromotions.Count().ToString();
			slPromo.IsVisible = true;

			StateActivityIndicator(false);
		}

		async void OnItemSelected(object sender, ItemTappedEventArgs e)
		{
			// The page is disabled during navigation so repeated taps cannot push several screens.
			slHome.IsEnabled = false;
			var visit = (VisitDisplay)((ListView)sender).SelectedItem;

			// A Section that matches none of the cases pushes nothing and simply re-enables the
			// page.
			switch (visit.Section)
			{
				case (int)Procedure.MandatoryVisits:
					await Navigation.PushAsync(new ChoosePosScreen(visit.Section, mandatoryVisits));
					break;
				case (int)Procedure.AutoschedulableVisits:
					await Navigation.PushAsync(new ChoosePosScreen(visit.Section, autoschedulableVisits));
					break;
				case (int)Procedure.ClosedVisits:
					await Navigation.PushAsync(new ChoosePosScreen(visit.Section, closedVisits));
					break;
			}

			slHome.IsEnabled = true;
		}

		async void SyncButtonClicked()
		{
			if (isSynchronizing)
			{
				return;
			}
			isSynchronizing = true;

			// Both the device connectivity check and Constants.networkAvailable must be true.
			if (!(CrossConnectivity.Current.IsConnected && Constants.networkAvailable))
			{
				await this.DisplayAlert(AppResources.Warning, AppResources.InternetConnectionNeeded, AppResources.Ok);
				isSynchronizing = false;
				return;
			}

			if (numberVisitsToSync == 0)
			{
				await this.DisplayAlert(AppResources.Information, AppResources.HomeScreenSyncNoVisits, AppResources.Ok);
				isSynchronizing = false;
				return;
			}

			bool res = await this.DisplayAlert(AppResources.Confirm, AppResources.HomeScreenSyncButtonMessage, AppResources.Yes, AppResources.No);

			if (!res)
			{
				isSynchronizing = false;
				return;
			}

			ConnectionManager apiManager = ConnectionManager.DefaultManager;

			StateActivityIndicator(true);
			lDownloading.Text = AppResources.SynchronizationWithServer;
			// lSynchro is handed to the manager for progress text and is cleared once it returns.
			var syncResult = await apiManager.NewSynchronize(lSynchro);

			lSynchro.Text = "";
			StateActivityIndicator(false);

			// Results other than Ok and Ko show no message.
			if (syncResult == ConnectionManager.SynchronizationResult.Ok)
			{
				await this.DisplayAlert(AppResources.Confirm, AppResources.HomeScreenSyncResultOk, AppResources.Ok);
			}
			else if (syncResult == ConnectionManager.SynchronizationResult.Ko)
			{
				await this.DisplayAlert(AppResources.Confirm, AppResources.HomeScreenSyncResultKo, AppResources.Ok);
			}

			// The flag is cleared before the reload, and Populate then recounts the visits still
			// pending.
			isSynchronizing = false;
			await Populate();
		}

		private async void ShowPromotions(object sender, EventArgs e)
		{
			List<ExternalPromotion> externalPromotions = await App.Database.GetAllExternalPromotions(false);
			// With no stored promotions, tapping does nothing.
			if(externalPromotions.Count > 0)
			{
				await Navigation.PushAsync(new ChooseExternalPromotionScreen(externalPromotions));
			}
		}

		/// <summary>
		/// True shows the spinner and dims the list and promotion panel to 0.2 opacity while
		/// disabling them; false restores full opacity and input.
		/// </summary>
		public void StateActivityIndicator(bool enable)
		{
			slIndicator.IsVisible = enable;
			ai.IsVisible = enable;
			ai.IsRunning = enable;
			lvVisits.Opacity = enable ? 0.2 : 1;
			lvVisits.IsEnabled = !enable;
			slPromo.Opacity = enable ? 0.2 : 1;
			slPromo.IsEnabled = !enable;
		}
	}
}
