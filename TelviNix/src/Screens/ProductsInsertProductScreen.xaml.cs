/*
 * Lets a user record, cell by cell, what sits on one inventory space during a visit: each scanned
 * or typed barcode is placed at a row and column, and the visit's promotions are listed alongside.
 * The constructor stores the space, visit, inventory type and competitor flag, then starts Init.
 * Init reads the space layout, shows or hides controls depending on whether products already exist
 * and on the Constants flags, and calls Populate to rebuild the list from the database. A shared
 * position cursor (nextRow, nextColumn) is moved by Populate, the new-row button and
 * insertProduct, and ChangeColumnsRows mirrors it on screen after each change. insertProduct
 * writes a product through SaveProductIntoDatabase only when CanReOpenInventory is set, and
 * insertPromotion saves whatever is held in lastPromotion and lastPromotionPhotos.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Interfaces;
using TelviNix.Resx;
using TelviNix.Popup;
using System.Collections.Generic;
using TelviNix.Model;
using ZXing.Net.Mobile.Forms;
using System.Linq;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;
using TelviNix.Model.Helper;
using System.Globalization;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductsInsertProductScreen : ContentPage
    {
        private long idSpace;
        private long idVisit;
        private long idSpaceVisit;
        /// <summary>
        /// idSpace is the local key used in queries, while idSpaceServerSide is the space's Id read
        /// in Init and passed to the price list picker.
        /// </summary>
        private long idSpaceServerSide;

        /// <summary>
        /// Compared against Constants.InventoryType values to pick the title, which price fields
        /// appear and when a price must parse.
        /// </summary>
        private int inventoryType;
        private int idBrand;

        /// <summary>
        /// Space limits read in Init; going past them only asks for confirmation, and the column
        /// limit is checked only when it is greater than zero.
        /// </summary>
        private long spaceColumns;
        private long spaceRows;

        /// <summary>
        /// Set by Populate to the count of all stored products, including ones not shown, then
        /// incremented on each insert and reset to 0 when the placeholder product is removed.
        /// </summary>
        private long numberProductsInserted;
        private long numberSpacePegs;
        private long numberSlots;

        /// <summary>
        /// Bound to lvInventoryProducts; holds product rows first, then promotion rows marked
        /// isProduct false. Populate replaces the whole collection.
        /// </summary>
        private ObservableCollection<ProductPromotionDisplay> products;

        /// <summary>
        /// Set by Init when products already exist and reopening is off; OnDisappearing reads it to
        /// decide whether to delete the visit's promotions.
        /// </summary>
        private bool inventoryCompleted;

        private bool isCompetitor;

        /// <summary>
        /// One-based cursor for the next product's position; both start at row 1, column 1.
        /// </summary>
        private long nextColumn = 1;
        private long nextRow = 1;

        /// <summary>
        /// Kept as a field so Abort_Clicked and ScanPageDisappearing can stop the scanner that
        /// OnCameraButtonClicked opened.
        /// </summary>
        private ZXingScannerPage scanPage;

        /// <summary>
        /// Pending promotion and its photos; insertPromotion saves them and then sets both back to
        /// null.
        /// </summary>
        private InventoryPromotion lastPromotion;
        private List<PromotionPhoto> lastPromotionPhotos;

        private bool promotionProductsModified = false;
        private long idPromotionModified = 0;

        private int itemIndex = -1;

        /// <summary>
        /// InitializeComponent must run before Init, because Init touches the named controls. Init
        /// is async void, so the constructor returns before any database reads finish.
        /// </summary>
        public ProductsInsertProductScreen(long idSpace, long idVisit, int inventoryType, bool isCompetitor)
        {
            this.idSpace = idSpace;
            this.idVisit = idVisit;
            this.inventoryType = inventoryType;
            this.isCompetitor = isCompetitor;

            InitializeComponent();

            Init();
        }

        private async void Init()
        {
            // If the currency lookup fails, the exception is swallowed and the label keeps its
            // existing text, so the page still loads.
            try
            {
                this.lCurrency.Text = DependencyService.Get<IRegionInfoHelper>().GetCurrentCurrency();
            }
            catch (Exception)
            {

            }

            // Throws if the visit has no row for this space, because .id is read directly from the
            // result.
            this.idSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id;

            InventorySpace space = await App.Database.GetInventorySpace(this.idSpace, true);
            idBrand = (int)space.idBrand;
            numberSpacePegs = space.pegs;
            numberSlots = space.slots;
            spaceColumns = space.columns;
            spaceRows = space.rows;
            idSpaceServerSide = space.Id;

            // Existing products for this space, visit and type mean the inventory was already
            // taken.
            List<InventoryProduct> inventoryProducts = await App.Database.GetInventoryProducts(this.idSpace, this.idVisit, this.inventoryType);
            if (inventoryProducts.Count > 0)
            {
                // Without reopening, the insert grid and complete button are hidden and the
                // inventory is marked completed. This also stops OnDisappearing from deleting
                // promotions.
                if (!Constants.CanReOpenInventory)
                {
                    gInsert.IsVisible = false;
                    bCompleteInventory.IsVisible = false;

                    this.inventoryCompleted = true;
                }
            }
            else
            {
                if (inventoryType == (int)Constants.InventoryType.PreDOWithoutCategory)
                {
                    // For a new pre-inventory without price picking, the price controls are hidden
                    // and ePrice is set to "0", so the price parse in insertProduct still
                    // succeeds.
                    if (Constants.PickPricePreInventory == false)
                    {
                        ePrice.IsVisible = false;
                        lCurrency.IsVisible = false;
                        ePrice.Text = "0";
                        lPrice.IsVisible = false;
                    }
                }
            }

            // Manual position entry is enabled for a new inventory when CanChooseProductPosition
            // is set, and always when reopening is allowed. It swaps the combined R/C label for
            // the column and row entries that insertProduct reads.
            if ((inventoryProducts.Count == 0 && Constants.CanChooseProductPosition) || Constants.CanReOpenInventory)
            {
                bEnter.IsVisible = false;
                bEnter.IsEnabled = false;

                lColumnsRows.IsVisible = false;
                lColumns.IsVisible = true;
                eColumns.IsVisible = true;
                lRows.IsVisible = true;
                eRows.IsVisible = true;
            }

            this.Title = (inventoryType == (int)Constants.InventoryType.PreDOWithoutCategory) ? AppResources.PreInventory : AppResources.PostInventory;

            // Awaited last, so the list and cursor appear only after all the flags above are set.
            await Populate();
        }

        /// <summary>
        /// Writes the cursor into both manual entries and the summary label; for example, row 2 and
        /// column 5 give "R:2 C:5". It runs after every cursor change, so the entries always offer
        /// the next free cell.
        /// </summary>
        private void ChangeColumnsRows()
        {
            this.eColumns.Text = this.nextColumn.ToString();
            this.eRows.Text = this.nextRow.ToString();

            this.lColumnsRows.Text = "R:" + nextRow.ToString() + " C:" + this.nextColumn.ToString();
        }

        /// <summary>
        /// Rebuilds the displayed list from the database on every call (from Init, insertPromotion
        /// and deletePromotion) and, when reopening is allowed, resets the cursor after the last
        /// stored product.
        /// </summary>
        private async Task Populate()
        {
            List<InventoryProduct> inventoryProducts = await App.Database.GetInventoryProducts(this.idSpace, this.idVisit, this.inventoryType);
            // Counted before any filtering, so rows hidden below still count as inserted.
            this.numberProductsInserted = inventoryProducts.Count;

            this.products = new ObservableCollection<ProductPromotionDisplay>();

            foreach (InventoryProduct inventoryProduct in inventoryProducts)
            {
                // Products with a zero row or column are skipped and never displayed.
                if (inventoryProduct.row != 0 && inventoryProduct.column != 0)
                {
                    // Looks up a promotion by visit and barcode; IdPromotion becomes 0 when none
                    // exists.
                    InventoryPromotion inventoryPromotion = await App.Database.GetInventoryPromotion(this.idVisit, inventoryProduct.barcode);

                    ProductPromotionDisplay product = new ProductPromotionDisplay();
                    product.productId = inventoryProduct.id;
                    product.ProductBarcode = inventoryProduct.barcode;
                    product.ProductPrice = inventoryProduct.price;
                    product.ProductQuantity = inventoryProduct.qty;
                    product.Row = inventoryProduct.row;
                    product.Column = inventoryProduct.column;
                    // Price is shown for every post-inventory product, but for pre-inventory only
                    // when PickPricePreInventory is set.
                    product.ShowPrice = (this.inventoryType == (int)Constants.InventoryType.PostDOWithoutCategory) || (this.inventoryType == (int)Constants.InventoryType.PreDOWithoutCategory && Constants.PickPricePreInventory);
                    product.CanDeleteItem = Constants.CanDeleteAllProducts;
                    product.CanEditProduct = Constants.CanEditAllProducts;
                    product.IdPromotion = (inventoryPromotion != null) ? inventoryPromotion.id : 0;
                    product.IdExternalPromotion = inventoryProduct.idExternalPromotion;

                    // Competitor barcodes are looked up in the competitor feed, which supplies no
                    // SKU; a missing feed entry leaves the name empty.
                    if (this.isCompetitor)
                    {
                        DataFeedProductCompetitors dataFeedProduct = await App.Database.GetDataFeedProductCompetitors(inventoryProduct.barcode);
                        product.ProductSKU = "";
                        product.ProductName = dataFeedProduct != null ? dataFeedProduct.ProductName : "";
                    }
                    else
                    {
                        DataFeedProduct dataFeedProduct = await App.Database.GetDataFeedProduct(inventoryProduct.barcode);
                        product.ProductSKU = (dataFeedProduct != null) ? dataFeedProduct.Sku : "";
                        product.ProductName = (dataFeedProduct != null) ? (dataFeedProduct.ProductName != null ? dataFeedProduct.ProductName : "") : "";
                    }

                    // Negative-quantity products are left out of the list but stay in
                    // inventoryProducts, so they still affect the count and the cursor below.
                    if(product.ProductQuantity >= 0) //caso tenha sido definido produto de preenchimento parcial, ocultar
                        this.products.Add(product);
                }
            }

            //Caso seja edição, devemos modificar as seguintes opções caso for o caso
            if (Constants.CanReOpenInventory)
            {
                //Caso for adição de um único produto, devemos eliminar o produto para que se possa posicionar um ou mais produtos
                if (inventoryProducts.Count == 1)
                {
                    //Verificar se estamos no primeiro produto, caso sim, apagar
                    InventoryProduct inventoryProduct = inventoryProducts.First();
                    if (inventoryProduct.qty == -9999) //Caso seja um produto inserido no botao "Adicionar Mais Produtos"
                    {
                        // The row is deleted from the database as well as from the local list, so
                        // the cursor block below sees no products and keeps its starting position.
                        await App.Database.DeleteInventoryProduct(inventoryProduct.id);

                        inventoryProducts.RemoveAt(0);       
                        this.numberProductsInserted = 0;              
                    }
                }

                //Caso existam produtos, continuar na coluna seguinte ao último produto
                if(inventoryProducts.Count > 0)
                {
                    // The cursor continues from the last product in the order the database
                    // returned; for example, a last product at row 3, column 4 gives row 3, column
                    // 5.
                    InventoryProduct inventoryProduct = inventoryProducts.Last();

                    this.nextColumn = inventoryProduct.column + 1;
                    this.nextRow = inventoryProduct.row;
                }

                //Caso seja edição, atribuir o campo eliminar no ultimo produto
                if (this.products.Count > 0 && Constants.CanDeleteLastProduct)
                {
                    ProductPromotionDisplay product = this.products.Last();
                    product.CanDeleteItem = true;
                }
            }

            // Promotion rows are appended after all product rows.
            List<InventoryPromotion> inventoryPromotions = await App.Database.GetInventoryPromotions(this.idVisit, this.isCompetitor, true);

            foreach(InventoryPromotion inventoryPromotion in inventoryPromotions)
            {
                ProductPromotionDisplay product = new ProductPromotionDisplay();

                string promotionRange = "";
                // Range codes 1 to 3 map to resource texts; any other code leaves the prefix
                // empty, so the name can begin with " - ".
                switch(inventoryPromotion.promotionRange)
                {
                    case 1:
                        promotionRange = AppResources.National;
                        break;
                    case 2:
                        promotionRange = AppResources.NotNational;
                        break;
                    case 3:
                        promotionRange = AppResources.NotAvailable;
                        break;
                }

                product.ProductName = promotionRange;

                if(inventoryPromotion.name != null && inventoryPromotion.name != "")
                {
                    product.ProductName = product.ProductName + " - " + inventoryPromotion.name;
                }

                // Promotion rows are fixed at quantity 1, show a price only when it is non-zero,
                // and can always be edited and deleted.
                product.isProduct = false;
                product.IdPromotion = inventoryPromotion.id;
                product.ProductQuantity = 1;
                product.ProductPrice = inventoryPromotion.price;
                product.ShowPrice = inventoryPromotion.price != decimal.Zero;
                product.CanEditProduct = true;
                product.CanDeleteItem = true;

                // The barcode column shows the promotion type's description; the result is
                // dereferenced without a null check.
                PromotionType inventoryPromotionType = await App.Database.GetPromotionTypes(inventoryPromotion.promotionTypeId);
                product.ProductBarcode = inventoryPromotionType.Description;
                product.IdExternalPromotion = 0;

                this.products.Add(product);
            }

            // The new collection replaces the list's items source, so any earlier collection is no
            // longer displayed.
            lvInventoryProducts.ItemsSource = products;

            ChangeColumnsRows();
        }

        private async void OnMagnifierButtonClicked(object sender, EventArgs e)
        {
            // Opens the price list picker filtered by brand and server-side space id; the chosen
            // string arrives in OnCallbackPriceListPicker.
            PriceListPickerPopup popup = new PriceListPickerPopup(2, idBrand, idSpaceServerSide);
            popup.backString += OnCallbackPriceListPicker;

            await PopupNavigation.Instance.PushAsync(popup);
                
        }

        private async void OnCallbackPriceListPicker(object sender, string e)
        {
            // Closes the picker before writing the chosen value into the barcode entry.
            await PopupNavigation.Instance.PopAsync(true);

            this.eBarcode.Text = e;
        }

        private async void OnCameraButtonClicked(object sender, EventArgs e)
        {
            // Disabled so a second scanner cannot be opened; ScanPageDisappearing enables it again
            // when the scanner closes.
            this.bCamera.IsEnabled = false;

            ZXing.Mobile.MobileBarcodeScanningOptions mobileBarcodeScanningOptions = new ZXing.Mobile.MobileBarcodeScanningOptions();
            // Only EAN-13 barcodes are accepted.
            mobileBarcodeScanningOptions.PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.EAN_13 };

            // The overlay adds a cancel button at the bottom right, 30% of the width, and a
            // one-pixel red line across the centre as an aiming guide.
            AbsoluteLayout layout = new AbsoluteLayout();

            Button abortButton = new Button { Text = AppResources.Cancel, BackgroundColor = Color.FromHex("0B2D82"), TextColor = Color.White, Margin = new Thickness(0, 0, 10, 10) };
            AbsoluteLayout.SetLayoutFlags(abortButton, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(abortButton, new Rectangle(1, 1, 0.3f, AbsoluteLayout.AutoSize));

            BoxView redLine = new BoxView { Color = Color.Red, BackgroundColor = Color.Red, HeightRequest = 1, HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
            AbsoluteLayout.SetLayoutFlags(redLine, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(redLine, new Rectangle(0.5, 0.5, 1, 1));

            abortButton.Clicked += Abort_Clicked;

            layout.Children.Add(abortButton);
            layout.Children.Add(redLine);

            scanPage = new ZXingScannerPage(mobileBarcodeScanningOptions, layout);

            // Changed after the page is created, on the same options object that was passed to it.
            mobileBarcodeScanningOptions.AutoRotate = false;
            // Re-focuses the camera every 4 seconds while scanning; returning false stops the
            // timer once scanning has ended.
            Device.StartTimer(new TimeSpan(0, 0, 0, 4, 0), () =>
            {
                if (scanPage.IsScanning)
                {
                    scanPage.AutoFocus();
                    return true;
                }
                else
                    return false;
            });

            // Hides the navigation bar on Android and shows it on iOS.
            if(Device.RuntimePlatform == "Android")
            {
                NavigationPage.SetHasNavigationBar(scanPage, false);
            }
            else if(Device.RuntimePlatform == "iOS")
            {
                NavigationPage.SetHasNavigationBar(scanPage, true);
            }
            
            scanPage.OnScanResult += (result) =>
            {
                // Stops scanning at the first result so no further results arrive. The pop and
                // text update then run on the main thread, and closing the page triggers
                // ScanPageDisappearing.
                scanPage.IsScanning = false;

                Device.BeginInvokeOnMainThread(() =>
                {
                    Navigation.PopModalAsync();
                    this.eBarcode.Text = result.Text;
                });
            };

            scanPage.IsScanning = true;

            scanPage.Disappearing += ScanPageDisappearing;

            await Navigation.PushModalAsync(scanPage);
        }

        /// <summary>
        /// Stops scanning and closes the scanner on the main thread without changing the barcode
        /// entry.
        /// </summary>
        private void Abort_Clicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                scanPage.IsScanning = false;

                await Navigation.PopModalAsync();
            });
        }

        private void ScanPageDisappearing(object sender, EventArgs e)
        {
            this.bCamera.IsEnabled = true;
            scanPage.IsScanning = false;
        }

        /// <summary>
        /// Moves the cursor to column 1 of the next row after a confirmation. Going past spaceRows
        /// shows a warning instead of the plain question: with 3 rows and nextRow 3, the warning
        /// appears, and answering yes moves to row 4, column 1.
        /// </summary>
        private async void OnNewRowClicked(object sender, EventArgs e)
        {
            if (this.nextRow + 1 > this.spaceRows)
            {
                if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenOverRows, AppResources.Yes, AppResources.No))
                    return; //Check with promoter if he wants to continue. If not, we stay at the column range
            }
            else
            {
                if (!await DisplayAlert(AppResources.Confirm, AppResources.ProductInsertProductScreenNewRow, AppResources.Yes, AppResources.No))
                    return;
            }

            // Reached only after a yes to either question; a no leaves the cursor unchanged.
            this.nextRow++;
            this.nextColumn = 1;

            ChangeColumnsRows();
            this.eBarcode.Focus();
        }

        protected override async void OnDisappearing()
        {
            // Promotions entered on an inventory that was never completed are deleted when
            // leaving, unless inventories can be reopened; the scanner or the marketing material
            // screen opened over this page leaves it in the navigation stack.
            if (!this.inventoryCompleted && !Constants.CanReOpenInventory && !Navigation.NavigationStack.Contains(this))
                await this.DeleteInventoryPromotions();

            base.OnDisappearing();
        }

        /// <summary>
        /// Runs the insertion on button press.
        /// </summary>
        private async void OnButtonInsertProductClicked(object sender, EventArgs e)
        {
            await insertProduct();
        }

        /// <summary>
        /// Validates the current entries, builds a display row at the cursor, optionally saves it,
        /// appends it, then advances the cursor and resets the entry fields.
        /// </summary>
        private async Task insertProduct()
        {
            // In manual mode the row and column entries override the cursor before any checks.
            if (Constants.CanChooseProductPosition)
            {
                // Empty or non-numeric text keeps the next free position for that entry.
                if (long.TryParse(eColumns.Text, out long column)) this.nextColumn = column;
                if (long.TryParse(eRows.Text, out long row)) this.nextRow = row;

                // The row limit is checked here only in manual mode; otherwise OnNewRowClicked
                // checks it.
                if (this.nextRow > this.spaceRows)
                {
                    if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenOverRows, AppResources.Yes, AppResources.No))
                        return;
                }

                bool positionTaken = false;
                // Rejects a position already used by any entry in products, with a message and no
                // insert.
                for (int i = 0; i < products.Count && positionTaken == false; i++)
                {
                    if (products[i].Column == this.nextColumn && products[i].Row == this.nextRow)
                        positionTaken = true;
                }

                if (positionTaken == true)
                {
                    await DisplayAlert(AppResources.Warning, AppResources.ProductsInsertPositionConflict, AppResources.Ok);
                    return;
                }
            }

            // With 6 columns, column 7 asks for confirmation; a space with 0 columns is never
            // checked.
            if (this.spaceColumns > 0 && this.nextColumn > this.spaceColumns)
            {
                if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenOverColumns, AppResources.Yes, AppResources.No))
                    return;
            }

            string barcode = this.eBarcode.Text;
            decimal price;
            // Accepts only a "." decimal separator and no sign or thousands separators, so "1,50"
            // fails and price stays 0.
            bool priceValid = decimal.TryParse(this.ePrice.Text, NumberStyles.AllowDecimalPoint, new NumberFormatInfo { NumberDecimalSeparator = "." }, out price);
            int qty;
            bool qtyValid = int.TryParse(this.eQuantity.Text, out qty);

            // An empty barcode, once confirmed, records an empty peg with barcode "0", quantity 0
            // and price 0.
            if (barcode == null || barcode.Length == 0)
            {
                if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenQuestionEmptyPeg, AppResources.Yes, AppResources.No))
                    return;

                barcode = "0";
                qty = 0;
                price = 0;
            }
            else if (barcode.Length < 11 || ((this.inventoryType == (int)Constants.InventoryType.PostDOWithoutCategory && !priceValid) || !qtyValid))
                return;

            ProductPromotionDisplay product = new ProductPromotionDisplay();
            product.ProductBarcode = barcode;
            product.ProductPrice = price;
            product.ProductQuantity = qty;
            product.Row = this.nextRow;
            product.Column = this.nextColumn;
            product.ShowPrice = (this.inventoryType == (int)Constants.InventoryType.PostDOWithoutCategory) || (this.inventoryType == (int)Constants.InventoryType.PreDOWithoutCategory && Constants.PickPricePreInventory);
            product.CanDeleteItem = Constants.CanDeleteAllProducts;
            product.CanEditProduct = Constants.CanEditAllProducts;
            product.IdExternalPromotion = 0;

            if (this.isCompetitor)
            {
                DataFeedProductCompetitors dataFeedProductCompetitors = await App.Database.GetDataFeedProductCompetitors(barcode);
                product.ProductSKU = "";
                product.ProductName = dataFeedProductCompetitors != null ? dataFeedProductCompetitors.ProductName : "";
            }
            else
            {
                DataFeedProduct dataFeedProduct = await App.Database.GetDataFeedProduct(barcode);
                product.ProductSKU = dataFeedProduct != null ? dataFeedProduct.Sku : "";
                product.ProductName = dataFeedProduct != null ? (dataFeedProduct.ProductName != null ? dataFeedProduct.ProductName : "") : "";
            }

            // The delete permission moves to the newest row: the previous last row loses it and is
            // removed and re-added at the end, so the collection raises change events for it
            // without moving it.
            if (Constants.CanDeleteLastProduct)
            {
                product.CanDeleteItem = true;

                if (this.products.Count > 0)
                {
                    ProductPromotionDisplay lastProduct = this.products[this.products.Count - 1];
                    lastProduct.CanDeleteItem = false;

                    this.products.RemoveAt(this.products.Count - 1);
                    this.products.Add(lastProduct);
                }
            }

            //Caso seja inserção de produto depois de terminado o inventario, guardar o mesmo
            if (Constants.CanReOpenInventory)
            {
                // When reopening is allowed, the product is saved at once, and any pending
                // promotion is saved and linked. populate is false so the list is not rebuilt
                // before this row is added.
                int productId = await SaveProductIntoDatabase(product);
                product.productId = productId;

                if (this.lastPromotion != null)
                {
                    product.IdPromotion = await this.insertPromotion(false);
                }
            }


            this.products.Add(product);

            this.numberProductsInserted++;

            // Only the column advances; the row changes through OnNewRowClicked or the manual
            // entry.
            this.nextColumn++;
            this.eBarcode.Text = "";
            // While out of stock is on, the next quantity stays at 0.
            this.eQuantity.Text = this.sOutStock.IsToggled ? "0" : "";
            // Equivalent to PickPricePreInventory being set or the inventory being a
            // post-inventory; otherwise the hidden price keeps "0".
            if(Constants.PickPricePreInventory || (!Constants.PickPricePreInventory && this.inventoryType == (int)Constants.InventoryType.PostDOWithoutCategory))
            {
                ePrice.IsEnabled = true;
                this.ePrice.Text = "";
            }
           
            // Scrolls to the end of the list so the new row is visible.
            this.lvInventoryProducts.LayoutManager.ScrollToRowIndex(((ObservableCollection<ProductPromotionDisplay>)this.lvInventoryProducts.ItemsSource).Count, false);

            ChangeColumnsRows();

            // Turning the promotion switch off fires sPromotionToggled's off branch if it was on,
            // which re-enables the entry fields.
            this.sPromotion.IsToggled = false;
            this.eBarcode.IsEnabled = true;
            this.sOutStock.IsEnabled = true;

            this.eBarcode.Focus();
        }

        /// <summary>
        /// Saves the pending promotion and its photos, clears the pending state and, unless
        /// populate is false, rebuilds the list; returns the saved promotion's id.
        /// </summary>
        private async Task<long> insertPromotion(bool populate = true)
        {

            await App.Database.SaveInventoryPromotion(this.lastPromotion);
            // The new id is taken by reading the visit's last promotion after saving.
            InventoryPromotion lastInventoryPromotion = await App.Database.GetLastInventoryPromotion(this.idVisit);
            long lastIdPromotion = lastInventoryPromotion.id;

            for (int i = 0; i < this.lastPromotionPhotos.Count; i++)
            {
                PromotionPhoto promotionPhoto = this.lastPromotionPhotos[i];
                Photo photo = null;
                // An edited photo points idParent at the previous photo in the list, whose Id was
                // set by an earlier pass of this loop. The order of lastPromotionPhotos therefore
                // matters.
                if (promotionPhoto.Edited)
                {
                    photo = new Photo
                    {
                        idVisit = this.idVisit,
                        idPromotion = lastIdPromotion,
                        checkIn = false,
                        checkOut = false,                        
                        byteArrayImage = promotionPhoto.Image,
                        idParent = this.lastPromotionPhotos[i-1].Id,
                        Main = false,
                    };
                }
                else
                {
                    photo = new Photo
                    {
                        idVisit = this.idVisit,
                        idPromotion = lastIdPromotion,
                        checkIn = false,
                        checkOut = false,
                        byteArrayImage = promotionPhoto.Image,
                    };
                }

                long photoId = await App.Database.SavePhoto(photo);
                // Stores the saved id back on the photo so that a following edited photo can use
                // it as its parent.
                promotionPhoto.Id = photoId;
            }

            this.lastPromotion = null;
            this.lastPromotionPhotos = null;
            if (populate)
            {
                await Populate();
            }

            this.lvInventoryProducts.LayoutManager.ScrollToRowIndex(((ObservableCollection<ProductPromotionDisplay>)this.lvInventoryProducts.ItemsSource).Count, false);

            return lastIdPromotion;
        }

        /// <summary>
        /// Deletes the promotion and rebuilds the list so its row disappears.
        /// </summary>
        private async Task deletePromotion(long promotionId)
        {
            await App.Database.DeleteInventoryPromotion(promotionId);

            await this.Populate();
        }

        /// <summary>
        /// Turning out of stock on locks the quantity at "0"; turning it off re-enables the entry
        /// but leaves the text as it is.
        /// </summary>
        private void sOutStockToggled(object sender, ToggledEventArgs e)
        {
            this.eQuantity.IsEnabled = !e.Value;

            if (e.Value)
            {
                this.eQuantity.Text = "0";
            }

        }

        private async void sPromotionToggled(object sender, ToggledEventArgs e)
        {
            // Opens the promotion input popup with the current barcode, price and quantity text;
            // its result comes back through OnCallbackInputPromotion.
            if (e.Value)
            {
                InputPromotionPopupPage popup = new InputPromotionPopupPage(this.idVisit, this.isCompetitor, this.idBrand, -1, this.eBarcode.Text, this.ePrice.Text, this.eQuantity.Text);
                popup.backAction += OnCallbackInputPromotion;

                await PopupNavigation.Instance.PushAsync(popup, true);
            }
            else
            {
                // Re-enables the fields, but quantity only when out of stock is off, so a zero
                // quantity stays locked.
                ePrice.IsEnabled = true;
                eBarcode.IsEnabled = true;
                if(!sOutStock.IsToggled)
                    eQuantity.IsEnabled = true;

                sOutStock.IsEnabled = true;
                
            }
        }

        private async void bMktgMaterialClicked(object sender, EventArgs e)
        {
            // Pushed on top of this page, which stays in the navigation stack, so OnDisappearing
            // keeps the visit's promotions.
            await this.Navigation.PushAsync(new ProductInsertMktgMaterialScreen(this.idVisit, this.idSpace,this.eBarcode.Text));
        }
    }
}
