/*
 * Restores remembered credentials from secure storage when the page is built, then handles login
 * either online through the connection manager or offline against users in the local database. An
 * online login stores the user id, email and name in application properties and checks the account
 * state. It then saves the user locally, flags a push-token resync when needed and downloads
 * reference data in a fixed order while LabelText reports progress. The application's main page is
 * replaced with MainPage only when one of these paths sets success.
 */
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Resx;
using TelviNix.Utility;
using Newtonsoft.Json.Linq;
using Plugin.Connectivity;
using Plugin.FirebasePushNotification;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginScreen : ContentPage
    {
        /// <summary>
        /// Backing field for LabelText; the setter raises a change notification so anything bound
        /// to it sees each progress message.
        /// </summary>
        private string labelText;
        public string LabelText { get { return labelText; } set { labelText = value; OnPropertyChanged("LabelText"); } }

        public LoginScreen()
        {
            InitializeComponent();
            // Initialize is not awaited, so the page can appear before the stored credentials are
            // filled in.
            Initialize();
        }

        private async void Initialize()
        {
            try
            {
                string userName = await SecureStorage.GetAsync("UserName");
                string password = await SecureStorage.GetAsync("Password");

                // The fields are prefilled and Remember me is ticked only when both keys are
                // present; a failing storage read falls into the empty catch and leaves the fields
                // as they are.
                if(userName!=null && password!=null)
                {
                    eUsername.Text = userName;
                    ePassword.Text = password;
                    cbRememberMe.IsChecked = true;
                }
            }
            catch(Exception)
            {

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        public async void OnLoginButtonClicked(object sender, EventArgs e)
        {
            IsBusy = true;
            // Tables are created before either path so the offline user lookup and SaveUser below
            // can use them.
            await App.Database.createTables();
            
            string errorString = string.Empty;
            var success = false;

            LabelText = AppResources.Connecting;

            if (CrossConnectivity.Current.IsConnected)
            {
                Constants.networkAvailable = true;
                // The credentials go to the "custom" login provider as a JSON object with email
                // and password keys.
                var jsonObject = new JObject { { "email", eUsername.Text }, { "password", ePassword.Text } };
                try
                {
                    ConnectionManager cmgr = ConnectionManager.DefaultManager;
                    var user = await cmgr.CurrentClient.LoginAsync("custom", jsonObject);

                    if (user != null)
                    {
                        try
                        {
                            if (cbRememberMe.IsChecked.Value)
                            {
                                await SecureStorage.SetAsync("UserName", eUsername.Text);
                                await SecureStorage.SetAsync("Password", ePassword.Text);
                            }
                            else
                            {
                                // RemoveAll also clears "dwp", which is why that key is written
                                // again right after, in both branches.
                                SecureStorage.RemoveAll();
                            }
                            await SecureStorage.SetAsync("dwp", ePassword.Text);
                        }catch
                        {
                            
                        }

                        
                        Application.Current.Properties["userId"] = user.UserId;
                        Application.Current.Properties["email"] = eUsername.Text;

                        // In test mode the login stops after showing the output of Test, leaving
                        // success false so the page stays.
                        if (Constants.Test)
                        {
                            var output = await ConnectionManager.DefaultManager.Test();
                            IsBusy = false;
                            await DisplayAlert("Test", output, "Ok");
                            return;
                        }

                        AspNetUser aspnetUser = await cmgr.GetUserAsync(user.UserId, ePassword.Text);

                        // A disabled account stops the login before anything is saved locally.
                        if (!aspnetUser.IsEnabled)
                        {
                            await DisplayAlert(AppResources.Warning, AppResources.LoginErrorAccountLocked, AppResources.Ok);
                            IsBusy = false;
                            return;
                        }

                        // When CheckUser returns true the user must confirm: No stops the login,
                        // Yes clears the local data through ResetDatabaseNewUser before this user
                        // is saved.
                        if (await App.Database.CheckUser(user.UserId))
                        {
                            var result = await DisplayAlert(AppResources.Warning, AppResources.LoginWarningAccountAlreadyExistsInDb, AppResources.Yes, AppResources.No);

                            if (!result)
                            {
                                IsBusy = false;
                                return;
                            }

                            await App.Database.ResetDatabaseNewUser();
                        }

                        // success is set before the token check and the downloads; if any later
                        // step throws, the catch below sets it back to false.
                        success = true;

                        string fbToken = CrossFirebasePushNotification.Current.Token;

                        if(fbToken!=null && fbToken.Length > 0)
                        {
                            // A resync is flagged when the server has no token or a different one;
                            // for example, a null PushNotificationsToken with a non-empty device
                            // token sets mustSynchronizeToken.
                            if (aspnetUser.PushNotificationsToken == null || fbToken.CompareTo(aspnetUser.PushNotificationsToken) != 0)
                            {
                                Constants.mustSynchronizeToken = true;
                            }
                        }

                        Application.Current.Properties["userName"] = aspnetUser.Name;

                        await App.Database.SaveUser(aspnetUser);

                        Constants.country = aspnetUser.Country;
                        Constants.gpsAvaialable = aspnetUser.IsGPSEnabled;

                        await Download(user.UserId);
                        
                    }
                }
                catch (Exception)
                {
                    // Any exception from the login call through Download lands here, so the user
                    // sees the generic login error and the page stays.
                    success = false;
                    await DisplayAlert(AppResources.Login, AppResources.LoginError, AppResources.Ok);
                }
            }
            else
            {
                // Without a connection the user may choose to log in offline; answering No leaves
                // success false.
                var result = await DisplayAlert(AppResources.Warning, AppResources.LoginErrorNoConnection, AppResources.Yes, AppResources.No);
                if (result)
                {
                    ConnectionManager cmgr = ConnectionManager.DefaultManager;
                    var users = await App.Database.GetUsers();
                    var checkUser = cmgr.CheckUserOffline(users, eUsername.Text, ePassword.Text);

                    // Only a result other than NoUserInDb and Ko counts as a successful offline
                    // login.
                    if (checkUser == checkUserResult.NoUserInDb)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.LoginErrorNoAccountFound, AppResources.Ok);
                    }
                    else if (checkUser == checkUserResult.Ko)
                    {
                        await DisplayAlert(AppResources.Error, AppResources.LoginErrorWrongCredentials, AppResources.Ok);
                    }
                    else
                    {
                        success = true;
                    }
                }
            }
            // IsBusy is cleared on every path that reaches here; the early returns above clear it
            // themselves.
            IsBusy = false;

            if (success)
            {
                Application.Current.MainPage = new MainPage();
            }
        }

        

        /// <summary>
        /// Downloads reference data one call after another, setting LabelText before most calls;
        /// exceptions are not caught here and reach the caller's catch, which reports a login
        /// error.
        /// </summary>
        private async Task Download(string userId)
        {
            var cmgr = ConnectionManager.DefaultManager;

            LabelText = AppResources.DownloadingCountries;
            await cmgr.getEnabledCountries();

            LabelText = AppResources.DownloadingCultures;
            await cmgr.getEnabledCultures();
            
            LabelText = AppResources.DownloadingBrands;
            await cmgr.getBrands();
            
            LabelText = AppResources.DownloadingPriceList;
            await cmgr.getDataFeedProducts();

            await cmgr.getDataFeedProductsCompetitors();
            
            LabelText = AppResources.DownloadingMktgCategories;
            await cmgr.getMarketingCategories();

            LabelText = AppResources.DownloadingInventorySpaceTypes;
            await cmgr.getInventorySpaceTypes();

            LabelText = AppResources.DownloadingPromotionTypes;
            await cmgr.getPromotionTypes();

            await cmgr.getOrderFulfillmentTypesLocalization();
        }

        /// <summary>
        /// Opens a fixed web address for password recovery in the device's browser.
        /// </summary>
        private void OnforgotPasswordButtonClicked(object sender, EventArgs e)
        {
            Device.OpenUri(new Uri("https://salesportal.example/Account/Forgot"));
        }
    }
}
