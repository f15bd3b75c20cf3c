/*
 * Lists the inventory spaces of the visit's point of sale, own or competitor per isCompetitor, and
 * lets the user add, edit, delete, restore and photograph them. Populate rebuilds the whole list
 * from App.Database and runs again after every change. Each row is a SpaceDisplay, and its buttons
 * carry the space id in ClassId. The handlers share the page's IsBusy flag as a guard against
 * overlapping taps. The popup's backAction closes the popup, refreshes the list and may move on to
 * ProductsHomeSpaceScreen. idPos and idChain are filled by Populate, so the tap and add handlers
 * rely on it having run.
 */
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;
using TelviNix.Model;
using TelviNix.Utility;
using TelviNix.Screens.Templates.OnScreenViews;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using FFImageLoading.Forms;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsChooseSpaceScreen : ContentPage
    {
        private int idVisit;
        /// <summary>
        /// Point of sale of the visit, set by Populate and handed to the popup; it stays zero until
        /// Populate has read the visit.
        /// </summary>
        private int idPos;
        private int selectedIdSpace;
        private bool isCompetitor;
        private ObservableCollection<SpaceDisplay> spaceDisplay;
        /// <summary>
        /// Chain of the point of sale, passed to ProductsHomeSpaceScreen; it keeps its previous
        /// value when the point of sale is not found.
        /// </summary>
        private int idChain;

        public ProductsChooseSpaceScreen(int idVisit, bool isCompetitor)
        {
            this.idVisit = idVisit;
            this.isCompetitor = isCompetitor;
			InitializeComponent();
		}

        /// <summary>
        /// Reloads on every appearance, so coming back from a pushed page shows current counts and
        /// images.
        /// </summary>
        protected override void OnAppearing()
        {
            Populate();
        }

        /// <summary>
        /// Resolves the visit and point of sale, then builds a SpaceDisplay for each enabled space
        /// from its type, product counts, brand and photos. Being async void, callers cannot await
        /// it, and IsBusy stays true until the new collection is assigned.
        /// </summary>
        public async void Populate()
        {
            IsBusy = true;

            // The visit is expected to exist, as idPos is read from it without a check.
            Visit visit = await App.Database.GetVisit(idVisit);
            idPos = visit.idPos;

            PointOfSale pos = await App.Database.GetPointOfSale(this.idPos);
            if(pos != null)
            {
                idChain = pos.IdChain;
            }

            List<InventorySpace> spacesList = await App.Database.GetEnabledInventorySpaces(idPos, isCompetitor);
            spaceDisplay = new ObservableCollection<SpaceDisplay>();

            foreach (InventorySpace space in spacesList)
            {
                // When the space type is not found, both stay empty and the image name becomes
                // just ".png" or "Completed.png".
                string spaceTypeName = "";
                string spaceImg = "";

                InventorySpaceType inventorySpaceType = await App.Database.GetInventorySpaceType((int)space.typeId);
                if (inventorySpaceType != null)
                {
                    spaceTypeName = inventorySpaceType.Description;
                    spaceImg = inventorySpaceType.Image;
                }

                // Products recorded in this space for this visit, before and after; they decide
                // the completion image below.
                int productsInvPre = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PreDOWithoutCategory)).Count;
                int productsInvPost = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PostDOWithoutCategory)).Count;
                int mktgMaterialsCount = (await App.Database.GetInventoryMktgMaterials((long)space.localId, (long)this.idVisit)).Count;

                bool isEnabled = true;
                // Only a synchronized space can be switched off per visit. An unsynchronized
                // space, or one with no update row for this visit, stays enabled. Disabled spaces
                // are left out of the list.
                if (space.dateSynchro != null)
                {
                    InventorySpaceUpdate inventorySpaceUpdate = await App.Database.GetInventorySpaceUpdate(space.Id, this.idVisit);
                    if (inventorySpaceUpdate != null)
                    {
                        isEnabled = inventorySpaceUpdate.isEnabled;
                    }
                }
                if (isEnabled)
                {
                    int photosCount = (await App.Database.GetPhotosByIdSpace(space.localId)).Count;
                    // The brand is expected to exist, since its Name is read without a null check.
                    Brand brand = await App.Database.GetBrand((int)space.idBrand);

                    // photosCount reads as count over limit, e.g. 2 photos give "2/3". canBeEdited
                    // is true only when a space-visit record already links the space to this
                    // visit. The brand text gains " - " and the note when NoteField is set.
                    SpaceDisplay spaceItem = new SpaceDisplay()
                    {
                        spaceType = spaceTypeName,
                        spaceName = isEnabled ? space.name : (space.name + " - " + Resx.AppResources.Deleted),
                        spaceBrand = brand.Name + (brand.NoteField ? " - " + space.note : ""),
                        idSpace = space.localId,
                        img = spaceImg,
                        opacity = isEnabled ? 1f : 0.25f,
                        canBeRestored = !isEnabled,
                        canBeEdited = ((await App.Database.GetInventorySpaceVisit(this.idVisit, space.localId)) != null),
                        canBeDeleted = isEnabled,
                        photosCount = photosCount.ToString() + "/" + Constants.maxPhotoSpacesAllowed.ToString(),
                        canTakePictures = false
                    };

                    // For own spaces under the strict rule, each inventory the visit performs
                    // needs a product. With doInvPre true, doInvPost false, 2 pre and 0 post
                    // products, the suffix is "Completed.png"; with 0 pre it is ".png". The simple
                    // rule accepts any product, and competitor spaces need post products.
                    if (!isCompetitor)
                    {
                        if ((Constants.SpaceCompletedSimpleConditions == false
                            && (((productsInvPre > 0 && visit.doInvPre) || !visit.doInvPre)
                            && ((productsInvPost > 0 && visit.doInvPost) || !visit.doInvPost)))
                            || (Constants.SpaceCompletedSimpleConditions == true && (productsInvPre > 0 ||
                            productsInvPost > 0)))
                            spaceItem.img += "Completed.png";
                        else
                            spaceItem.img += ".png";
                    }
                    else if(productsInvPost > 0)
                        spaceItem.img += "Completed.png";
                    else
                        spaceItem.img += ".png";

                    spaceDisplay.Add(spaceItem);
                }
            }

            // A filler last row with isClickable false and bgRow 0, which OnSpaceItemTapped
            // ignores.
            spaceDisplay.Add(new SpaceDisplay
            {
                isClickable = false,
                bgRow = 0.0f,
            });

            // Assigning a new collection replaces the whole list rather than updating rows in
            // place.
            lvInventorySpaces.ItemsSource = spaceDisplay;
            IsBusy = false;
        }

        public async void OnSpaceItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            IsBusy = true;

            ListView clickedListView = (ListView)sender;
            // Takes the row from SelectedItem, then clears the selection so the row does not stay
            // highlighted.
            SpaceDisplay clickedSpaceDisplay = (SpaceDisplay)clickedListView.SelectedItem;
            clickedListView.SelectedItem = null;

            // Restorable rows and the filler row do nothing.
            if (clickedSpaceDisplay.canBeRestored || !clickedSpaceDisplay.isClickable)
            {
                IsBusy = false;
                return;
            }

            selectedIdSpace = clickedSpaceDisplay.idSpace;

            // Without a space-visit record, the space is first set up for this visit through the
            // popup in non-edit mode; otherwise its product screen opens directly.
            if (await App.Database.GetInventorySpaceVisit(idVisit, selectedIdSpace) == null)
            {
                Popup.InputSpacePopupPage inputSpacePopup = new Popup.InputSpacePopupPage(idVisit, idPos, isCompetitor, selectedIdSpace, false);
                inputSpacePopup.backAction += OnCallbackInputSpace;
                await PopupNavigation.Instance.PushAsync(inputSpacePopup);
            }
            else
                await Navigation.PushAsync(new ProductsHomeSpaceScreen(idVisit, selectedIdSpace, isCompetitor, idChain));

            IsBusy = false;
        }

        public async void OnAddButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            // A space id of -1 opens the popup for a new space.
            Popup.InputSpacePopupPage inputSpacePopup = new Popup.InputSpacePopupPage(idVisit, idPos, isCompetitor, -1, false);
            // Dimmed until the popup disappears, when PageInputSpaceDisappearing restores full
            // opacity.
            bAdd.Opacity = 0.7;
            inputSpacePopup.backAction += OnCallbackInputSpace;
            inputSpacePopup.Disappearing += PageInputSpaceDisappearing;
            await PopupNavigation.Instance.PushAsync(inputSpacePopup);

            // IsBusy clears once the popup is shown, not when it closes.
            IsBusy = false;
        }

        void PageInputSpaceDisappearing(object sender, EventArgs e)
        {
            bAdd.Opacity = 1;
        }

        public async void OnRestoreSpacesButtonClicked(Object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            bool answer = await DisplayAlert(Resx.AppResources.Question,
                Resx.AppResources.ProductChooseSpaceScreenRestoreSpaceQuestionMessage,
                Resx.AppResources.Yes,
                Resx.AppResources.No);

            if (!answer)
                return;

            IsBusy = true;

            int spaceId = Convert.ToInt32(((CachedImage)sender).ClassId);
            InventorySpace space = await App.Database.GetInventorySpace(spaceId, true);
            // Removing the per-visit update row lets Populate treat the space as enabled again,
            // since no row means enabled.
            await App.Database.DeleteInventorySpaceUpdate(space.Id, this.idVisit);
            Populate();
            IsBusy = false;
        }

        async void OnEditSpaceButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            IsBusy = true;
            CachedImage image = ((CachedImage)sender);

            // Same popup as for a new space, but with the tapped space's id and the edit flag set.
            Popup.InputSpacePopupPage inputSpacePopup = new Popup.InputSpacePopupPage(idVisit, idPos, isCompetitor, Convert.ToInt32(image.ClassId), true);
            inputSpacePopup.backAction += OnCallbackInputSpace;
            await PopupNavigation.Instance.PushAsync(inputSpacePopup);

            IsBusy = false;
        }

        private async void OnCallbackInputPromotion(object sender, object[] result)
        {
            await PopupNavigation.Instance.PopAsync();
            Populate();
        }

        /// <summary>
        /// Closes the popup and reloads the list first. A result whose first value is 2 then opens
        /// ProductsHomeSpaceScreen for the space id in its second value; null or any other code
        /// only refreshes.
        /// </summary>
        private async void OnCallbackInputSpace(object sender, long[] result)
        {
            await PopupNavigation.Instance.PopAsync();
            Populate();
            if (result != null && result[0] == 2)
                await Navigation.PushAsync(new ProductsHomeSpaceScreen(this.idVisit, result[1], this.isCompetitor, idChain));
        }

        private async void OnDeletePromotionsButtonClicked(Object sender, EventArgs e)
        {
            bool answer = await DisplayAlert(Resx.AppResources.Question,
                Resx.AppResources.ProductChooseSpaceScreenDeletePromotionQuestionMessage,
                Resx.AppResources.Yes,
                Resx.AppResources.No);

            if (!answer)
                return;

            CachedImage image = ((CachedImage)sender);
            // ClassId holds the promotion id.
            await App.Database.DeleteInventoryPromotion(Convert.ToInt32(image.ClassId));
            Populate();
        }

        async void OnDeleteSpacePhotosButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            bool answer = await DisplayAlert(Resx.AppResources.Confirm,
                Resx.AppResources.DeletePhotosConfirmMessage,
                Resx.AppResources.Yes,
                Resx.AppResources.No);

            if (answer == false)
                return;

            IsBusy = true;

            int idSpace = Convert.ToInt32(((CachedImage)sender).ClassId);
            // Ids of zero or below are skipped; Convert.ToInt32 gives 0 for a null ClassId, so
            // such a tap deletes nothing.
            if (idSpace > 0)
            {
                await App.Database.DeleteInventorySpacePhotos(idSpace);
                Populate();
            }
            IsBusy = false;
        }

        async void OnCameraSpacePhotosButtonClicked(object sender, EventArgs e)
        {
            if (IsBusy)
                return;
            else
                IsBusy = true;

            // The input area stays disabled during capture and is enabled again on every exit
            // path.
            slInput.IsEnabled = false;

            int idSpace = Convert.ToInt32(((CachedImage)sender).ClassId);

            List<Photo> photos = await App.Database.GetPhotosByIdSpace(idSpace);

            // With the limit of 3, a space holding 2 photos may take one more; at 3 the warning
            // appears instead.
            if (photos.Count < Constants.maxPhotoSpacesAllowed)
            {
                // Error shows an alert and Abort returns quietly; both restore the input area and
                // IsBusy before leaving.
                TakePictureResult takePictureResult = await Functions.takePicture();
                if (takePictureResult.result == TakePictureResult.Result.Error)
                {
                    slInput.IsEnabled = true;
                    await DisplayAlert(Resx.AppResources.Error, Resx.AppResources.ChoosePosScreenPhotoError, Resx.AppResources.Ok);
                    IsBusy = false;
                    return;
                }
                if (takePictureResult.result == TakePictureResult.Result.Abort)
                {
                    slInput.IsEnabled = true;
                    IsBusy = false;
                    return;
                }

                // The photo is tied to the space by idSpace only, not to the visit.
                Photo photo = new Photo
                {
                    idSpace = idSpace,
                    byteArrayImage = takePictureResult.image
                };

                await App.Database.SavePhoto(photo);
                Populate();
            }
            else
                await DisplayAlert(Resx.AppResources.Warning, Resx.AppResources.ProductInsertMktgMaterialScreenLimit, Resx.AppResources.Ok);

            slInput.IsEnabled = true;
            IsBusy = false;
        }

        async void OnDeleteSpacesButtonClicked(Object sender, EventArgs e)
        {
            if (IsBusy)
                return;

            bool answer = await DisplayAlert(Resx.AppResources.Question,
                Resx.AppResources.ProductChooseSpaceScreenDeleteSpaceQuestionMessage,
                Resx.AppResources.Yes,
                Resx.AppResources.No);

            if (!answer)
                return;

            IsBusy = true;

            CachedImage image = ((CachedImage)sender);
            int spaceId = Convert.ToInt32(image.ClassId);
            // The space's localId keys the visit records, and its dateSynchro decides below
            // whether it is removed or only hidden.
            InventorySpace space = await App.Database.GetInventorySpace(spaceId, true);
            InventorySpaceVisit inventorySpacevisit =
                await App.Database.GetInventorySpaceVisit(this.idVisit, space.localId);

            // When the space was used in this visit, the visit's products and marketing materials,
            // the photos of that space visit and the space-visit records go first.
            if (inventorySpacevisit != null)
            {
                int productsInvPre = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PreDOWithoutCategory)).Count;
                int productsInvPost = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PostDOWithoutCategory)).Count;
                int mktgMaterialsCount = (await App.Database.GetInventoryMktgMaterials(space.localId, this.idVisit)).Count;

                await App.Database.DeleteInventoryProducts(space.localId, this.idVisit);
                await App.Database.DeleteInventoryMktgMaterials(space.localId, this.idVisit);

                productsInvPre = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PreDOWithoutCategory)).Count;
                productsInvPost = (await App.Database.GetInventoryProducts(space.localId, this.idVisit, (int)Constants.InventoryType.PostDOWithoutCategory)).Count;
                mktgMaterialsCount = (await App.Database.GetInventoryMktgMaterials(space.Id, this.idVisit)).Count;

                List<Photo> spacePhotos = await App.Database.GetPhotosByIdSpaceVisit(inventorySpacevisit.id);
                foreach (Photo photo in spacePhotos)
                {
                    await App.Database.DeletePhoto(photo.id);
                }
                await App.Database.DeleteSpaceVisitByIdSpace(spaceId);
            }

            // A never-synchronized space exists only locally and is deleted outright. A
            // synchronized one is kept and hidden for this visit by an update row with isEnabled
            // false, which Populate skips.
            if (space.dateSynchro == null)
            {
                await App.Database.DeleteInventorySpace(Convert.ToInt32(image.ClassId));
            }
            else
            {
                InventorySpaceUpdate spaceUpdate = new InventorySpaceUpdate
                {
                    IdInventorySpace = space.Id,
                    IdVisit = idVisit,
                    isEnabled = false
                };
                await App.Database.SaveInventorySpaceUpdate(spaceUpdate);
            }

            IsBusy = false;
            Populate();
        }

        /// <summary>
        /// Row model for the spaces list; img is the full image file name once Populate appends the
        /// suffix.
        /// </summary>
        public class SpaceDisplay
        {
            public string img { get; set; }
            public string spaceName { get; set; }
            public string spaceType { get; set; }
            public string spaceBrand { get; set; }
            public int idSpace { get; set; }
            public bool canBeDeleted { get; set; }
            public bool canBeRestored { get; set; }
            public bool canBeEdited { get; set; }
            public float bgRow { get; set; } = 1.0f;
            public bool isClickable { get; set; } = true;
            public bool canTakePictures { get; set; }
            public float opacity { get; set; }
            public string photosCount { get; set; }
        }

    }
}
