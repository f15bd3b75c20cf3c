/*
 * Lets the user pick a default calendar from the device calendars that allow event editing, and
 * stores that calendar's ExternalID under the "DefaultCalendar" setting. The constructor starts
 * Populate without awaiting it. Populate asks for calendar permission, reads the saved id, fills
 * displayClassList and shows the current choice. Tapping the entry opens a PickerPopup over that
 * list, and its callback writes the chosen id into eCalendar and the name into lCalendar. The
 * modify button then saves or deletes the setting according to eCalendar.
 */
using System;
using System.Collections.Generic;
using TelviNix.Model;
using TelviNix.Popup;
using Plugin.Calendars.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Settings : ContentPage
    {
        /// <summary>
        /// Picker items built by Populate, one per editable calendar. The list stays null until
        /// Populate reaches its initialization, and EntryCalendarTapped hands it to the popup.
        /// </summary>
        private List<PickerPopupDisplayClass> displayClassList;
        public Settings()
        {
            InitializeComponent();
            // Populate is async void and is not awaited, so the page appears while permission and
            // calendars are still being loaded.
            Populate();
        }

        private async void Populate()
        {
            // Permission is requested only when it is not already granted, and the result of the
            // request is not inspected here.
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(Plugin.Permissions.Abstractions.Permission.Calendar) != PermissionStatus.Granted)
            {
                await CrossPermissions.Current.RequestPermissionsAsync(
                    Plugin.Permissions.Abstractions.Permission.Calendar);
            }

            this.displayClassList = new List<PickerPopupDisplayClass>();

            // With no saved setting, calendarId keeps its initial value, so no calendar is
            // expected to match and selectedIndex stays -1.
            var selectedCalendar = await App.Database.GetSettingConstant("DefaultCalendar");
            var calendarId = "";
            if (selectedCalendar != null)
            {
                calendarId = selectedCalendar.Value;
            }

            int calendarIndex = 0;
            int selectedIndex = -1;
            // Starts as an empty list so that, after either caught error, the loop below runs zero
            // times and the label falls back to the choose prompt.
            List<Calendar> calendars = new List<Calendar>();
            try
            {
                var calendarsIList = await Plugin.Calendars.CrossCalendars.Current.GetCalendarsAsync();
                calendars = calendarsIList as List<Calendar>;
            }
            catch (UnauthorizedAccessException)
            {
                await DisplayAlert(Resx.AppResources.Warning, Resx.AppResources.SettingsDefaultCalendarNoPermission, Resx.AppResources.Ok);
            }
            catch (Exception)
            {
                await DisplayAlert(Resx.AppResources.Warning, Resx.AppResources.SettingsDefaultCalendarGenericError, Resx.AppResources.Ok);
            }
            
            foreach (Calendar c in calendars)
            {
                // Calendars that cannot take events are left out of the picker but are still
                // counted by calendarIndex.
                if (c.CanEditEvents)
                {
                    PickerPopupDisplayClass calendarItem = new PickerPopupDisplayClass();
                    calendarItem.DisplayName = c.AccountName + " " + c.Name;
                    calendarItem.Value = c.ExternalID;
                    this.displayClassList.Add(calendarItem);
                    if (c.ExternalID.CompareTo(calendarId) == 0)
                    {
                        selectedIndex = calendarIndex;
                    }
                }
                // The counter advances for every calendar, including those skipped above, so
                // selectedIndex points into the full calendars list rather than into
                // displayClassList. The else branch below relies on this when it reads calendars[selectedIndex].
                calendarIndex++;
            }

            // A value of -1 means no listed calendar matched the saved id. eCalendar is cleared so
            // that pressing modify deletes the setting rather than keeping the old id.
            if (selectedIndex == -1)
            {
                eCalendar.Text = "";
                lCalendar.Text = Resx.AppResources.SettingsChooseCalendar;
            }
            else
            {
                eCalendar.Text = calendars[selectedIndex].ExternalID;
                lCalendar.Text = calendars[selectedIndex].AccountName + " " + calendars[selectedIndex].Name;

            }
        }

        private async void BModifyClicked(object sender, EventArgs e)
        {
            // eCalendar holds the ExternalID, not the shown name. Empty text means no calendar is
            // chosen.
            if (eCalendar.Text.Length > 0)
            {
                SettingConstant s = new SettingConstant { SettingName = "DefaultCalendar", Value = eCalendar.Text };
                await App.Database.SaveSettingConstant(s);
            }
            else
            {
                await App.Database.DeleteSettingConstant("DefaultCalendar");
            }
            await DisplayAlert(Resx.AppResources.Confirm, Resx.AppResources.SettingsConfirmChangeSettings, Resx.AppResources.Ok);
        }

        private async void EntryCalendarTapped(object sender, EventArgs e)
        {
            PickerPopup po = new PickerPopup(this.displayClassList);
            // The popup reports the user's choice through the backObject event, which is handled
            // in OnCallbackPicker.
            po.backObject += OnCallbackPicker;
            await PopupNavigation.Instance.PushAsync(po);
        }

        private async void OnCallbackPicker(object sender, PickerPopupDisplayClass e)
        {
            // The popup is closed before the fields are updated. A null choice resets both fields
            // to the same state Populate sets when nothing matches.
            await PopupNavigation.Instance.PopAsync();
            if (e == null)
            {
                lCalendar.Text = Resx.AppResources.SettingsChooseCalendar;
                eCalendar.Text = "";
            }
            else
            {
                lCalendar.Text = e.DisplayName;
                eCalendar.Text = e.Value.ToString();
            }
        }

        /// <summary>
        /// Groups the calendar fields, with DisplayName built in the same format as the picker
        /// labels: account name, a space, then the calendar name.
        /// </summary>
        private class CalendarDisplay
        {
            public string AccountName { get; set; }
            public string Name { get; set; }
            public string ExternalID { get; set; }
            public bool CanEditCalendar { get; set; }
            public bool CanEditEvents { get; set; }
            public string DisplayName { get { return AccountName + " " + Name; } }
        }
    }
}
