/*
 * Builds the profile page in code: a full-page background image under a scrolling column with the
 * circular photo, a read-only email entry, validated name and surname entries, disabled checkboxes
 * for GPS and the permission flags, country and culture pickers and a Confirm button, with an
 * activity indicator on top. Tapping the photo raises bChangePhoto and Confirm raises
 * BModificaClicked. Every control field stays null until InitializeComponent has run.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Behaviors;
using TelviNix.Screens.Templates.OnScreenViews;
using System.Collections.ObjectModel;
using Plugin.Calendars.Abstractions;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Syncfusion.XForms.Buttons;

namespace TelviNix.Screens
{
    public partial class ViewProfileScreen : ContentPage
    {
        /// <summary>
        /// Alpha 230 of 255 keeps the accent slightly translucent over the background image.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgba(16, 33, 139, 230);

        private ViewProfileScreen Self;
        private CachedImage iBackGround;
        private StackLayout slViewProfile;
        private CircleImage iPhoto;
        private Entry eEmail, eName, eSurname;
        private EntryBehavior EmailValidator, NameValidator, SurnameValidator;
        private SfCheckBox cbGpsEnabled, cbCreate, cbRead, cbUpdate, cbDelete, cbCreateExt, cbReadExt, cbUpdateExt, cbDeleteExt;
        private Picker pCountry, pCulture;
        private CustomActivityIndicator ai;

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
            AbsoluteLayout.SetLayoutBounds(topBar, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(topBar, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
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
            pCountry.TextColor = Color.Black;
            slViewProfile.Children.Add(pCountry);

            slViewProfile.Children.Add(CreateHeader("Culture"));
            pCulture = new Picker();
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

        /// <summary>
        /// Disabled so the boxes only show the values put into them; the user cannot toggle them.
        /// </summary>
        private static SfCheckBox CreateReadOnlyCheckBox()
        {
            return new SfCheckBox { IsEnabled = false };
        }
    }
}
