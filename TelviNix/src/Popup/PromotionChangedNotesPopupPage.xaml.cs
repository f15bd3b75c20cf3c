/*
 * Shows a promotion's name and an evaluation's notes, lets the user edit the notes, saves them to
 * the local database on confirm, and reports the result to the opener through the backString
 * event. Loading starts from the constructor, and each button ends by raising the event.
 */
using TelviNix.Model;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PromotionChangedNotesPopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        private long idPromotion;
        private long idEvaluation;

        public PromotionChangedNotesPopupPage(long idPromotion, long idEvaluation)
        {
            InitializeComponent();

            this.idPromotion = idPromotion;
            this.idEvaluation = idEvaluation;

            // Runs without being awaited, so the page can appear before the notes and name are
            // filled.
            populate();
        }

        private async void populate()
        {
            ExternalPromotionEvaluation promoEva = await App.Database.GetExternalPromotionEvaluationById(idEvaluation);
            eNotesPromoChanged.Text = promoEva.Notes;

            // Convert.ToInt32 throws OverflowException when the id exceeds the int range.
            ExternalPromotion promotion = await App.Database.GetExternalPromotionById(Convert.ToInt32(idPromotion), false);
            lblPromoName.Text = promotion.Name;
        }

        public event EventHandler<string> backString;

        private async void BtnConfirmPromoChanged_Clicked(object sender, EventArgs e)
        {
            string notes = eNotesPromoChanged.Text;

            // Re-reads the evaluation and changes only its Notes before saving.
            ExternalPromotionEvaluation promoEva = await App.Database.GetExternalPromotionEvaluationById(idEvaluation);
            promoEva.Notes = notes;
            await App.Database.SaveExternalPromotionEvaluation(promoEva);

            // "OK" marks a save; cancel and close send an empty string.
            InvokeCallback("OK");
        }

        protected void InvokeCallback(string returnString)
        {
            // Raised directly, so a handler must be attached before any button is pressed.
            backString(this, returnString);
        }

        public void OnCancelButtonClicked(object sender, EventArgs e)
        {
            InvokeCallback("");
        }

        void OnCloseButtonClicked(object sender, EventArgs e)
        {
            InvokeCallback("");
        }
    }
}
