/*
 * Drives the screen for one inventory space within a visit. Each time the page appears it loads
 * the space title, button icons and pre/post photo counters from App.Database, and it routes taps
 * to photo capture, photo deletion, inventory, marketing and promotion screens. The visit, space
 * and chain identifiers and the competitor flag passed to the constructor are the state that every
 * query and navigation uses. Photo capture saves the shot as a main photo, then opens an image
 * editor popup. The popup's callback stores any edited copy as a child photo and repaints the
 * counters.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using FFImageLoading.Forms;
using TelviNix.Model;
using TelviNix.Utility;
using System.IO;
using TelviNix.Popup;
using Rg.Plugins.Popup.Services;
using TelviNix.Resx;
using System.Collections.Generic;
using System.ComponentModel;
using Rg.Plugins.Popup.Pages;
using Plugin.Media.Abstractions;
using TelviNix.Model.Helper;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsHomeSpaceScreen : ContentPage
    {
        long idSpace;
        long idVisit;
        int idChain;
        bool doInvPre;
        bool doInvPost;
        bool isCompetitor;
        /// <summary>
        /// Number of promotions not yet evaluated, set by checkPromoToEvaluate; btnPromo_Tapped
        /// reads it to block navigation when it is zero.
        /// </summary>
        int promoCount;

        public ProductsHomeSpaceScreen(long idVisit, long idSpace, bool isCompetitor, int idChain)
        {
            InitializeComponent();
            this.idSpace = idSpace;
            this.idVisit = idVisit;
            this.isCompetitor = isCompetitor;
            this.idChain = idChain;
        }

        /// <summary>
        /// Rebuilds all visible state from the database. It runs on appearing and after each photo
        /// save or delete, so stored changes show on screen only once it has run again.
        /// </summary>
        async void Populate()
        {
            //Get and write the space title
            InventorySpace space = await App.Database.GetInventorySpace(idSpace, true);
            InventorySpaceType type = await App.Database.GetInventorySpaceType((int)space.typeId);
            Brand brand = await App.Database.GetBrand(space.idBrand);
            // A missing type or brand contributes an empty string, so a space with a type but no
            // brand gets a title ending in a space.
            Title = (type != null ? type.Description : "") + " " + (brand != null ? brand.Name : "");

            //set the right buttons icons
            bPreInventory.Source = ImageSource.FromFile((await App.Database.GetInventoryProducts(idSpace, idVisit, (int)Constants.InventoryType.PreDOWithoutCategory)).Count > 0 ? "buttonPreInventaryCompleted.png" : "buttonPreInventary.png");
            bPostInventory.Source = ImageSource.FromFile((await App.Database.GetInventoryProducts(idSpace, idVisit, (int)Constants.InventoryType.PostDOWithoutCategory)).Count > 0 ? "buttonPostInventaryCompleted.png" : "buttonPostInventary.png");
            bMktg.Source = ImageSource.FromFile((await App.Database.GetInventoryMktgMaterials(idSpace, idVisit)).Count > 0 ? "buttonMktgCompleted.png" : "buttonMktg.png");

            //do Inventory?
            Visit visit = await App.Database.GetVisit(idVisit);
            doInvPre = visit.doInvPre;
            doInvPost = visit.doInvPost;

            //Hide Pre for Competitor space
            if (isCompetitor)
            {
                // Competitor spaces keep the pre-inventory controls visible but dimmed and
                // disabled.
                bPreInventory.Opacity = 0.5;
                bPreInventory.IsEnabled = false;

                slPreInventory.IsEnabled = false;
                slPreInventory.Opacity = 0.5;
            }

            //populate pre/post photo counters
            int photo = (await App.Database.GetPhotosByIdSpaceVisit((await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, (int)Constants.InventoryType.PreDOWithoutCategory)).FindAll((Photo p) => p.Main).Count;
            lPhotosPreInventory.Text = photo.ToString() + "/" + Constants.maxPhotoPrePostInventory.ToString();

            int photopost = (await App.Database.GetPhotosByIdSpaceVisit((await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, (int)Constants.InventoryType.PostDOWithoutCategory)).FindAll((Photo p) => p.Main).Count;
            lPhotosPostInventory.Text = photopost.ToString() + "/" + Constants.maxPhotoPrePostInventory.ToString();
        }

        /// <summary>
        /// Both calls are async void and not awaited, so they run side by side and this method
        /// returns before either finishes.
        /// </summary>
        protected override void OnAppearing()
        {
            checkPromoToEvaluate();
            Populate();
            btnPromotionsCount.IsVisible = true;
        }

        /// <summary>
        /// Counts the chain's external promotions that have no evaluation for this visit; for
        /// example, 5 promotions with 2 already evaluated give 3.
        /// </summary>
        async void checkPromoToEvaluate()
        {
            var externalPromotionsList = await App.Database.GetExternalPromotionsByIdChain(idChain, false);
            var count = externalPromotionsList.Count;
            foreach (var item in externalPromotionsList)
            {
                var existPromotEvaluation = await App.Database.GetExternalPromotionEvaluation(idVisit, item.Id);
                if (existPromotEvaluation.Count > 0)
                {
                    count--;
                }
            }

            btnPromotionsCount.Text = count.ToString();
            promoCount = count;
        }

        async void OnCameraSpacePhotosButtonClicked(object sender, EventArgs e)
        {
            // The button grid is disabled while awaiting, and every return path below enables it
            // again.
            gButtons.IsEnabled = false;

            string classId = ((CachedImage)sender).ClassId;
            // Any ClassId other than this exact value selects post inventory.
            int type = classId.CompareTo("bCameraPreInventory") == 0 ? (int)Constants.InventoryType.PreDOWithoutCategory : (int)Constants.InventoryType.PostDOWithoutCategory;

            // Once the main photos of this type reach the maximum, the tap does nothing and shows
            // no message.
            if ((await App.Database.GetPhotosByIdSpaceVisit((await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, type)).FindAll((Photo ph) => { return ph.Main; }).Count >= Constants.maxPhotoPrePostInventory)
            {
                gButtons.IsEnabled = true;
                return;
            }

            TakePictureResult result = await Functions.takePicture();
            if (result.result == TakePictureResult.Result.Error)
            {
                gButtons.IsEnabled = true;
                await DisplayAlert(AppResources.Error, AppResources.ChoosePosScreenPhotoError, AppResources.Ok);
                return;
            }

            if (result.result == TakePictureResult.Result.Abort)
            {
                gButtons.IsEnabled = true;
                return;
            }
            Photo photoToSave = new Photo { idSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, type = type, idVisit = idVisit, byteArrayImage = result.image, Main = true };


            // The original is saved before editing so its id can become the parent of any edited
            // copy.
            long lastInsertedId = await App.Database.SavePhoto(photoToSave);

            EditImagePopup editImagePopup = new EditImagePopup(result.image, lastInsertedId, type, null);
            editImagePopup.backStream += OnCallbackImageEditor;
            await PopupNavigation.Instance.PushAsync(editImagePopup);
            gButtons.IsEnabled = true;
        }

        async void OnCallbackImageEditor(object sender, EditImageResult result)
        {
            // Closes the editor popup pushed by the camera handler before anything is saved.
            await PopupNavigation.Instance.PopAsync();

            if (result.IsEdited)
            {
                using (var ms = new MemoryStream())
                {
                    result.Image.CopyTo(ms);
                    // The edited image is stored with Main false and linked through idParent to
                    // the original, so it counts toward neither the counter nor the limit.
                    Photo photoToSave = new Photo { idSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, type = (int)result.Type, idVisit = idVisit, byteArrayImage = ms.ToArray(), idParent = result.LastInsertedId, Main = false };
                    await App.Database.SavePhoto(photoToSave);
                }
            }
            Populate();
        }

        async void OnDeleteSpacePhotosButtonClicked(object sender, EventArgs e)
        {
            string classId = ((CachedImage)sender).ClassId;
            int type = classId.CompareTo("bDeletePreInventory") == 0 ? (int)Constants.InventoryType.PreDOWithoutCategory : (int)Constants.InventoryType.PostDOWithoutCategory;

            // Every photo of the chosen type is deleted, both main photos and edited copies.
            List<Photo> lstPhoto = await App.Database.GetPhotosByIdSpaceVisit((await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id, type);
            foreach (Photo item in lstPhoto)
            {
                await App.Database.DeletePhoto(item.id);
            }
            Populate();
        }

        async void btnPromo_Tapped(object sender, EventArgs e)
        {
            // IsBusy blocks a second push while the first is in progress, and a count of zero
            // means there is nothing to open.
            if (IsBusy || promoCount == 0)
                return;
            IsBusy = true;
            var chooseExternalPromotionsConfirmed = new ChooseExternalPromotionsConfirmed(idVisit, idSpace, idChain);
            chooseExternalPromotionsConfirmed.Disappearing += ChooseExternalPromotionsConfirmedDisappearing;
            await Navigation.PushAsync(chooseExternalPromotionsConfirmed);
            IsBusy = false;
        }

        void ChooseExternalPromotionsConfirmedDisappearing(object sender, EventArgs e)
        {

        }

        async void OnInventoryButtonClicked(object sender, EventArgs e)
        {
            gButtons.IsEnabled = false;
            // Only the exact ClassId "lPreInventory" selects pre inventory; anything else opens
            // post.
            int type = ((CachedImage)sender).ClassId.CompareTo("lPreInventory") == 0 ? (int)Constants.InventoryType.PreDOWithoutCategory : (int)Constants.InventoryType.PostDOWithoutCategory;
            await Navigation.PushAsync(new ProductsInsertProductScreen(idSpace, idVisit, type, isCompetitor));

            gButtons.IsEnabled = true;
        }

        async void OnMktgButtonClicked(object sender, EventArgs e)
        {
            gButtons.IsEnabled = false;

            // The marketing screen receives the visit and space identifiers and null as its third
            // argument.
            await Navigation.PushAsync(new ProductInsertMktgMaterialScreen(idVisit, idSpace, null));

            gButtons.IsEnabled = true;
        }
    }
}
