using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    /// <summary>
    /// This is the Class for the main page in visit mode of the mobile application
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageVisit : MasterDetailPage
    {
        private int idPos;

        /// <summary>
        /// Constructor method for MainPageVisit
        /// </summary>
        /// <param name="idPos">This is int type param</param>
        public MainPageVisit(int idPos)
        {
            this.idPos = idPos;
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                IsGestureEnabled = false;
            }
            masterPageVisit.ListView.ItemSelected += OnItemSelected;

            if (Device.RuntimePlatform == Device.UWP)
            {
                Master.Icon = "swap.png";
            }
        }

        /// <summary>
        /// Method to OnItemSelected in MainPageVisit Screen
        /// </summary>
        /// <param name="sender">This is object type param</param>
        /// <param name="e">This is SelectedItemChangedEventArgs type param</param>
        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                if (item.TargetType != null)
                {
                    // The visit's id is handed to the contact screen, which is pushed onto the
                    // current detail stack rather than replacing it.
                    if (item.TargetType == typeof(ContactScreen))
                    {
                        masterPageVisit.ListView.SelectedItem = null;
                        await Detail.Navigation.PushAsync(new ContactScreen(idPos));
                    }

                    if (item.TargetType == typeof(HomeScreen))
                    {
                        masterPageVisit.ListView.SelectedItem = null;
                        // Replacing the application's main page drops this visit shell entirely
                        // and returns to the normal menu.
                        Application.Current.MainPage = new MainPage();
                    }

                    IsPresented = false;
                }
                else
                {
                    // A null TargetType marks the quit-visit entry, which has to be confirmed
                    // first.
                    await quitVisit();
                }
                // Clearing the selection lets the same entry be chosen again; the null item this
                // raises is skipped.
                masterPageVisit.ListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Method to quitVisit
        /// </summary>
        private async System.Threading.Tasks.Task quitVisit()
        {
            // On "No" the visit stays open and nothing changes.
            if (await this.DisplayAlert(Resx.AppResources.Warning, Resx.AppResources.VisitHomeScreenQuitVisitWarning, Resx.AppResources.Yes, Resx.AppResources.No))
            {
                // The visit is ended before the main shell is shown, so the home screen never
                // appears while the visit is still open.
                await VisitHomeScreen.QuitVisit();
                Application.Current.MainPage = new MainPage();
            }
        }
    }
}
