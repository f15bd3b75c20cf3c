/*
 * Shows the marketing materials recorded for one inventory space during one visit, and lets the
 * user add one, attach photos to a row or delete a row. The constructor stores the visit and space
 * ids and starts Populate, which rebuilds the bound list from the database and also fills idBrand
 * and idSpaceVisit for later handlers. Categories are picked on a pushed multi-select page; its
 * selection is read back in OnAppearing for display and again in BInsertClicked for saving. Each
 * handler checks and sets the page's IsBusy flag so a second tap is ignored while one is running.
 * A captured photo is saved first, then opened in an editor popup whose callback stores any edited
 * copy as a child of it.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Model;
using TelviNix.Utility;
using Rg.Plugins.Popup.Services;
using TelviNix.Popup;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static TelviNix.Model.TakePictureResult;
using TelviNix.Model.Helper;
using System.Linq;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductInsertMktgMaterialScreen : ContentPage
    {

        private List<byte[]> listPhotos = new List<byte[]>();
        private ObservableCollection<MarketingMaterialDisplay> marketing;
        private readonly long idSpace;
        private readonly long idVisit;
        /// <summary>
        /// Set by Populate from the space-visit record and written onto every new material, so an
        /// insert before Populate has finished would use 0.
        /// </summary>
        private long idSpaceVisit;
        /// <summary>
        /// Chooses which product feed resolves a barcode to a name and is passed to the price-list
        /// picker; 1 selects the own-brand feed, any other value the competitor feed.
        /// </summary>
        private int idBrand;
        private string barcode;
        /// <summary>
        /// Kept after the page is popped so its selection can still be read; stays null until the
        /// category entry is first tapped.
        /// </summary>
        private SelectMultipleBasePage<InventoryMktgMaterialCategory> multiPage;

        public ProductInsertMktgMaterialScreen(long idVisit, long idSpace, string barcode = null)
        {
            this.idVisit = idVisit;
            this.idSpace = idSpace;
            this.barcode = barcode;
            InitializeComponent();
            // A constructor cannot await, so the returned task runs on and the list appears once
            // the database calls complete.
            this.Populate();
        }
        private async Task Populate()
        {
            if (barcode != null)
            {
                this.eBarcode.Text = barcode;

            }

            InventorySpace space = await App.Database.GetInventorySpace(idSpace, true);
            idBrand = (int)space.idBrand;
            idSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id;
            List<InventoryMktgMaterial> materials = await App.Database.GetInventoryMktgMaterials(idSpace, idVisit);
            // A fresh collection on each call, so a reload replaces the rows instead of appending
            // to the old ones.
            marketing = new ObservableCollection<MarketingMaterialDisplay>();
            foreach (InventoryMktgMaterial material in materials)
            {
                MarketingMaterialDisplay display = new MarketingMaterialDisplay();
                display.MarketingMaterialId = material.id;
                display.MarketingMaterialDescription = material.description;
                List<InventoryMktgMaterialsCategories> categories = await App.Database.GetInventoryMktgMaterialsInventoryMktgMaterialsCategories(material.id);
                // Categories are joined with ", " and the final separator trimmed, e.g. "Shelf"
                // and "Poster" give "Shelf, Poster, " and then "Shelf, Poster"; with no categories
                // the string stays empty.
                string stringCategories = "";
                foreach (InventoryMktgMaterialsCategories c in categories)
                {
                    InventoryMktgMaterialCategory category = await App.Database.GetInventoryMktgMaterialsCategory(c.IdInvMktgMaterialCategory);
                    stringCategories += category.Category + ", ";
                }
                if (categories.Count > 0 && stringCategories.Length > 2)
                {
                    stringCategories = stringCategories.Substring(0, stringCategories.Length - 2);
                }
                display.MarketingMaterialCategories = stringCategories;
                List<Photo> photos = await App.Database.GetPhotosByIdMktgMaterial(material.id);
                // Only photos flagged Main count toward the limit, so with two main photos and a
                // limit of 5 the row reads "2/5".
                display.MarketingMaterialNumberPhotos = (photos.FindAll(x => x.Main).Count).ToString() + "/" + Constants.maxPhotoMarketingMaterialAllowed.ToString();
                if (idBrand != 1)
                {
                    DataFeedProductCompetitors product = await App.Database.GetDataFeedProductCompetitors(material.barcode);
                    display.MarketingMaterialProduct = product != null ? product.ProductName : material.barcode;
                }
                else
                {
                    DataFeedProduct product = await App.Database.GetDataFeedProduct(material.barcode);
                    // Falls back to the raw barcode when the product is missing or has no name,
                    // whereas the competitor branch above falls back only when the product is
                    // missing.
                    display.MarketingMaterialProduct = product != null ? (product.ProductName != null ? product.ProductName : material.barcode) : material.barcode;
                }

                this.marketing.Add(display);
            }

            this.lvInventoryMktgMaterial.ItemsSource = this.marketing; 
        }

        private async void BInsertClicked(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;
            InventoryMktgMaterial material = new InventoryMktgMaterial();
            material.description = this.eDescription.Text;
            // The barcode is assigned only when the entry has text, so an empty entry leaves the
            // material's default barcode.
            if(this.eBarcode.Text!= null && this.eBarcode.Text.Length>0)
            {
                material.barcode = this.eBarcode.Text;
            }
            material.idInvSpaceVisit = this.idSpaceVisit;
            material.dateIns = DateTime.UtcNow;
            material.dateUpd = DateTime.UtcNow;
            int idMktgMaterial= await App.Database.SaveInventoryMktgMaterial(material);

            // A positive id is taken as a successful insert; only then are the selected categories
            // linked to the new material, one row per category.
            if(idMktgMaterial>0)
            {
                List<InventoryMktgMaterialCategory> selectedCategories = this.multiPage.GetSelection();
                foreach(InventoryMktgMaterialCategory category in selectedCategories)
                {
                    InventoryMktgMaterialsCategories materialCategory = new InventoryMktgMaterialsCategories
                    {
                        IdInvMktgMaterial = idMktgMaterial,
                        IdInvMktgMaterialCategory=category.Id
                    };
                    await App.Database.SaveInventoryMktgMaterialInventoryMktgMaterialsCategory(materialCategory);
                }
            }

            // Reloaded after the category links are saved so the new row already shows its
            // categories.
            await this.Populate();

            // The barcode entry is not cleared, so the same barcode carries over to the next
            // insert.
            this.eDescription.Text = "";
            this.eMktgCategory.Text = "";
            this.lMktgCategory.Text = TelviNix.Resx.AppResources.ProductInsertMktgMaterialSelectCategory;

            this.IsBusy = false;
        }

        private async void OnCameraButtonClicked(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }

            this.IsBusy = true;
            this.slInput.IsEnabled = false;

            // The tapped image carries the material id in its ClassId, so the handler knows which
            // row the photo belongs to.
            int idMktgMaterial = Int32.Parse(((Xamarin.Forms.Image)sender).ClassId);
            List<TelviNix.Model.Photo> photos = await App.Database.GetPhotosByIdMktgMaterial(idMktgMaterial);
            // The limit is checked against the stored main photos before the camera opens, so a
            // full row only gets the warning.
            if (photos.FindAll(x => x.Main).Count < Constants.maxPhotoMarketingMaterialAllowed)
            {

                TakePictureResult result = await TelviNix.Utility.Functions.takePicture();

                // Both the error and the abort paths restore input and the busy flag themselves
                // because they return before the common reset at the end.
                if (result.result == Result.Error)
                {
                    await DisplayAlert(TelviNix.Resx.AppResources.Error, TelviNix.Resx.AppResources.ChoosePosScreenPhotoError, TelviNix.Resx.AppResources.Ok);
                    this.slInput.IsEnabled = true;
                    this.IsBusy = false;
                    return;
                }

                if (result.result == Result.Abort)
                {
                    this.slInput.IsEnabled = true;
                    this.IsBusy = false;
                    return;
                }

                TelviNix.Model.Photo photo = new TelviNix.Model.Photo
                {
                    idVisit = this.idVisit,
                    idMktgMaterial = idMktgMaterial,
                    checkIn = false,
                    checkOut = false,
                    byteArrayImage = result.image
                };
                // The returned id is handed to the editor popup so an edited copy can be linked
                // back to this photo.
                long id = await App.Database.SavePhoto(photo);

                EditImagePopup popup = new EditImagePopup(result.image, id, null, idMktgMaterial);
                popup.backStream += this.OnCallbackImageEditor;

                await PopupNavigation.Instance.PushAsync(popup);
            }
            else
            {
                await DisplayAlert(TelviNix.Resx.AppResources.Warning, TelviNix.Resx.AppResources.ProductInsertMktgMaterialScreenLimit, TelviNix.Resx.AppResources.Ok
                    );
            }
            this.slInput.IsEnabled = true;
            this.IsBusy = false;
        }

        private async void OnCallbackImageEditor(object sender, EditImageResult result)
        {
            // The editor popup is removed first, whether or not the image was edited.
            await PopupNavigation.Instance.PopAsync();

            if (result.IsEdited)
            {
                using (var ms = new System.IO.MemoryStream())
                {
                    result.Image.CopyTo(ms);

                    // The edited copy is stored with Main false and idParent set to the photo it
                    // came from, so it does not count toward the per-material photo limit.
                    TelviNix.Model.Photo photo = new TelviNix.Model.Photo
                    {
                        idVisit = this.idVisit,
                        idMktgMaterial = result.PhotoRefId.Value,
                        checkIn = false,
                        checkOut = false,
                        byteArrayImage = ms.ToArray(),
                        idParent = result.LastInsertedId,
                        Main=false
                    };
                        

                    await App.Database.SavePhoto(photo);
                }
            }
            // Reloaded in every case so the photo counter reflects what was saved.
            await this.Populate();

        }

        private async void EntryCategoryTapped(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            List<InventoryMktgMaterialCategory> categories = await App.Database.GetInventoryMktgMaterialsCategories();

            // A new page is built on each tap, so any earlier selection is discarded and the user
            // starts the choice over.
            this.multiPage = new SelectMultipleBasePage
                <InventoryMktgMaterialCategory>
                (categories, null)
            { Title = TelviNix.Resx.AppResources.MktgMaterialCategories };
            await this.Navigation.PushAsync(this.multiPage);

            this.IsBusy = false;
        }

        /// <summary>
        /// Runs when the category page is popped as well as on first display, which is how the
        /// chosen categories reach the form.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (this.multiPage != null)
            {
                this.eMktgCategory.Text = "";
                this.lMktgCategory.Text = "";

                List<InventoryMktgMaterialCategory> selectedCategories = multiPage.GetSelection();
                foreach (InventoryMktgMaterialCategory category in selectedCategories)
                {
                    // The entry keeps the trailing ", " while the label is trimmed below, e.g.
                    // "Shelf, " in the entry and "Shelf" in the label.
                    this.eMktgCategory.Text += category.Category + ", ";
                    this.lMktgCategory.Text += category.Category + ", "; 
                }
                if(selectedCategories.Count > 0 && this.lMktgCategory.Text.Length>2) {
                    this.lMktgCategory.Text = this.lMktgCategory.Text.Substring(0, this.lMktgCategory.Text.Length - 2);
                }
                else
                {
                    // With nothing selected the label falls back to the select-category prompt.
                    this.lMktgCategory.Text = TelviNix.Resx.AppResources.ProductInsertMktgMaterialSelectCategory;
                }
            }
            else
            {
                this.eMktgCategory.Text = "";
                this.lMktgCategory.Text = TelviNix.Resx.AppResources.ProductInsertMktgMaterialSelectCategory;
            }
        }

        /// <summary>
        /// Clears the selection right away so a tapped row does not stay highlighted; a null item
        /// is ignored.
        /// </summary>
        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            ListView myListView = (ListView)sender;
            myListView.SelectedItem = null;
        }

        private async void OnDeleteButtonTapped(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            // The user confirms before the id is read, and answering no releases the busy flag and
            // leaves the row in place.
            if(!await DisplayAlert(TelviNix.Resx.AppResources.Confirm, TelviNix.Resx.AppResources.GenericDeleteRowConfirmMessage, TelviNix.Resx.AppResources.Yes, TelviNix.Resx.AppResources.No))
            {
                this.IsBusy = false;
                return;
            }
            // As with the camera icon, the material id comes from the tapped image's ClassId.
            long idMarketingMaterial = Int64.Parse(((Xamarin.Forms.Image)sender).ClassId);

            await App.Database.DeleteInventoryMktgMaterial(idMarketingMaterial);

            await this.Populate();

            this.IsBusy = false;
        }

        private async void OnCallbackPriceListPicker(object sender, string e)
        {
            await PopupNavigation.Instance.PopAsync();

            // An empty result puts the search-product prompt text back into the barcode entry
            // instead of leaving it blank.
            this.eBarcode.Text = e.Length == 0 ? TelviNix.Resx.AppResources.ProductInsertMktgMaterialScreenSearchProduct : e;
        }

        private async void OnMagnifierButtonClicked(object sender, EventArgs e)
        {
            if (this.IsBusy)
            {
                return;
            }
            this.IsBusy = true;

            PriceListPickerPopup popup = new PriceListPickerPopup(2, this.idBrand, 0);
            // The chosen barcode arrives later through OnCallbackPriceListPicker, which also
            // closes the popup.
            popup.backString += this.OnCallbackPriceListPicker;
            await PopupNavigation.Instance.PushAsync(popup);

            // The busy flag is released once the popup is shown, not when a product is picked.
            this.IsBusy = false;
        }

        /// <summary>
        /// Row model bound to the list; every text field is formatted in advance by Populate, so
        /// the view only displays strings.
        /// </summary>
        public class MarketingMaterialDisplay
        {
            public long MarketingMaterialId { get; set; }

            public string MarketingMaterialCategories { get; set; }
            public string MarketingMaterialProduct { get; set; }
            public string MarketingMaterialDescription { get; set; }
            public string MarketingMaterialNumberPhotos { get; set; }
        }
    }
}
