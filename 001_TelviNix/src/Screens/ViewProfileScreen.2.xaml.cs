using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Models;
using TelviNix.DataBase;
using TelviNix.Behaviors;
using TelviNix.Screens.Templates.OnScreenViews;
using System.Collections.ObjectModel;
using Plugin.Calendars.Abstractions;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Syncfusion.XForms.Buttons;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewProfileScreen : ContentPage
    {
        /// <summary>
        /// Alpha 230 of 255 keeps the accent slightly translucent over the background image.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgba(16, 33, 139, 230);

        public Models.Profile Profile { get; set; }

        public ViewProfileScreen()
        {
            InitializeComponent();

            this.Title = TelviNix.i18n.Resources.Profile;

            // Bindings set without an explicit source, such as "Email" and "selectedIndex",
            // resolve against this page's own properties.
            this.BindingContext = this;

            LoadData();

        }

        /// <summary>
        /// While IsBusy is true, the page is disabled through the negating converter. Confirm stays
        /// disabled until the email, name and surname validators all report IsValid.
        /// </summary>
        private void InitializeComponent()
        {
            Self = this;

            NegateBooleanConverter inverter = new NegateBooleanConverter();
            this.Resources = new ResourceDictionary();
            this.Resources.Add("inverter", inverter);

            this.Title = Translate("Profile");
            this.BackgroundColor = Color.White;
            this.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsBusy", converter: inverter, source: this));

            AbsoluteLayout root = new AbsoluteLayout();

            iBackGround = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = new OnIdiom<ImageSource>
                {
                    Phone = new FileImageSource { File = "bgroundProfile.jpg" },
                    Tablet = new FileImageSource { File = "bgroundProfileTablet.jpg" }
                }
            };
            AbsoluteLayout.SetLayoutBounds(iBackGround, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(iBackGround, AbsoluteLayoutFlags.All);
            root.Children.Add(iBackGround);

            BoxView topBar = new BoxView
            {
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = AccentColor,
                VerticalOptions = LayoutOptions.Start
            };
            AbsoluteLayout.SetLayoutBounds(topBar, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(topBar, AbsoluteLayoutFlags.All);
            root.Children.Add(topBar);

            ScrollView scroll = new ScrollView { Margin = new Thickness(0, 20, 0, 20) };
            AbsoluteLayout.SetLayoutBounds(scroll, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(scroll, AbsoluteLayoutFlags.All);

            slViewProfile = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(20, 0, 20, 0)
            };

            iPhoto = new CircleImage
            {
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                BorderColor = AccentColor,
                BorderThickness = 5f,
                Margin = new Thickness(0, 10, 0, 20),
                WidthRequest = 180,
                HeightRequest = 180
            };
            TapGestureRecognizer photoTap = new TapGestureRecognizer();
            photoTap.Tapped += bChangePhoto;
            iPhoto.GestureRecognizers.Add(photoTap);
            slViewProfile.Children.Add(iPhoto);

            slViewProfile.Children.Add(CreateHeader("Email"));
            eEmail = new Entry
            {
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                IsEnabled = false
            };
            eEmail.SetBinding(Entry.TextProperty, "Email");
            eEmail.TextColor = Color.Black;
            EmailValidator = new EntryBehavior { bMinimumLength = true, bMaximumLength = true, minimumLength = 1, maximumLength = 256, email = true };
            eEmail.Behaviors.Add(EmailValidator);
            slViewProfile.Children.Add(eEmail);

            slViewProfile.Children.Add(CreateHeader("Name"));
            eName = new Entry
            {
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                TextColor = Color.Black
            };
            NameValidator = new EntryBehavior { bMinimumLength = true, bMaximumLength = true, minimumLength = 1, maximumLength = 50, alphaCustomUnicode = true };
            eName.Behaviors.Add(NameValidator);
            slViewProfile.Children.Add(eName);

            slViewProfile.Children.Add(CreateHeader("Surname"));
            eSurname = new Entry
            {
                BackgroundColor = Color.Transparent,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                TextColor = Color.Black
            };
            SurnameValidator = new EntryBehavior { bMinimumLength = true, bMaximumLength = true, minimumLength = 1, maximumLength = 50, alphaCustomUnicode = true };
            eSurname.Behaviors.Add(SurnameValidator);
            slViewProfile.Children.Add(eSurname);

            slViewProfile.Children.Add(CreateHeader("GPSEnabled"));
            cbGpsEnabled = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbGpsEnabled);

            slViewProfile.Children.Add(CreateHeader("Create"));
            cbCreate = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbCreate);

            slViewProfile.Children.Add(CreateHeader("Read"));
            cbRead = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbRead);

            slViewProfile.Children.Add(CreateHeader("Update"));
            cbUpdate = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbUpdate);

            slViewProfile.Children.Add(CreateHeader("Delete"));
            cbDelete = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbDelete);

            slViewProfile.Children.Add(CreateHeader("CreateExt"));
            cbCreateExt = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbCreateExt);

            slViewProfile.Children.Add(CreateHeader("ReadExt"));
            cbReadExt = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbReadExt);

            slViewProfile.Children.Add(CreateHeader("UpdateExt"));
            cbUpdateExt = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbUpdateExt);

            slViewProfile.Children.Add(CreateHeader("DeleteExt"));
            cbDeleteExt = CreateReadOnlyCheckBox();
            slViewProfile.Children.Add(cbDeleteExt);

            slViewProfile.Children.Add(CreateHeader("Country"));
            pCountry = new Picker();
            pCountry.SetBinding(Picker.ItemsSourceProperty, "pickerCountrySource");
            pCountry.SetBinding(Picker.SelectedIndexProperty, "selectedIndex");
            pCountry.TextColor = Color.Black;
            slViewProfile.Children.Add(pCountry);

            slViewProfile.Children.Add(CreateHeader("Culture"));
            pCulture = new Picker();
            pCulture.SetBinding(Picker.ItemsSourceProperty, "pickerCultureSource");
            pCulture.SetBinding(Picker.SelectedIndexProperty, "selectedIndex");
            pCulture.TextColor = Color.Black;
            slViewProfile.Children.Add(pCulture);

            Button bConfirm = new Button { Text = Translate("Confirm") };
            bConfirm.Clicked += BModificaClicked;
            bConfirm.BorderWidth = 3;
            bConfirm.BorderColor = AccentColor;
            bConfirm.BackgroundColor = Color.White;
            bConfirm.TextColor = AccentColor;
            bConfirm.IsEnabled = false;

            MultiTrigger validTrigger = new MultiTrigger(typeof(Button));
            validTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsValid", source: EmailValidator), Value = "true" });
            validTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsValid", source: NameValidator), Value = "true" });
            validTrigger.Conditions.Add(new BindingCondition { Binding = new Binding("IsValid", source: SurnameValidator), Value = "true" });
            validTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
            bConfirm.Triggers.Add(validTrigger);
            slViewProfile.Children.Add(bConfirm);

            scroll.Content = slViewProfile;
            root.Children.Add(scroll);

            ai = new CustomActivityIndicator();
            ai.SetBinding(CustomActivityIndicator.IsBusyParentProperty, new Binding("IsBusy", source: this));
            root.Children.Add(ai);

            this.Content = root;
        }

        private static string Translate(string key)
        {
            // The translation is looked up with no service provider, so it can run outside XAML.
            return (string)((IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);
        }

        private static Label CreateHeader(string key)
        {
            return new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Translate(key),
                TextColor = AccentColor
            };
        }

        private static SfCheckBox CreateReadOnlyCheckBox()
        {
            return new SfCheckBox { IsEnabled = false };
        }

        private void LoadData()
        {
            LoadGui();
            // Profile refers to the shared App.Profile instance, so edits made here change the
            // app-wide profile.
            this.Profile = App.Profile;


            eEmail.Text = Profile.Email;
            eName.Text = Profile.FirstName; ;
            eSurname.Text = Profile.LastName;

            // Only the value 1 counts as enabled. Any other value leaves the box unchecked.
            cbGpsEnabled.IsChecked = Profile.GpsEnabled == 1 ? true : false;

            ProfilePermission permission = null;
            // The dictionary indexer throws if the functionality key is absent. When several
            // permissions match, the last one wins.
            PortalFunctionality pf = App.Functionalities[PortalFunctionalityType.VIEW.ToString()];
            foreach (ProfilePermission pp in App.Permissions)
                if (App.Profile.ProfileId == pp.ProfileId && pp.PortalFunctionality == pf.Id)
                    permission = pp;

            // With no matching permission, every box stays unchecked.
            cbCreate.IsChecked = (permission != null && permission.Create > 0);
            cbRead.IsChecked = (permission != null && permission.Read > 0);
            cbUpdate.IsChecked = (permission != null && permission.Modify > 0);
            cbDelete.IsChecked = (permission != null && permission.Delete > 0);

            permission = null;
            pf = App.Functionalities[PortalFunctionalityType.CLIENT.ToString()];
            foreach (ProfilePermission pp in App.Permissions)
                if (App.Profile.ProfileId == pp.ProfileId && pp.PortalFunctionality == pf.Id)
                    permission = pp;

            cbCreateExt.IsChecked = (permission != null && permission.Create > 0);
            cbReadExt.IsChecked = (permission != null && permission.Read > 0);
            cbUpdateExt.IsChecked = (permission != null && permission.Modify > 0);
            cbDeleteExt.IsChecked = (permission != null && permission.Delete > 0);
        }


        private void LoadGui()
        {
            #region lvLanguages.ItemsSource
            ObservableCollection<Pickers.PickerItem> itByCountry = new ObservableCollection<Pickers.PickerItem>();
            // Index 0 is a placeholder with Id 0, so each real entry sits one position after its
            // loop count.
            itByCountry.Add(new Pickers.PickerItem { Id = 0, Title = TelviNix.i18n.Resources.SelectOneElement, Icon = "", Selected = false ? 1 : 0, SourceObject = null, SourceString = "", SourceInt = 0 });
            int order = 0;
            foreach (Models.Country item in App.Countries.Values)
            {
                Pickers.PickerItem it = new Pickers.PickerItem { Id = item.Id, Title = TelviNix.i18n.Resources.ResourceManager.GetString(item.Name), Icon = "", Selected = App.Profile.Country == item.Id ? 1 : 0, SourceObject = item, SourceString = "", SourceInt = item.Id };

                // SelectedIndex is taken from the pre-incremented counter to account for the
                // placeholder. For example, if the profile's country is the third one enumerated,
                // it gets index 3. Only the first match sets the index.
                if (pCountry.SelectedIndex == -1 && it.Id == App.Profile.Country)
                    pCountry.SelectedIndex = ++order;
                else
                    ++order;

                itByCountry.Add(it);
            }
            #endregion
            // The list is published only after it is fully built.
            pickerCountrySource = itByCountry;
            #region lvCultures.ItemsSource

            ObservableCollection<Pickers.PickerItem> itByCulture = new ObservableCollection<Pickers.PickerItem>();
            itByCulture.Add(new Pickers.PickerItem { Id = 0, Title = TelviNix.i18n.Resources.SelectOneElement, Icon = "", Selected = false ? 1 : 0, SourceObject = null, SourceString = "", SourceInt = 0 });
            order = 0;
            foreach (Culture item in App.Cultures.Values)
            {
                Pickers.PickerItem it = new Pickers.PickerItem { Id = item.Id, Title = item.Name + " Culture", Icon = "", Selected = App.Profile.Culture == item.Id ? 1 : 0, SourceObject = item, SourceString = "", SourceInt = item.Id };
                // This uses the same placeholder offset as the country picker.
                if (pCulture.SelectedIndex == -1 && it.Id == App.Profile.Culture)
                    pCulture.SelectedIndex = ++order;
                else
                    ++order;

                itByCulture.Add(it);
            }
            #endregion
            pickerCultureSource = itByCulture;
        }

        public async void bChangePhoto(object sender, System.EventArgs e)
        {
            try
            {
                var response = await App.GetPhoto();
                if (response != null)
                {
                    iPhoto.Source = response;
                    // The new photo bytes stay only in memory until Confirm saves the profile.
                    Profile.Photo = response.ImageArray;
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert(TelviNix.i18n.Resources.Error, TelviNix.i18n.Resources.BadPhoto, TelviNix.i18n.Resources.Ok);
                // The alert is awaited before rethrowing, so the user sees it first.
                throw ex;
            }
        }

        async void BModificaClicked(object sender, EventArgs e)
        {
            try
            {
                // When offline, nothing is saved and no message is shown.
                if (App.CheckInternetConnection())
                {
                    // This disables the page and shows the activity indicator until every exit
                    // path below resets it.
                    this.IsBusy = true;

                    ProfilePermission permission = null;
                    PortalFunctionality pf = App.Functionalities[PortalFunctionalityType.VIEW.ToString()];
                    foreach (ProfilePermission pp in App.Permissions)
                        if (App.Profile.ProfileId == pp.ProfileId && pp.PortalFunctionality == pf.Id)
                            permission = pp;

                    // The profile is fetched again before saving. A missing or deleted profile
                    // leads to logout instead of an update.
                    Models.Profile profile = await App.GetProfile(App.Profile.Id, (permission != null && permission.Read > 0));
                    if (profile != null && profile.Deleted != 1)
                    {
                        // Edits are written into the shared App.Profile instance, and IsDirty
                        // marks it as changed.
                        Profile = App.Profile;
                        Profile.IsDirty = 1;

                        // The old culture is captured before being overwritten, so a language
                        // change can be detected after saving.
                        int lastCulture = Profile.Culture;

                        Profile.Email = eEmail.Text == null ? "" : eEmail.Text;
                        Profile.GpsEnabled = cbGpsEnabled.IsChecked ? 1 : 0;
                        Profile.FirstName = eName.Text == null ? "" : eName.Text;
                        Profile.LastName = eSurname.Text == null ? "" : eSurname.Text;
                        // If the placeholder is selected, the stored Id is 0.
                        Profile.Country = ((Pickers.PickerItem)pickerCountrySource[pCountry.SelectedIndex]).Id;
                        Profile.Culture = ((Pickers.PickerItem)pickerCultureSource[pCulture.SelectedIndex]).Id;

                        // The local culture is switched before the server update, so it stays
                        // switched even if the update fails.
                        if (Profile.Culture != lastCulture)
                            CultureUtils.Local = Profile.Culture;

                        if (await App.UpdateProfile(Profile, (permission != null && permission.Modify > 0)))
                        {
                            this.IsBusy = false;
                            // The page is popped before the success notification is sent.
                            await this.Navigation.PopAsync();
                            App.NotificationsManager.SendNotification(TelviNix.i18n.Resources.ProfileUpdateSucceded);

                            // settiamo la lingua dell'applicazione
                            if (Profile.Culture != lastCulture)
                                ((Pickers.PickerItem)Application.Current.Properties[StringResources.PropCultureItem]).SourceObject = Profile.CultureObject;
                        }
                        else
                        {
                            this.IsBusy = false;
                            App.NotificationsManager.SendError(TelviNix.i18n.Resources.ProfileUpdateFailed);
                        }
                    }
                    else
                    {
                        // The user is logged out before the busy flag is cleared and the error is
                        // shown.
                        await App.LoggOut();
                        this.IsBusy = false;
                        await App.NotificationsManager.SendError(TelviNix.i18n.Resources.ProfileUpdateFailed);
                    }
                }
            }
            catch (Exception ex)
            {
                // The busy flag is cleared so the page is not left disabled when the exception
                // propagates.
                this.IsBusy = false;
                throw ex;
            }
        }
    }
}
