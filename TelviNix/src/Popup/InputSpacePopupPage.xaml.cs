/*
 * Shows a popup form for creating or changing an inventory space at a point of sale: its name,
 * type, brand, optional brand note and seven whole-number measurements. The constructor starts
 * Populate, which fills the brand and space-type combo boxes from App.Database and either loads
 * the space given by idSpace or sets default values. Text and selection handlers keep the shared
 * spaceChanged flag current and show or hide form rows. OnAddSpaceButtonClicked validates the
 * input and saves it. For a changed space that has been synchronised, it saves a new enabled copy
 * and disables the old one. It reports the result to the caller through the backAction event.
 */
using TelviNix.Model;
using TelviNix.Resx;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InputSpacePopupPage : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Raised by InvokeCallback after a save. The argument is null after an edit, { 1, 0 }
        /// after creating a space, and { 2, newId } after a modify, where newId is the id of the
        /// space linked to the visit.
        /// </summary>
        public event EventHandler<long[]> backAction;
        /// <summary>
        /// Visit that a modified space is linked to through SaveInventorySpaceVisit, and whose
        /// space-visit records are moved in the edit flow.
        /// </summary>
        private int idVisit;
        private int idPos;
        /// <summary>
        /// -1 means no existing space: Populate writes default values and the save handler creates
        /// a new record.
        /// </summary>
        private int idSpace;
        /// <summary>
        /// Chooses which brand and space-type lists GetBrands and GetInventorySpaceTypes return,
        /// and whether the brand combo box can be changed.
        /// </summary>
        private bool isCompetitor;
        /// <summary>
        /// Result of the last change check. lookForChanges returns it unchanged when the current
        /// input cannot be compared.
        /// </summary>
        private bool spaceChanged;
        /// <summary>
        /// When true, the save handler uses the edit flow, which updates a space in place if it has
        /// never been synchronised.
        /// </summary>
        private bool editSpace;

        public InputSpacePopupPage(int idVisit, int idPos, bool isCompetitor = false, int idSpace = -1, bool editSpace = false)
        {
            this.idVisit = idVisit;
            this.idPos = idPos;
            this.idSpace = idSpace;
            this.isCompetitor = isCompetitor;
            this.editSpace = editSpace;

            // The item templates are assigned after InitializeComponent, which creates the
            // cbBrands and cbSpaceType controls.
            InitializeComponent();
            cbBrands.ItemTemplate = CreateBrandItemTemplate();
            cbSpaceType.ItemTemplate = CreateSpaceTypeItemTemplate();
            // async void, so the constructor returns before the lists and field values are loaded.
            Populate();
        }

        private async void Populate()
        {
            List<Brand> brands = new List<Brand>();
            // Non-competitor spaces use GetBrands(false) and lock the brand combo box. The brand
            // is then only the one loaded from the space or the first in the list.
            if (!isCompetitor)
            {
                brands = await App.Database.GetBrands(false);
                cbBrands.IsEnabled = false;
            }
            else
            {
                brands = await App.Database.GetBrands(true);
            }
            cbBrands.DataSource = brands;

            List<InventorySpaceType> inventorySpaceTypes = await App.Database.GetInventorySpaceTypes(isCompetitor);
            cbSpaceType.DataSource = inventorySpaceTypes;


            // Existing space: each field is filled from the stored record, and the combo boxes
            // select the list entries whose Id matches the stored idBrand and typeId.
            if (idSpace != -1)
            {
                var inventorySpace = await App.Database.GetInventorySpace(idSpace, true);

                eName.Text = inventorySpace.name;
                eColumns.Text = inventorySpace.columns.ToString();
                eDepth.Text = inventorySpace.depth.ToString();
                eheight.Text = inventorySpace.height.ToString();
                ePegs.Text = inventorySpace.pegs.ToString();
                eRows.Text = inventorySpace.rows.ToString();
                eSlots.Text = inventorySpace.slots.ToString();
                eWidth.Text = inventorySpace.width.ToString();

                cbBrands.SelectedItem = brands.Find(b => b.Id == inventorySpace.idBrand);
                Brand brand = await App.Database.GetBrand(inventorySpace.idBrand);
                // The stored note is shown only when the brand has a note field, matching how the
                // save paths write it.
                if (brand.NoteField)
                {
                    eBrands.Text = inventorySpace.note;
                }
                cbSpaceType.SelectedItem = inventorySpaceTypes.Find(st => st.Id == inventorySpace.typeId);

                // Set after all fields are filled, so a check started by the TextChanged events
                // raised while filling is overwritten by this value.
                spaceChanged = false;
            }
            else
            {
                // New space: each measurement starts at "0", so lookForChanges can parse every
                // field. The first brand and first type are selected, and First() throws if either
                // list is empty.
                ePegs.Text = "0";
                eSlots.Text = "0";
                eheight.Text = "0";
                eWidth.Text = "0";
                eDepth.Text = "0";
                eRows.Text = "0";
                eColumns.Text = "0";
                cbBrands.SelectedItem = (from b in brands select b).ToList().First();
                cbSpaceType.SelectedItem = (from st in inventorySpaceTypes select st).ToList().First();
                // A new space always counts as changed.
                spaceChanged = true;
            }
        }

        async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Copies the event to a local before calling it. Every save path reaches this call, so a
        /// handler must be attached to backAction before the user saves.
        /// </summary>
        protected void InvokeCallback(long[] action)
        {
            var handler = this.backAction;
            handler(this, action);
        }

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
            return Content.FadeTo(1, 250);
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

        /// <summary>
        /// The button is disabled at once so a second tap cannot start a second save while the
        /// awaits run. It is enabled again only when the pegs check fails.
        /// </summary>
        async void OnAddSpaceButtonClicked(object sender, EventArgs e)
        {
            bAddSpace.IsEnabled = false;
            // An empty field counts as 0, as in the defaults further down. Pegs without columns is
            // rejected, for example pegs 4 with columns 0 or empty.
            if ((ePegs.Text != null && ePegs.Text != "" ? int.Parse(ePegs.Text) : 0) > 0 && (eColumns.Text != null && eColumns.Text != "" ? int.Parse(eColumns.Text) : 0) == 0)
            {
                await DisplayAlert(AppResources.Warning, AppResources.InputSpacePopupPagePegsButNoColumns, AppResources.Ok);
                bAddSpace.IsEnabled = true;
                return;
            }

            // Edit flow: nothing is written unless lookForChanges reports a difference, but the
            // callback with null runs in both cases.
            if (editSpace)
            {
                var inventorySpace = await App.Database.GetInventorySpace(idSpace, true);

                if (lookForChanges(inventorySpace))
                {
                    // A space with no dateSynchro is overwritten in place, and its
                    // InventoryProducts is reset to an empty list. A space with a dateSynchro is
                    // versioned instead: a new record holds the input and the old one is disabled.
                    if (inventorySpace.dateSynchro == null)
                    {
                        inventorySpace.name = eName.Text;
                        inventorySpace.typeId = ((InventorySpaceType)cbSpaceType.SelectedItem).Id;
                        inventorySpace.columns = eColumns.Text != null && eColumns.Text != "" ? int.Parse(eColumns.Text) : 0;
                        inventorySpace.localDateUpd = DateTime.UtcNow;
                        inventorySpace.depth = eDepth.Text != null && eDepth.Text != "" ? int.Parse(eDepth.Text) : 0;
                        inventorySpace.height = eheight.Text != null && eheight.Text != "" ? int.Parse(eheight.Text) : 0;
                        inventorySpace.InventoryProducts = new List<InventoryProduct>();
                        inventorySpace.pegs = ePegs.Text != null && ePegs.Text != "" ? int.Parse(ePegs.Text) : 0;
                        inventorySpace.rows = eRows.Text != null && eRows.Text != "" ? int.Parse(eRows.Text) : 0;
                        inventorySpace.slots = eSlots.Text != null && eSlots.Text != "" ? int.Parse(eSlots.Text) : 0;
                        inventorySpace.width = eWidth.Text != null && eWidth.Text != "" ? int.Parse(eWidth.Text) : 0;
                        Brand brand = ((Brand)cbBrands.SelectedItem);
                        inventorySpace.idBrand = brand.Id;
                        if (brand.NoteField)
                        {
                            inventorySpace.note = eBrands.Text;
                        }
                        await App.Database.SaveInventorySpace(inventorySpace, true);
                    }
                    else
                    {
                        var newInvSpace = new InventorySpace();
                        newInvSpace.name = eName.Text;
                        newInvSpace.columns = eColumns.Text != null && eColumns.Text != "" ? long.Parse(eColumns.Text) : 0;
                        newInvSpace.depth = eDepth.Text != null && eDepth.Text != "" ? long.Parse(eDepth.Text) : 0;
                        newInvSpace.height = eheight.Text != null && eheight.Text != "" ? long.Parse(eheight.Text) : 0;
                        newInvSpace.pegs = ePegs.Text != null && ePegs.Text != "" ? long.Parse(ePegs.Text) : 0;
                        newInvSpace.rows = eRows.Text != null && eRows.Text != "" ? long.Parse(eRows.Text) : 0;
                        newInvSpace.slots = eSlots.Text != null && eSlots.Text != "" ? long.Parse(eSlots.Text) : 0;
                        newInvSpace.width = eWidth.Text != null && eWidth.Text != "" ? long.Parse(eWidth.Text) : 0;
                        newInvSpace.typeId = ((InventorySpaceType)cbSpaceType.SelectedItem).Id;
                        // The parent is the old record's Id, or idSpace when that Id is 0. For
                        // example, Id 42 gives parentId 42, and Id 0 with idSpace 17 gives
                        // parentId 17.
                        newInvSpace.parentId = inventorySpace.Id == 0 ? idSpace : inventorySpace.Id;
                        newInvSpace.idPos = idPos;
                        newInvSpace.isEnabled = true;
                        Brand brand = ((Brand)cbBrands.SelectedItem);
                        newInvSpace.idBrand = brand.Id;
                        if (brand.NoteField)
                        {
                            newInvSpace.note = eBrands.Text;
                        }
                        newInvSpace.localDateIns = DateTime.UtcNow;
                        newInvSpace.localDateUpd = null;

                        var newId = await App.Database.SaveInventorySpace(newInvSpace, true);

                        // old inventory space (by now all data has been saved in newInvSpace)
                        inventorySpace.isEnabled = false;
                        inventorySpace.localDateUpd = DateTime.UtcNow;
                        // dateUpd and dateSynchro are cleared on the disabled record so it no
                        // longer looks synchronised.
                        inventorySpace.dateUpd = null;
                        inventorySpace.dateSynchro = null;
                        await App.Database.SaveInventorySpace(inventorySpace, true);

                        // If the visit has a space-visit record for the old space, its data moves
                        // to a new space-visit for the new space. That covers inventory products,
                        // marketing materials and photos. The old space-visit is then deleted.
                        var inventorySpaceVisit = await App.Database.GetInventorySpaceVisit(idVisit, inventorySpace.localId);
                        if (inventorySpaceVisit != null)
                        {
                            var spaceVisitId = await App.Database.SaveInventorySpaceVisit(idVisit, newId);

                            var invProducts = await App.Database.GetInventoryProducts(inventorySpace.localId, idVisit);
                            foreach (var product in invProducts)
                            {
                                product.idInvSpaceVisit = spaceVisitId;
                                product.dateUpd = DateTime.UtcNow;
                                await App.Database.SaveInventoryProduct(product);
                            }

                            var invMktgMaterials = await App.Database.GetInventoryMktgMaterials(inventorySpace.localId, idVisit);
                            foreach (var mktMaterial in invMktgMaterials)
                            {
                                mktMaterial.idInvSpaceVisit = spaceVisitId;
                                mktMaterial.dateUpd = DateTime.UtcNow;
                                await App.Database.SaveInventoryMktgMaterial(mktMaterial);
                            }

                            // Photos are found through the space-visit returned for idVisit and
                            // idSpace, not through inventorySpace.localId as the products and
                            // materials are.
                            var photos = await App.Database.GetPhotosByIdSpaceVisit((await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id);
                            foreach (var ph in photos)
                            {
                                ph.idSpaceVisit = spaceVisitId;
                                await App.Database.SavePhoto(ph);
                            }

                            // Deleted last, after every child row points to spaceVisitId.
                            await App.Database.DeleteSpaceVisit(inventorySpaceVisit.id);
                        }
                    }
                }
                InvokeCallback(null);
            }
            else
            {
                // Creation: the form values are saved as a new enabled space at idPos, and the
                // callback gets { 1, 0 }.
                if (idSpace == -1) //is new
                {
                    InventorySpace iSpace = new InventorySpace();
                    iSpace.idPos = idPos;
                    iSpace.name = eName.Text;
                    iSpace.typeId = ((InventorySpaceType)cbSpaceType.SelectedItem).Id;
                    iSpace.columns = eColumns.Text != null && eColumns.Text != "" ? int.Parse(eColumns.Text) : 0;
                    iSpace.localDateIns = DateTime.UtcNow;
                    iSpace.localDateUpd = null;
                    iSpace.depth = eDepth.Text != null && eDepth.Text != "" ? int.Parse(eDepth.Text) : 0;
                    iSpace.height = eheight.Text != null && eheight.Text != "" ? int.Parse(eheight.Text) : 0;
                    iSpace.InventoryProducts = new List<InventoryProduct>();
                    iSpace.pegs = ePegs.Text != null && ePegs.Text != "" ? int.Parse(ePegs.Text) : 0;
                    iSpace.rows = eRows.Text != null && eRows.Text != "" ? int.Parse(eRows.Text) : 0;
                    iSpace.slots = eSlots.Text != null && eSlots.Text != "" ? int.Parse(eSlots.Text) : 0;
                    iSpace.width = eWidth.Text != null && eWidth.Text != "" ? int.Parse(eWidth.Text) : 0;
                    Brand brand = ((Brand)cbBrands.SelectedItem);
                    iSpace.idBrand = brand.Id;
                    if (brand.NoteField)
                    {
                        // The note is stored only when the selected brand has a note field.
                        // Otherwise the new space keeps the default note.
                        iSpace.note = eBrands.Text;
                    }
                    iSpace.isEnabled = true;

                    await App.Database.SaveInventorySpace(iSpace, true);
                    InvokeCallback(new long[] { 1, 0 });
                }
                else // modify
                {
                    // newId stays idSpace when nothing changed, so the visit is linked to the
                    // current space. It becomes the id returned by SaveInventorySpace when a new
                    // version is saved.
                    int newId = idSpace;

                    var inventorySpace = await App.Database.GetInventorySpace(idSpace, true);

                    // Unlike the edit flow, any change always creates a new version, whatever the
                    // dateSynchro value.
                    if (lookForChanges(inventorySpace))
                    {
                        InventorySpace newInvSpace = new InventorySpace();
                        newInvSpace.name = eName.Text;
                        newInvSpace.columns = eColumns.Text != null && eColumns.Text != "" ? long.Parse(eColumns.Text) : 0;
                        newInvSpace.depth = eDepth.Text != null && eDepth.Text != "" ? long.Parse(eDepth.Text) : 0;
                        newInvSpace.height = eheight.Text != null && eheight.Text != "" ? long.Parse(eheight.Text) : 0;
                        newInvSpace.pegs = ePegs.Text != null && ePegs.Text != "" ? long.Parse(ePegs.Text) : 0;
                        newInvSpace.rows = eRows.Text != null && eRows.Text != "" ? long.Parse(eRows.Text) : 0;
                        newInvSpace.slots = eSlots.Text != null && eSlots.Text != "" ? long.Parse(eSlots.Text) : 0;
                        newInvSpace.width = eWidth.Text != null && eWidth.Text != "" ? long.Parse(eWidth.Text) : 0;
                        newInvSpace.typeId = ((InventorySpaceType)cbSpaceType.SelectedItem).Id;
                        newInvSpace.parentId = inventorySpace.Id == 0 ? idSpace : inventorySpace.Id;
                        newInvSpace.idPos = idPos;
                        newInvSpace.isEnabled = true;
                        Brand brand = ((Brand)cbBrands.SelectedItem);
                        newInvSpace.idBrand = brand.Id;
                        if (brand.NoteField)
                        {
                            newInvSpace.note = eBrands.Text;
                        }
                        newInvSpace.localDateIns = DateTime.UtcNow;
                        newInvSpace.localDateUpd = null;

                        newId = await App.Database.SaveInventorySpace(newInvSpace, true);

                        // old inventory space (by now all data has been saved in newInvSpace)
                        inventorySpace.isEnabled = false;
                        inventorySpace.localDateUpd = DateTime.UtcNow;
                        inventorySpace.dateUpd = null;
                        inventorySpace.dateSynchro = null;
                        await App.Database.SaveInventorySpace(inventorySpace, true);
                    }
                    // Runs whether or not a new version was created, so the visit is always linked
                    // to the space that is current after this method.
                    await App.Database.SaveInventorySpaceVisit(idVisit, newId);
                    InvokeCallback(new long[] { 2, newId });
                }
            }
        }

        /// <summary>
        /// TextChanged handler for the input fields. Each keystroke reloads the stored space and
        /// recomputes spaceChanged.
        /// </summary>
        async void fieldChanged(object sender, TextChangedEventArgs e)
        {
            await checkIfNewSpace();
        }

        /// <summary>
        /// Shows the note label, its container and eBrands only for brands with a note field. Grid
        /// row 1 grows to Star when they are shown and shrinks to Auto when they are hidden.
        /// </summary>
        void BrandsSelectedIndexChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var brand = (Brand)((Syncfusion.XForms.ComboBox.SfComboBox)sender).SelectedItem;
            bool noteField = brand.NoteField;
            gInput.RowDefinitions[1].Height = noteField ? GridLength.Star : GridLength.Auto;
            lBrand.IsVisible = noteField;
            bvBrand.IsVisible = noteField;
            eBrands.IsVisible = noteField;
        }

        /// <summary>
        /// Does nothing for a new space, which keeps spaceChanged true from Populate. For an
        /// existing space it compares the input with the stored record.
        /// </summary>
        async Task checkIfNewSpace()
        {
            if (idSpace != -1)
            {
                var inventorySpace = await App.Database.GetInventorySpace(idSpace, true);

                if (lookForChanges(inventorySpace))
                {
                    spaceChanged = true;
                }
                else
                {
                    spaceChanged = false;
                }
            }
        }

        /// <summary>
        /// Compares the form with the stored space. The result counts only when all seven
        /// measurement fields parse as long and a space type is selected. Otherwise it returns the
        /// previous spaceChanged value. For example, clearing eColumns to "" makes TryParse fail,
        /// so the last result stands.
        /// </summary>
        bool lookForChanges(InventorySpace inventorySpace)
        {
            bool hasChanges = false;
            long colum,depth,heigth,pegs,rows,slots,width;
            if (long.TryParse(eColumns.Text, out colum) && long.TryParse(eDepth.Text, out depth) && long.TryParse(eheight.Text, out heigth) && long.TryParse(ePegs.Text, out pegs) && long.TryParse(eRows.Text, out rows) && long.TryParse(eSlots.Text, out slots) && long.TryParse(eWidth.Text, out width) )
            {
                if (cbSpaceType.SelectedItem != null)
                {
                    // The note is compared even when the brand has no note field, so a stored note
                    // that differs from the hidden eBrands text counts as a change.
                    if (eName.Text != inventorySpace.name || colum != inventorySpace.columns || depth != inventorySpace.depth || heigth != inventorySpace.height || pegs != inventorySpace.pegs || rows != inventorySpace.rows || slots != inventorySpace.slots || width != inventorySpace.width || ((InventorySpaceType)cbSpaceType.SelectedItem).Id != inventorySpace.typeId || eBrands.Text != inventorySpace.note || ((Brand)cbBrands.SelectedItem).Id != inventorySpace.idBrand)
                    {
                        hasChanges = true;
                    }
                    return hasChanges;
                }
                return spaceChanged;
            }
            return spaceChanged;
        }

        /// <summary>
        /// Grid rows 4 and 5 hold the pegs and slots inputs. They collapse to height 0 when the
        /// selected type does not take pegs or slots, and expand to Star when it does.
        /// </summary>
        void cbSpaceTypeSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            var spaceType = (InventorySpaceType)e.Value;
            gInput.RowDefinitions[4].Height = spaceType.InputPegs ? GridLength.Star : new GridLength(0);
            gInput.RowDefinitions[5].Height = spaceType.InputSlots ? GridLength.Star : new GridLength(0);
        }
    }
}
