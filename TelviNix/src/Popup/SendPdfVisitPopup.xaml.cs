/*
 * Collects one or more email addresses, a subject and a body in a popup, then hands them with the
 * visit id as a PdfEmail to ConnectionManager.sendReportVisit and reports the outcome in an alert.
 * Each tap on the add button appends a numbered row to the address grid and records its Entry in a
 * list. The send handler walks that list in row order to check and gather the addresses. The popup
 * fades its content in after appearing and closes through the popup navigation stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TelviNix.Manager;
using TelviNix.Model;
using TelviNix.Resx;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SendPdfVisitPopup
    {
        public int idVisit;

        /// <summary>
        /// Holds each address Entry in the order its row was added; the send handler reads
        /// addresses only from this list, not from the grid.
        /// </summary>
        private List<Entry> emailAddressesEntries;

        public SendPdfVisitPopup(int idVisit)
        {
            InitializeComponent();

            this.idVisit = idVisit;
            // The list must exist before PopulateEmails runs, because that method adds to it, so
            // the popup opens with one empty address row.
            emailAddressesEntries = new List<Entry>();
            PopulateEmails();
        }

        private void PopulateEmails()
        {
            Entry eEmailAddress = new Entry();
            emailAddressesEntries.Add(eEmailAddress);

            // The new row's index is the row count minus one, and its label shows the count, so
            // the third call fills row 2 and labels it Email 3.
            gEmailAddresses.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            gEmailAddresses.Children.Add(new Label {Text = AppResources.Email + " " + gEmailAddresses.RowDefinitions.Count.ToString(), VerticalTextAlignment = TextAlignment.Center, TextColor = Color.Black, FontSize = 18},0, gEmailAddresses.RowDefinitions.Count - 1);
            gEmailAddresses.Children.Add(eEmailAddress, 1, gEmailAddresses.RowDefinitions.Count - 1);
        }

        protected override void OnAppearing()
        {
            // Invoked before an animation appearing
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            // Invoked before an animation disappearing
            base.OnDisappearing();

        }

        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            // close popup
            await PopupNavigation.Instance.PopAsync();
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

        protected override bool OnBackgroundClicked()
        {
            // Return false if you don't want to close this popup page when a background of the popup page is clicked
            return base.OnBackgroundClicked();
        }

        private async void OnSendPdfVisitClicked(object sender, System.EventArgs e)
        {

            IsBusy = true;

            List<string> emailAddresses = new List<string>();

            foreach (Entry eAddresses in emailAddressesEntries)
            {
                // Blank or untouched entries are skipped, so extra empty rows do not block
                // sending.
                if (eAddresses.Text != null && eAddresses.Text.Length > 0)
                {
                    Regex rgx = new Regex(@"^([\w\.\-]+)@([\w\-]+)((\.(\w){2,})+)$");
                    bool validEmailAddress = rgx.Match(eAddresses.Text).Success;

                    if(validEmailAddress == false)
                    {
                        // One invalid address stops the whole send, and IsBusy is cleared first so
                        // the busy state does not stay on behind the alert.
                        IsBusy = false;
                        await DisplayAlert(AppResources.Error, AppResources.SendEmailPdfPopupEmailAddressesFormat, AppResources.Ok);
                        return;
                    }

                    emailAddresses.Add(eAddresses.Text);
                }
            }


            // Reached when every entry was blank, since invalid ones already returned above.
            if(emailAddresses.Count <= 0)
            {
                IsBusy = false;
                await DisplayAlert(AppResources.Error, AppResources.SendEmailPdfPopupNoEmailAddresses, AppResources.Ok);
                return;
            }


            // Only the addresses are checked; the subject and body go out exactly as typed.
            PdfEmail input = new PdfEmail
            {
                idVisit = idVisit,
                emailText = eEmailText.Text,
                subject = eEmailSubject.Text,
                emailAddresses = emailAddresses
            };

            bool success = await ConnectionManager.DefaultManager.sendReportVisit(input);

            IsBusy = false;

            if (success)
            {
                await DisplayAlert(AppResources.Confirm, AppResources.SendEmailPdfPopupSuccessSend, AppResources.Ok);
            }
            else
            {
                await DisplayAlert(AppResources.Error, AppResources.SendEmailPdfPopupErrorSend, AppResources.Ok);
            }
           
        }

        private void OnAddEmailButtonTapped(object sender, EventArgs e)
        {
            // Each tap adds one more address row below the existing ones.
            PopulateEmails();
        }
    }
}
