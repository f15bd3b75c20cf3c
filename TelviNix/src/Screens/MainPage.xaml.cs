/*
 * Hosts the app's flyout menu. The constructor connects the menu list's selection event to
 * OnItemSelected. For an entry with a target type, OnItemSelected puts a new instance of that
 * page, wrapped in a styled NavigationPage, in the detail area. For an entry with no target type,
 * it asks the user to confirm logout. After each selection the list selection is cleared.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Interfaces;
using Syncfusion.SfPicker.XForms;

namespace TelviNix.Screens
{
    /// <summary>
    /// This is the main page Class of the mobile application
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        /// <summary>
        /// Constructor method
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the swipe gesture that opens the menu is turned off.
                IsGestureEnabled = false;
            }
            masterPage.ListView.ItemSelected += OnItemSelected;

            if (Device.RuntimePlatform == Device.UWP)
            {
                Master.Icon = "swap.png";
            }
        }

        /// <summary>
        /// Method to OnItemSelected
        /// </summary>
        /// <param name="sender">This is object type param</param>
        /// <param name="e">This is SelectedItemChangedEventArgs type param</param>
        void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                if (item.TargetType != null)
                {
                    // Activator.CreateInstance needs a public parameterless constructor, and the
                    // cast fails unless the type is a Page.
                    Detail = new NavigationPage((Page)Activator.CreateInstance(item.TargetType))
                    {
                        BarBackgroundColor = Color.White,
                        BarTextColor = Color.DarkBlue
                    };
                    // Closes the flyout so the newly chosen page is visible.
                    IsPresented = false;
                }
                else
                {
                    logout();
                }
                // Clearing the selection lets the same entry be picked again. It also raises
                // ItemSelected with a null item, which the check above ignores.
                masterPage.ListView.SelectedItem = null;
            }
        }
        
        /// <summary>
        /// Method to confirm logout
        /// </summary>
        /// <returns>Returns Boolean</returns>
        protected bool logout()
        {
            // The dialog runs later on the UI thread, so the method returns true before the user
            // answers.
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    if (await this.DisplayAlert(Resx.AppResources.Confirm, Resx.AppResources.LogoutConfirm, Resx.AppResources.Yes, Resx.AppResources.No))
                    {
                        ICloseApplication closeApplication = DependencyService.Get<ICloseApplication>();
                        // If the platform has no registered implementation, confirming does
                        // nothing.
                        if (closeApplication != null)
                        {
                            closeApplication.closeApplication();
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
            return true;
        }
    }
}
