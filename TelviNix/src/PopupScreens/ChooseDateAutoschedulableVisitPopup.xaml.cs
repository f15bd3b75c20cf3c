/*
 * A popup page where the user picks a date and time within a limited range and chooses whether to
 * save to a calendar. It reports both choices back to its opener through an event. The constructor
 * bounds the pickers. The confirm button disables itself and raises the event. The checkbox
 * handler clears itself when no default calendar setting exists.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using TelviNix.Resx;
using Rg.Plugins.Popup.Animations;

namespace TelviNix.PopupScreens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseDateAutoschedulableVisitPopup : PopupPage
    {
        /// <summary>
        /// Payload holds the combined DateTime at index 0 and the checkbox state as a bool at index
        /// 1.
        /// </summary>
        public event EventHandler<object[]> backParameters;

        List<byte[]> listPhotos = new List<byte[]>();

        public ChooseDateAutoschedulableVisitPopup(DateTime? initRange=null ,DateTime? endRange=null )
        {
            InitializeComponent();

            try
            {
                this.dpDate.Date = DateTime.Now;
                // Without a start bound the minimum is today; a given start keeps only its day, so
                // 10:30 on a day allows that whole day.
                DateTime minimumDate = initRange == null || !initRange.HasValue ? DateTime.Now.Date : initRange.Value;
                this.dpDate.MinimumDate = minimumDate.Date;
                // Without an end bound the user can pick up to 15 days after today.
                this.dpDate.MaximumDate = endRange == null || !endRange.HasValue ? DateTime.Now.Date.AddDays(15) : endRange.Value;

                this.tpDate.Time = DateTime.Now.TimeOfDay;
            }catch(Exception e)
            {
                // Any failure while applying the bounds falls back to the same today-to-15-days
                // window.
                this.dpDate.Date = DateTime.Now;
                this.dpDate.MinimumDate = DateTime.Now.Date;
                this.dpDate.MaximumDate = DateTime.Now.Date.AddDays(15);
                this.tpDate.Time = DateTime.Now.TimeOfDay;
            }
        }

        protected void InvokeCallback()
        {
            // The date part is midnight, so adding the picked time of 14:30 yields 14:30 on the
            // chosen day.
            backParameters.Invoke(this, new object[] { dpDate.Date.Add(tpDate.Time) , cbSaveCalendar.IsChecked.Value });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            // Return true if you don't want to close this popup page when a back button is pressed
            return base.OnBackButtonPressed();
        }

        // Invoked when the background is clicked
        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }

        void OnButtonChangeDateClicked(object sender, EventArgs e)
        {
            // Disabling first stops repeated taps from raising the event twice; the popup itself
            // stays open.
            bChangeDate.IsEnabled = false;
            InvokeCallback();
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync();
        }

        async void cbSaveCalendarCheckedChanged(System.Object sender, Syncfusion.XForms.Buttons.StateChangedEventArgs e)
        {
            if(e.IsChecked.Value)
            {
                // Saving to a calendar needs a stored default calendar, so a missing setting warns
                // the user and undoes the check.
                object defaultCalendarId = await App.Database.GetSettingConstant("DefaultCalendar");
                if(defaultCalendarId == null)
                {

                    await DisplayAlert(AppResources.Warning, AppResources.ChooseDateAutoschedulableNoDefaultCalendar, AppResources.Ok);

                    cbSaveCalendar.IsChecked = false;

                }
            }
        }


    }
}
