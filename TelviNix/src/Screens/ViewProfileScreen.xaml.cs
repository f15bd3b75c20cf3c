/*
 * Shows the signed-in user's profile, lets them edit it and pick a new photo, and saves the
 * changes. Populate loads the user whose id is in the application properties and fills the
 * entries, checkboxes and both pickers. A photo choice from the popup callback leaves its bytes in
 * the shared ms field, which the save handler reads only when it is set. Saving sends the user to
 * the server first and writes the local database only if that succeeds.
 */
using TelviNix.Interfaces;
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Resx;
using Plugin.Calendars.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using Syncfusion.XForms.Buttons;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewProfileScreen : ContentPage
    {
        ObservableCollection<Country> countries;
        ObservableCollection<Culture> cultures;
        string userId;
        MemoryStream ms;

        public ViewProfileScreen()
        {
            InitializeComponent();
            // Populate is async void and not awaited, so the page can appear before the fields and
            // pickers are filled.
            Populate();
        }

        public async void Populate()
        {
            // The userId key must already exist; the id is kept so the save handler reloads the
            // same user.
            userId = Application.Current.Properties["userId"].ToString();
            AspNetUser user = await App.Database.GetUser(userId);
            if (user.ProfileImage != null)
            {
                // The factory wraps the stored bytes in a new stream each time the source is read.
                iPhoto.Source = ImageSource.FromStream(() => new MemoryStream(user.ProfileImage));
            }
            else
            {
                iPhoto.Source = ImageSource.FromFile("defaultImage.png");
            }
            eEmail.Text = user.Email;
            eName.Text = user.Name;
            eSurname.Text = user.Surname;
            cbGpsEnabled.IsChecked = user.IsGPSEnabled;
            cbCreate.IsChecked = user.CanCreate;
            cbRead.IsChecked = user.CanRead;
            cbUpdate.IsChecked = user.CanUpdate;
            cbDelete.IsChecked = user.CanDelete;
            cbCreateExt.IsChecked = user.CanCreateExt;
            cbReadExt.IsChecked = user.CanReadExt;
            cbUpdateExt.IsChecked = user.CanUpdateExt;
            cbDeleteExt.IsChecked = user.CanDeleteExt;

            Country userCountry = await App.Database.GetCountryByCountrya2(user.Country);
            countries = new ObservableCollection<Country>(await App.Database.GetCountries());
            pCountry.ItemsSource = countries;
            // Single throws unless exactly one country in the list matches the user's code; the
            // index set here is mapped back to a code on save.
            pCountry.SelectedIndex = countries.IndexOf(countries.Single(c => c.countryA2 == userCountry.countryA2));

            cultures = new ObservableCollection<Culture>(await App.Database.GetCultures());
            Culture userCulture = await App.Database.GetCulture(user.MainCultureCode);
            pCulture.ItemsSource = cultures;
            // The same exactly-one-match rule applies to the culture list.
            pCulture.SelectedIndex = cultures.IndexOf(cultures.Single(c => c.CultureCode == userCulture.CultureCode));
        }

        private async void BModificaClicked(object sender, EventArgs e)
        {
            IsBusy = true;
            // The user is reloaded from the local database and only the edited fields are
            // overwritten. The permission and GPS checkboxes are not written back.
            AspNetUser user = await App.Database.GetUser(userId);
            // ms stays null until a photo is chosen, so the stored image is kept otherwise.
            if (ms != null)
            {
                user.ProfileImage = ms.ToArray();
            }
            user.Email = eEmail.Text;
            user.Name = eName.Text;
            user.Surname = eSurname.Text;
            // SelectedIndex indexes the collections built in Populate; a value of -1 would throw
            // here.
            user.Country = countries[pCountry.SelectedIndex].countryA2;
            user.MainCultureCode = cultures[pCulture.SelectedIndex].CultureCode;
            user.DateUpd = DateTime.UtcNow;
            bool result = await ConnectionManager.DefaultManager.SetUser(user);
            if (result)
            {
                // The local copy is updated only after the server accepts the change, so a failure
                // leaves it as it was.
                await App.Database.SaveUser(user);
            }

            IsBusy = false;
            if (result)
            {
                await DisplayAlert(AppResources.Confirm, AppResources.ViewProfileConfirmChangeProfile, AppResources.Ok);
            }
            else
            {
                await DisplayAlert(AppResources.Warning, AppResources.ViewProfileErrorChangeProfile, AppResources.Ok);
            }
        }

        private async void bChangePhoto(object sender, EventArgs e)
        {
            var view = new TelviNix.Popup.ChooseCameraGalleryPopup();
            // The popup reports 1 for camera, 2 for gallery and 3 for the default image.
            view.choose += OnCallback;
            await PopupNavigation.Instance.PushAsync(view, true);
        }

        async void OnCallback(object sender, int choose)
        {
            // The popup is closed before any picker or camera opens.
            await PopupNavigation.Instance.PopAsync(true);
            MediaFile _image;
            switch (choose)
            {
                case 1:
                    _image = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        CompressionQuality = 65,
                        PhotoSize = PhotoSize.Small
                    });

                    // TakePhotoAsync returns null when no photo is taken, and ms is then left
                    // unchanged.
                    if (_image != null)
                    {
                        ms = new MemoryStream();
                        using (Stream photo = _image.GetStream()) photo.CopyTo(ms);
                        // The image source reuses this one stream, so it is rewound to be read
                        // from the start.
                        ms.Position = 0;
                        iPhoto.Source = ImageSource.FromStream(() => ms);
                    }
                    break;
                case 2:
                    try
                    {
                        Stream image = await DependencyService.Get<IPicturePicker>().GetImageStreamAsync();
                        if (image != null)
                        {
                            ms = new MemoryStream();
                            image.CopyTo(ms);
                            // The picker's stream is closed once its bytes are copied into ms.
                            image.Dispose();
                            ms.Position = 0;
                            iPhoto.Source = ImageSource.FromStream(() => ms);
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex);
                    }
                    break;
                case 3:
                    try
                    {
                        iPhoto.Source = ImageSource.FromFile("defaultImage.png");
                        // If the embedded resource is not found, ms keeps any earlier choice, even
                        // though the default image is shown.
                        Stream image = this.GetType().GetTypeInfo().Assembly.GetManifestResourceStream("TelviNix.defaultImage.png");
                        if (image != null)
                        {
                            ms = new MemoryStream();
                            image.CopyTo(ms);
                            ms.Position = 0;
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.WriteLine(ex);
                    }
                    break;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Replaces the whole main page rather than popping. Returning true marks the back
            // press as handled.
            Application.Current.MainPage = new MainPage();
            return true;
        }
    }
}
