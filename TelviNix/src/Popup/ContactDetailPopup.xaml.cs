/*
 * Edits one contact in a popup and saves it through App.Database. The constructor stores the
 * contact key, position and mode, and for an existing contact starts a load that fills the entry
 * fields. The save button builds or reloads a Contact, copies every entry field into it, saves it,
 * shows a confirmation and then raises backParameters. The phone and email buttons open tel: and
 * mailto: URIs built from the current entry text.
 */
using TelviNix.Behaviors;
using TelviNix.Model;
using TelviNix.Resx;
using Plugin.Media;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Image = Xamarin.Forms.Image;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactDetailPopup : PopupPage
    {
        #region STATIC AND GLOBAL PROPERTIES AND CALLBACKS
        /// <summary>
        /// Copied into the idPos of every contact this popup saves.
        /// </summary>
        private int idPos;
        /// <summary>
        /// Key used to fill the form and to reload the row before an update; a new contact does not
        /// read it.
        /// </summary>
        private int localIdContact;
        private bool isNewContact;
        public event EventHandler<Object[]> backParameters;
        #endregion

        #region CLASS CONSTRUCTORS
        public ContactDetailPopup(bool isNewContact, int id, int idPos)
        {
            this.localIdContact = id;
            this.idPos = idPos;
            this.isNewContact = isNewContact;
            // PopulateForm must run after this call, because it writes to the entry controls that
            // this call creates.
            this.InitializeComponent();
            if (!isNewContact)
            {
               // Not awaited, so the constructor returns before the fields are filled; if no
               // contact is found, the fields stay empty.
               this.PopulateForm();           
            }
        }

        private async void PopulateForm()
        {
            Contact c = await App.Database.GetContact(localIdContact);
            if(c != null)
            {
                eName.Text = c.name;
                eSurname.Text = c.surname;
                eRole.Text = c.role;
                eArea.Text = c.area;
                eEmail.Text = c.emailAddress;
                ePhoneNumber.Text = c.phoneNumber;
            }
        }

        #endregion
        #region CLASS FUNCTIONS
        protected void InvokeCallback()
        {
            // The sender is this popup and the payload is a one-element array holding true. It is
            // raised only after the save and the alert have both completed.
            this.backParameters(this, new Object[] { true });
        }
        #endregion

        #region OVERRIDE PAGE CYCLE METHODS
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
            // Fades the content to full opacity over 250 ms.
            return Content.FadeTo(1, 250);
        }

        private async void OnCloseButtonClicked(object sender, System.EventArgs e)
        {
            // Removes the topmost popup on the popup stack, animated.
            await PopupNavigation.Instance.PopAsync(true);
        }

        protected override Task OnDisappearingAnimationBeginAsync()
        {
            return Content.FadeTo(1, 250);
        }
        protected override bool OnBackButtonPressed()
        {

            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            return base.OnBackgroundClicked();
        }
        #endregion


        private async void OnButtonInsertContactClicked(object sender, EventArgs e)
        {
            Contact contact;
            if (isNewContact)
            {
                contact = new Contact();
                // A new row gets the insert flag and a UTC insert time; toBeUpdated is left at its
                // default.
                contact.toBeInserted = true;
                contact.dateIns = DateTime.UtcNow;
            }
            else
            {
                // Reloads the stored row rather than building a new one, so fields this form does
                // not edit keep their saved values; a row no longer stored is inserted anew. The
                // sync flag and UTC timestamp mark it as changed.
                contact = await App.Database.GetContact(this.localIdContact) ?? new Contact { toBeInserted = true, dateIns = DateTime.UtcNow };
                contact.toBeUpdated = true;
                contact.dateUpd = DateTime.UtcNow;
            }

            // Every editable field is overwritten from the form, and isEnabled is forced to true,
            // so an existing row is saved as enabled whatever its earlier state.
            contact.area = this.eArea.Text;
            contact.emailAddress = this.eEmail.Text;
            contact.idPos = this.idPos;
            contact.isEnabled = true;
            contact.name = this.eName.Text;
            contact.phoneNumber = this.ePhoneNumber.Text;
            contact.role = this.eRole.Text;
            contact.surname = this.eSurname.Text;

            await App.Database.SaveContact(contact);

            // The message follows the popup's mode, not whether the reload found a stored row.
            if(isNewContact)
                await DisplayAlert(AppResources.Information, AppResources.ContactScreenConfirmInsert, AppResources.Ok);
            else
                await DisplayAlert(AppResources.Information, AppResources.ContactScreenConfirmUpdate, AppResources.Ok);
            InvokeCallback();
        }

        private void OnPhoneCallButtonClicked(object sender, EventArgs e)
        {
            string phonenumber = ePhoneNumber.Text;
            // Null or empty text does nothing; otherwise the text is appended as is, so "12345"
            // opens "tel:12345".
            if(phonenumber != null && phonenumber.Length > 0)
                Device.OpenUri(new Uri("tel:" + phonenumber));
        }

        private void OnSendEmailButtonClicked(object sender, EventArgs e)
        {
            string email = eEmail.Text;
            if (email != null && email.Length > 0)
                Device.OpenUri(new Uri("mailto:"+ email));
        }
    }
}
