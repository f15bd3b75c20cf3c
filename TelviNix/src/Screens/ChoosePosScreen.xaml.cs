/*
 * Shows one section of the user's visits as a list: confirmed visits, visits the user can
 * schedule, or closed visits. The constructor sorts the incoming list for the section, and
 * Populate turns it into display rows, remembering which list it showed. Tapping a row calls
 * BeginVisit, which branches on the section. For confirmed visits it runs checks and a GPS and
 * photo check-in, then replaces the main page. Schedulable visits open a date popup whose callback
 * schedules the visit on the server. Closed visits open a PDF popup. Swiping records a row index
 * that the row icons use to reschedule a visit or show a map.
 */
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Utility;
using Rg.Plugins.Popup.Services;
using Syncfusion.ListView.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Resx;
using static TelviNix.Screens.Templates.OnScreenViews.CustomActivityIndicator;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using TelviNix.Popup;
using Plugin.Geolocator.Abstractions;
using Plugin.Geolocator;
using Plugin.Connectivity;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChoosePosScreen : ContentPage
    {
        /// <summary>
        /// Procedure value given to the constructor; Populate and BeginVisit branch on it.
        /// </summary>
        private int section;
        /// <summary>
        /// Sort direction read by FilterOrderVisits; it starts true to match the ascending initial
        /// sort.
        /// </summary>
        private bool ascendingOrder = true;

        /// <summary>
        /// Visit chosen in the schedulable section, kept from BeginVisit opening the date popup
        /// until OnCallBackPopup receives the date.
        /// </summary>
        private Visit autoSchedulableVisit = null;
        /// <summary>
        /// Full sorted list; search, filters and refreshes always start from it rather than from
        /// the rows on screen.
        /// </summary>
        private List<Visit> visits;
        /// <summary>
        /// List last passed to Populate; each row's Index is a position in this list, so it must
        /// stay in step with poss.
        /// </summary>
        private List<Visit> visitsDisplayed;
        /// <summary>
        /// Index of the last tapped row, used by OnCallBackPopup to find that visit in
        /// visitsDisplayed.
        /// </summary>
        private int index;
        /// <summary>
        /// Row index from the last finished swipe, or -1 during a swipe; the icon tap handler
        /// ignores taps while it is negative.
        /// </summary>
        private int itemIndex = -1;
        /// <summary>
        /// Keystroke counter used by InputTextChanged to run only the last search in a burst.
        /// </summary>
        private int nTextChanged;

        /// <summary>
        /// The section must be one of the three cases below, otherwise this.visits stays null when
        /// Populate runs.
        /// </summary>
        public ChoosePosScreen(int section, List<Visit> visits, int idVisit = 0)
        {
      	    	InitializeComponent ();

			switch (section)
            {
                case (int)Procedure.MandatoryVisits:
                    Title = AppResources.ChoosePosScreenTitleConfirmedVisits;
					lvPointOfSales.AllowSwiping = true;

					List<FilterOrderMethod> filterByDates = new List<FilterOrderMethod>();
					filterByDates.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.All, Text = AppResources.All });
					filterByDates.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.ThisWeek, Text = AppResources.ThisWeek });
					filterByDates.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.NextWeek, Text = AppResources.NextWeek });
					filterByDates.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.ThisMonth, Text = AppResources.ThisMonth });
					pFilterDate.ItemsSource = filterByDates;

					// Both pickers get a selection here because FilterOrderVisits casts their
					// SelectedItem without a null check.
					pFilterDate.SelectedIndex = 0;

					List<FilterOrderMethod> orderMethod = new List<FilterOrderMethod>();
					orderMethod.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.DateConfirmed, Text = AppResources.VisitDate });
					orderMethod.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.PosName, Text = AppResources.POSName });
					orderMethod.Add(new FilterOrderMethod() { Index = FilterOrderMethod.IndexNumber.LastVisitDate, Text = AppResources.LastVisitsDate });
					pOrderMethods.ItemsSource = orderMethod;

					pOrderMethods.SelectedIndex = 0;
					gOrdering.IsVisible = true;

					// Ascending by confirmed date matches ascendingOrder and the first order
					// option; visits with no confirmed date sort first.
					this.visits = visits.OrderBy(v => v.dateConfirmedForExec).ToList();

                    break;
                case (int)Procedure.AutoschedulableVisits:
                    Title = AppResources.ChoosePosScreenTitleAutoscheduledVisits;
					lvPointOfSales.AllowSwiping = true;
					// Oldest last visit first; visits never visited, with a null date, come before
					// all others.
					this.visits = visits.OrderBy(v => v.lastVisitDate).ToList();
                    break;
                case (int)Procedure.ClosedVisits:
                    Title = AppResources.ChoosePosScreenTitleClosedVisits;
					// Most recently uploaded first; visits not yet uploaded, with a null date,
					// fall to the end.
					this.visits = visits.OrderByDescending(v => v.dateSynchroUpload).ToList();
                    break;
            }

            // Assigned before Populate because Populate reads this.section for the warning flag,
            // icon and edit flag.
            this.section = section;
            Populate(this.visits);
        }

        private ObservableCollection<POSDisplay> poss;

        /// <summary>
        /// Builds a new row collection on every call and records the list as visitsDisplayed. Row i
        /// comes from visits[i]. For example, a search result of three visits gives rows 0 to 2
        /// that point into that result, not into this.visits.
        /// </summary>
        public void Populate(List<Visit> visits)
        {

            visitsDisplayed = visits;

            IsBusy = true;

            poss = new ObservableCollection<POSDisplay>();
            int i = 0;

            foreach (Visit v in visits)
            {
                // Getting the current culture info of the device
                CultureInfo userCulture = CultureInfo.CurrentCulture;
                // Empty defaults mean that if reading city or address throws, the row is still
                // added with blank text.
                string city = "";
                string address = "";

                try
                {
                    city = v.pos.City;
                    address = v.pos.ZipCode + ", " + v.pos.Address;
                }
                catch (Exception e) { }

                // A business name with the nine-character prefix tested here loses it. Dates are
                // shown as local short dates in the device culture. Warning is set only for
                // confirmed visits whose date is today or earlier. In open sections the icon is a
                // tick after check-out, play after check-in only, otherwise an arrow. In the
                // closed section the icon is a tick once uploaded. The confirmed date is editable
                // only for confirmed visits that are neither checked in nor out.
                poss.Add(new POSDisplay()
                {
                    PosName = v.pos.BusinessName.StartsWith("ZENDUSER ") ? v.pos.BusinessName.Substring(9) : v.pos.BusinessName,
                    PosLat = v.pos.Lat,
                    PosLng = v.pos.Lng,
                    PosCity = city,
                    PosAddress = address,
                    DateConfirmed = v.dateConfirmedForExec == null ? "" : ((DateTime)v.dateConfirmedForExec).ToLocalTime().ToString("d", userCulture),
                    DateFrom = v.dateReqFrom.ToLocalTime().ToString("d", userCulture),
                    DateTo = v.dateReqTo.ToLocalTime().ToString("d", userCulture),
                    LastVisitDate = AppResources.LastVisitsDate + ": " + (v.lastVisitDate == null ? "-" : ((DateTime)v.lastVisitDate).ToLocalTime().ToString("d", userCulture)),
                    IsSpan = v.dateConfirmedForExec == null,
                    State = v.state,
                    Warning = (v.dateConfirmedForExec != null && this.section == (int)Procedure.MandatoryVisits) ? ((DateTime)v.dateConfirmedForExec).Date <= DateTime.UtcNow.Date : false,
                    Img = this.section != (int)Procedure.ClosedVisits ? (v.dateCheckOut != null ? "greenTick.png" : v.dateCheckIn != null ? "play.png" : "blueArrow.png") : (v.dateSynchroUpload == null ? "blueArrow.png" : "greenTick.png"),
                    Index = i,
                    CanEditDateConfirmedForExec = this.section == (int)Procedure.MandatoryVisits ? (v.dateCheckOut == null && v.dateCheckIn == null) : false,
                    IdVisit = v.id,
                });
                // Counts the position in visits, which becomes the row's Index.
                i++;
            }

            // A new collection replaces the old one, so rows from an earlier call are dropped all
            // at once.
            lvPointOfSales.ItemsSource = poss;
            IsBusy = false;
        }

        /// <summary>
        /// Debounces typing: each change bumps the counter, waits one second, and goes on only if
        /// no later change came. Typing two letters quickly gives calls holding 1 and 2. After the
        /// delay the first sees 2 and stops, and only the second searches.
        /// </summary>
        private async void InputTextChanged(object sender, TextChangedEventArgs e) {

            nTextChanged++;
            var localTextChanged = nTextChanged;

            await Task.Delay(1000);

            if (nTextChanged == localTextChanged) {

                // Lower-cases both sides so the match ignores case.
                string searchedText = eSearch.Text.ToLower();

                // Text of one character or less shows the full list again. A match on name,
                // address, zip code or city keeps this.visits' order and ignores the date and
                // order pickers.
                if (eSearch.Text.Length > 1)
                {

                    Populate(this.visits.FindAll(v =>
                     v.pos.BusinessName.ToLower().Contains(searchedText) ||
                     v.pos.Address.ToLower().Contains(searchedText) ||
                     v.pos.ZipCode.ToLower().Contains(searchedText) ||
                     v.pos.City.ToLower().Contains(searchedText)));

                }
                else
                {
                    Populate(this.visits);
                }
            }

        }

        /// <summary>
        /// The flag lets OnCallBackPopup start a visit it has just scheduled through the
        /// confirmed-visit path, even from the schedulable section.
        /// </summary>
        private async Task BeginVisit(Visit visit, bool beginAutoschedulableVisit = false)
        {

            if (section == (int)Procedure.MandatoryVisits || beginAutoschedulableVisit)
            {

                // Stops when the database check for this point of sale returns true.
                if (await App.Database.CheckVisitNotSynchronized(visit.idPos))
                {
                    await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenSynchroError, AppResources.Ok);
                    return;
                }

                // Two gates block the start: the pending count reaching
                // Constants.maxVisitsNotSynchronized, or, below that, the last-visit check being
                // true while the count is above zero. With a limit of 5, five pending visits block
                // the start. Two pending visits block it only if the check is true. Zero pending
                // never block it.
                var numberVisitsToSync = (await App.Database.GetSynchroVisits()).Count;
                var isSomeError = numberVisitsToSync >= Constants.maxVisitsNotSynchronized;

                if (!isSomeError)
                {
                    isSomeError = (await App.Database.CheckLastVisitNotSynchronized() && numberVisitsToSync > 0);
                }

                if (isSomeError)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenMaxVisitsNotSynchroError, AppResources.Ok);
                    return;
                }
                

                // A checked-out visit does nothing here. A visit checked in but not out skips the
                // check-in block and resumes straight at the table clearing below.
                if (visit.dateCheckOut == null)
                {
                    if (visit.dateCheckIn == null)
                    {
                        var r = await DisplayAlert(AppResources.Confirm, AppResources.ChoosePosScreenConfirmMessage, AppResources.Yes, AppResources.No);
                        if (!r)
                        {
                            return;
                        }

                        // Every early return below resets IsBusy before leaving.
                        IsBusy = true;
                        
                        Plugin.Geolocator.Abstractions.Position position = null;
                        // GPS is asked to turn on when geolocation is off, and always on iOS. A
                        // null position stops the check-in before anything is saved.
                        if (Constants.gpsAvaialable)
                        {
                            if (!CrossGeolocator.Current.IsGeolocationEnabled || (Device.RuntimePlatform == "iOS"))
                            {
                                await Functions.turnOnGps();
                            }

                            position = await Functions.getGpsCoordinates();
                            if (position == null)
                            {
                                IsBusy = false;
                                await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenGPSError, AppResources.Ok);
                                return;
                            }

                            visit.latCheckIn = position.Latitude;
                            visit.lngCheckIn = position.Longitude;
                        }

                        // The notification lookup runs on the thread pool, and its exceptions are
                        // swallowed so check-in goes on.
                        try
                        {
                            await Task.Run(() => { return ConnectionManager.DefaultManager.lookForPushNotifications(Application.Current.Properties["userId"].ToString(), NotificationType.checkin, visit.idPos); });
                        }
                        catch (Exception ex) { }

                        var result = await Functions.takePicture();

                        // Error and Abort both stop before the photo or visit is saved; only Error
                        // shows a message.
                        if (result.result == TakePictureResult.Result.Error) {
                            IsBusy = false;
                            await DisplayAlert(AppResources.Error, AppResources.ChoosePosScreenPhotoError, AppResources.Ok);
                            return;
                        } else if (result.result == TakePictureResult.Result.Abort) {
                            IsBusy = false;
                            return;
                        }

                        // Stored as the check-in photo of this visit.
                        Photo photo = new Photo() {
                            idVisit = visit.id,
                            checkIn = true,
                            checkOut = false,
                            byteArrayImage = result.image
                        };

                        await App.Database.SavePhoto(photo);

                        // Both times come from separate server calls. Clearing dateSynchroUpload
                        // marks the visit as not uploaded, which the closed section checks.
                        visit.dateCheckIn = await ConnectionManager.DefaultManager.GetServerDateTime();
                        visit.dateUpd = await ConnectionManager.DefaultManager.GetServerDateTime();
                        visit.dateSynchroUpload = null;
                        // A planned visit also gets its confirmed date set to now.
                        if (visit.state == (int)VisitState.PLANNED) {
                            visit.dateConfirmedForExec = DateTime.UtcNow;
                        }

                        await App.Database.SaveVisit(visit);

                        // Optional download. It needs both network flags, then reports how many
                        // last-inventory products the point of sale now has.
                        var resultDownloadInventories = await DisplayAlert(AppResources.Confirm, AppResources.DownloadLastInventoriesMsg, AppResources.Yes, AppResources.No);

                        if (resultDownloadInventories)
                        {
                            if (Constants.networkAvailable && CrossConnectivity.Current.IsConnected)
                            {
                                await ConnectionManager.DefaultManager.DownloadLastVisitInventories(visit);
                                var data = await App.Database.GetLastInventoryProductsByIdPos(visit.idPos);
                                await DisplayAlert(AppResources.Confirm, data.Count.ToString() + " " + AppResources.ProductsDownloaded, AppResources.Ok);
                            }
                            else
                            {
                                await DisplayAlert(AppResources.Warning, AppResources.InternetConnectionNeeded, AppResources.Ok);
                            }
                        }

                        IsBusy = false;
                    }

                    // Runs on a fresh check-in and on a resume, so the visit page always opens
                    // with empty stock, sell-out and share tables.
                    await App.Database.DeleteStock();
                    await App.Database.DeleteSellOut();
                    await App.Database.DeleteShare();

                    // The id is kept in application properties, and MainPage is replaced, not
                    // pushed.
                    Application.Current.Properties["idVisit"] = visit.id;
                    
                    Application.Current.MainPage = new MainPageVisit(visit.idPos);
                }

            } else if (section == (int)Procedure.AutoschedulableVisits) {
                // Kept for OnCallBackPopup. The popup allows any date from now on.
                autoSchedulableVisit = visit;

                var chooseDatePopup = new PopupScreens.ChooseDateAutoschedulableVisitPopup(DateTime.Now, DateTime.MaxValue);
                chooseDatePopup.backParameters += new EventHandler<object[]>(OnCallBackPopup);
                await PopupNavigation.Instance.PushAsync(chooseDatePopup, true);
            } else if (section == (int)Procedure.ClosedVisits) {
                // Only uploaded visits can be sent as a PDF.
                if (visit.dateSynchroUpload != null)
                {
                    var sendByEmailPopup = new Popup.SendPdfVisitPopup(visit.id);
                    await PopupNavigation.Instance.PushAsync(sendByEmailPopup, true);
                }
                else
                {
                    await DisplayAlert(AppResources.Warning, AppResources.SendEmailPdfErrorVisitNotSynchronized, AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Expects the chosen DateTime at position 0 and the calendar flag at position 1; other
        /// types make the casts throw.
        /// </summary>
        private async void OnCallBackPopup(object sender, object[] parameters)
        {
            DateTime dt = (DateTime)parameters[0];
            bool saveCalendar = (bool)parameters[1];

            // CLOSE POPUP
            await PopupNavigation.Instance.PopAllAsync();

            IsBusy = true;
            // The chosen day is read as UTC midnight and converted to local time. At UTC+2 that is
            // 02:00 the same day; at UTC-5 it is 19:00 the day before. dateReqFrom is reread as
            // UTC in the same way.
            autoSchedulableVisit.dateConfirmedForExec = DateTime.SpecifyKind(dt.Date, DateTimeKind.Utc).ToLocalTime();
            autoSchedulableVisit.dateReqTo = DateTime.SpecifyKind(dt.Date, DateTimeKind.Utc).ToLocalTime();
            autoSchedulableVisit.dateReqFrom = DateTime.SpecifyKind(autoSchedulableVisit.dateReqFrom, DateTimeKind.Utc).ToLocalTime();
            // Scheduling turns the visit into a confirmed one.
            autoSchedulableVisit.type = (int)VisitType.Mandatory;
            autoSchedulableVisit.dateSynchroUpload = null;
            autoSchedulableVisit.dateUpd = DateTime.UtcNow;

            //SHEDULE VISIT ON SERVER
            int newIdVisit = await ConnectionManager.DefaultManager.scheduleVisit(autoSchedulableVisit);

            // A returned id of 0 counts as failure, and nothing is saved locally.
            if (newIdVisit == 0)
            {
                await DisplayAlert(AppResources.Warning, AppResources.InternetConnectionNeeded, AppResources.Ok);
                IsBusy = false;
                return;
            }

            // This check runs after the server call, and failing it returns before the local save.
            if (!Constants.networkAvailable || !CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert(AppResources.Warning, AppResources.InternetConnectionNeeded, AppResources.Ok);
                IsBusy = false;
                return;
            }

            //DownloadData
            string userId = Application.Current.Properties["userId"].ToString();

            // Pulls inventory spaces, surveys and contacts for the point of sale. Planograms
            // follow only when the visit carries its point of sale.
            await ConnectionManager.DefaultManager.getEnabledInventorySpaces(autoSchedulableVisit.idPos);
            await ConnectionManager.DefaultManager.getSurveys(userId, autoSchedulableVisit.idPos);
            await ConnectionManager.DefaultManager.getContacts(autoSchedulableVisit.idPos);

            var pos = autoSchedulableVisit.pos;
            if (pos != null)
            {
                if (!Constants.networkAvailable || !CrossConnectivity.Current.IsConnected)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.InternetConnectionNeeded, AppResources.Ok);
                    IsBusy = false;
                    return;
                }


                await ConnectionManager.DefaultManager.getPlanograms(pos.IdChain, pos.Id);
            }
          


            // The server id replaces the local one before saving, so later lookups by newIdVisit
            // find this record.
            autoSchedulableVisit.id = newIdVisit;

            await App.Database.SaveVisit(autoSchedulableVisit);

            // Adds a calendar entry with 60 as its duration argument. A failure only warns and
            // does not undo the scheduling.
            if (saveCalendar)
            {
                var result = await Functions.AddToCalendar(dt, 60, pos.BusinessName, pos.Address + " " + pos.City);
                if (!result)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenSaveCalendarError, AppResources.Ok);
                }
            }
            IsBusy = false;

            // When the chosen date is today, the saved visit is reloaded and started at once. That
            // path can replace MainPage.
            if (dt.Date.CompareTo(DateTime.Now.Date) == 0)
            {
                Application.Current.Properties["idVisit"] = autoSchedulableVisit.id;
                Visit v = await App.Database.GetVisit(newIdVisit);
                await BeginVisit(v, true);
            }
            // Removes the tapped row's visit from the full list, found through index in the shown
            // list, then redraws the full list.
            var visitOnDisplay = visitsDisplayed[this.index];
            visits.Remove(visitOnDisplay);
            Populate(visits);
        }

        /// <summary>
        /// Acts only after a swipe has set itemIndex and only for image taps. ClassId picks the
        /// action: iSettings opens a date popup handled by PopupBackParameters, and iMap opens a
        /// map at the row's coordinates.
        /// </summary>
        private async void TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            if (itemIndex >= 0 && sender != null && sender is FFImageLoading.Forms.CachedImage) { 

                POSDisplay posDisplay = poss[itemIndex];

                if ((sender as FFImageLoading.Forms.CachedImage).ClassId == "iSettings") {
                    var popup = new PopupScreens.ChooseDateAutoschedulableVisitPopup(DateTime.Now, DateTime.MaxValue);
                    popup.backParameters += new EventHandler<object[]>(PopupBackParameters);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                } else if ((sender as FFImageLoading.Forms.CachedImage).ClassId == "iMap") {
                    var popup = new Popup.ViewMapPopupPage(posDisplay.PosLat, posDisplay.PosLng, posDisplay.PosName);
                    await PopupNavigation.Instance.PushAsync(popup, true);
                }
            }
        }

        /// <summary>
        /// Row model whose texts Populate formats in advance. Index is the row's position in
        /// visitsDisplayed.
        /// </summary>
        private class POSDisplay
        {
            public int Index { get; set; }
            public string PosName { get; set; }
            public string PosCity { get; set; }
            public string PosAddress { get; set; }
            public decimal PosLat { get; set; }
            public decimal PosLng { get; set; }
            public string DateFrom { get; set; }
            public string DateTo { get; set; }
            public string DateConfirmed { get; set; }
            public string Img { get; set; }
            public bool IsSpan { get; set; }
            public bool Warning { get; set; }
            public bool CanEditDateConfirmedForExec { get; set; }
            public long State { get; set; }
            public long IdVisit { get; set; }
            public string LastVisitDate { get; set; }
        }

        /// <summary>
        /// Item for both pickers. The first three enum values are order options and the last four
        /// are date filters.
        /// </summary>
        private class FilterOrderMethod
        {
            public enum IndexNumber
            {
                DateConfirmed,
                PosName,
                LastVisitDate,
                All,
                ThisWeek,
                NextWeek,
                ThisMonth
            }

            public IndexNumber Index { get; set; }
            public string Text { get; set; }
        }

        private void OrderButtonTapped(object sender, EventArgs e)
        {
            // The flag is flipped and the arrow turned, and then the sort runs with the new
            // direction. Rotation 180 goes with ascendingOrder true, matching the XAML default.
            try
            {
                ascendingOrder = !ascendingOrder;
                this.iOrderArrow.Rotation = ascendingOrder ? 180 : 0;
                this.FilterOrderVisits();
            }
            catch (Exception ex)
            {
            }
        }

        private void FilterPickerChanged(object sender, EventArgs e)
        {
            try
            {
                this.FilterOrderVisits();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Filters the full list by the date picker, sorts it by the order picker in the current
        /// direction, and shows the result. Day bounds use the UTC date.
        /// </summary>
        private void FilterOrderVisits() 
        {

            var filterDateIndexNumber = ((FilterOrderMethod)pFilterDate.SelectedItem).Index;

            var firstDate = DateTime.UtcNow.Date;
            var lastDate = DateTime.UtcNow.Date;
            var filteredVisits = this.visits;
            switch (filterDateIndexNumber) {
                case FilterOrderMethod.IndexNumber.ThisWeek:
                    // DayOfWeek counts Sunday as 0, so (DayOfWeek + 6) % 7 days back is Monday: for a
                    // Wednesday (3) -2 days, for a Sunday -6 days. Sunday is six days later.
                    firstDate = firstDate.AddDays(-(((int)firstDate.DayOfWeek + 6) % 7));
                    lastDate = firstDate.AddDays(6);
                    // Visits with no confirmed date fail the comparisons and drop out. lastDate is
                    // midnight, so a time later on that last day is excluded.
                    filteredVisits = this.visits.Where(v => v.dateConfirmedForExec >= firstDate && v.dateConfirmedForExec <= lastDate).ToList();
                break;
                case FilterOrderMethod.IndexNumber.NextWeek:
                    // Seven days past this week's Monday is next Monday, and lastDate is six days
                    // after that.
                    firstDate = firstDate.AddDays(-(((int)firstDate.DayOfWeek + 6) % 7) + 7);
                    lastDate = firstDate.AddDays(6);
                    filteredVisits = this.visits.Where(v => v.dateConfirmedForExec >= firstDate && v.dateConfirmedForExec <= lastDate).ToList();
                    break;
                case FilterOrderMethod.IndexNumber.ThisMonth:
                    // Last day is the first of next month minus one. For February in a non-leap
                    // year that gives the 1st to the 28th.
                    firstDate = new DateTime(firstDate.Year, firstDate.Month, 1);
                    lastDate = firstDate.AddMonths(1).AddDays(-1);
                    filteredVisits = this.visits.Where(v => v.dateConfirmedForExec >= firstDate && v.dateConfirmedForExec <= lastDate).ToList();
                    break;
                // All keeps the full list unfiltered.
                default:

                break;
            }

            // Name sorting uses the default string comparison; visits without dates sort first
            // ascending and last descending.
            var filterOrderMethodIndexNumber = ((FilterOrderMethod)pOrderMethods.SelectedItem).Index;

            switch (filterOrderMethodIndexNumber) {
                case FilterOrderMethod.IndexNumber.DateConfirmed:
                    if (!ascendingOrder) {
                        Populate(filteredVisits.OrderByDescending(v => v.dateConfirmedForExec).ToList());
                    } else {
                        Populate(filteredVisits.OrderBy(v => v.dateConfirmedForExec).ToList());
                    }
                break;
                case FilterOrderMethod.IndexNumber.LastVisitDate:
                    if (!ascendingOrder) {
                        Populate(filteredVisits.OrderByDescending(v => v.lastVisitDate).ToList());
                    } else {
                        Populate(filteredVisits.OrderBy(v => v.lastVisitDate).ToList());
                    }
                break;
                case FilterOrderMethod.IndexNumber.PosName:
                    if (!ascendingOrder) {
                        Populate(filteredVisits.OrderByDescending(v => v.pos.BusinessName).ToList());
                    } else {
                        Populate(filteredVisits.OrderBy(v => v.pos.BusinessName).ToList());
                    }
                break;
            }
        }


        /// <summary>
        /// itemIndex comes from the last swipe and indexes the rows now shown. The visit is
        /// reloaded from the database by id.
        /// </summary>
        private async void PopupBackParameters(object sender, object[] e)
        {
            await PopupNavigation.Instance.PopAllAsync();

            POSDisplay posDisplayed = ((ObservableCollection<POSDisplay>)lvPointOfSales.ItemsSource)[itemIndex];

            DateTime newDate = (DateTime)e[0];
            bool saveCalendar = (bool)e[1];


            var updatedVisit = await App.Database.GetVisit(posDisplayed.IdVisit);
            // Asks for confirmation only outside the requested range. One day is added to
            // dateReqTo so its whole last day counts: with dateReqTo at midnight on the 10th,
            // dates up to midnight of the 11th pass.
            if (newDate < updatedVisit.dateReqFrom || newDate > updatedVisit.dateReqTo.AddDays(1))
            {
                var r = await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenWarningMessage, AppResources.Yes, AppResources.No);
                if (!r)
                {
                    return;
                }
            }
            updatedVisit.dateConfirmedForExec = newDate;
            updatedVisit.dateAccepted = DateTime.UtcNow;

            // The server must accept the change first; only a true result saves locally.
            var result = await ConnectionManager.DefaultManager.UpdateVisitDateConfirmedForExec(updatedVisit);

            if (result == true)
            {
                await App.Database.SaveVisit(updatedVisit);

                // Also updates the copy in this.visits so the redrawn list shows the new date.
                Visit item = this.visits.Find(v => v.id == updatedVisit.id);

                if (item != null)
                {
                    item.dateConfirmedForExec = updatedVisit.dateConfirmedForExec;
                    item.dateAccepted = updatedVisit.dateAccepted;

                    if (saveCalendar)
                    {
                        var resultAddToCalendar = await Functions.AddToCalendar(newDate, 60, item.pos.BusinessName, item.pos.Address + " " + item.pos.City);
                        if (!resultAddToCalendar)
                        {
                            await DisplayAlert(AppResources.Warning, AppResources.ChoosePosScreenSaveCalendarError, AppResources.Ok);
                        }
                    }
                }

                // Redraws the full list, dropping any search or date filter on screen.
                Populate(this.visits);
            }
        }

        private void lvPointOfSalesSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Cleared at swipe start so icon taps during the swipe are ignored.
            this.itemIndex = -1;
        }

        private void lvPointOfSalesSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            this.itemIndex = e.ItemIndex;
        }

        private async void lvPointOfSalesItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            // Clearing the selection lets the same row be tapped again.
            var lv = (SfListView)sender;
            var data = (POSDisplay)e.ItemData;
            lv.SelectedItem = null;

            // Stored for OnCallBackPopup, which removes this visit after scheduling.
            index = data.Index;

            await BeginVisit(visitsDisplayed[data.Index]);
        }

    }
}
