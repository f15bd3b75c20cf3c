/*
 * Drives the inventory list of the product insertion page: it takes results back from the
 * promotion, product and notes popups, handles swipe and tap actions on list rows, saves the
 * inventory when the user completes it, and controls the back button. The handlers share page
 * state. `products` backs the list, and `numberProductsInserted` counts the inserted products.
 * `itemIndex` is recorded by the swipe events and read by the tap gesture.
 * `promotionProductsModified` and `idPromotionModified` are set by deletes and popup callbacks and
 * read at completion. `inventoryCompleted` is set on confirmation and read by the back button.
 * Completion saves rows in order, optionally routes through a notes popup, and only then confirms
 * and leaves the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using TelviNix.Resx;
using System.Collections.ObjectModel;
using TelviNix.Model;
using System.Threading.Tasks;
using TelviNix.Popup;
using System.Globalization;

namespace TelviNix.Screens
{
    public partial class ProductsInsertProductScreen : ContentPage
    {
        /// <summary>
        /// Reads the promotion popup's positional result: 0 is the saved flag, 1 the promotion, 2
        /// its photos and 3 the quantity text. The popup is closed only at the end, after the
        /// insert calls have finished.
        /// </summary>
        private async void OnCallbackInputPromotion(object sender, object[] result)
        {
            bool saved = (bool)result[0];
            if (saved)
            {
                lastPromotion = (InventoryPromotion)result[1];
                lastPromotionPhotos = (List<Model.Helper.PromotionPhoto>)result[2];
                string promotionPrice = lastPromotion.price.ToString();
                string promotionBarCode = lastPromotion.barcode;
                string promotionQuantity = (string)result[3];
                // A null or empty quantity becomes "0", so only a whitespace-only quantity can
                // fail the check below.
                if (promotionQuantity == null || promotionQuantity.Length <= 0)
                {
					promotionQuantity = "0";
                }
                // With price, barcode and quantity all present, the product is inserted from the
                // promotion's values. Otherwise only the promotion is inserted and the promotion
                // switch is turned back off.
                if (promotionPrice.Trim().Length > 0 &&
                    promotionBarCode.Trim().Length > 0 &&
                    promotionQuantity.Trim().Length > 0)
                {
                    // The entries are filled from the promotion and locked before insertProduct
                    // runs, and the price's comma is turned into a dot, so "12,5" shows as "12.5".
                    ePrice.IsEnabled = false;
                    ePrice.Text = promotionPrice.Replace(',', '.');
                    eBarcode.IsEnabled = false;
                    eBarcode.Text = promotionBarCode;
                    eQuantity.IsEnabled = false;
                    eQuantity.Text = promotionQuantity;
                    sOutStock.IsEnabled = false;

                    await insertProduct();
                }
                else
                {
                    await insertPromotion(true);

                    sPromotion.IsToggled = false;
                }
            }
            else
            {
                // A cancelled promotion popup just resets the switch.
                sPromotion.IsToggled = false;
            }
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void OnButtonCompleteInventoryClicked(object sender, EventArgs e)
        {
            try
            {
                // The branches are exclusive and the zero check runs first. With 4 space pegs and
                // 2 slots, 7 inserted products asks the "more" question, 3 asks the "less"
                // question, and 4 to 6 asks nothing.
                if (numberProductsInserted <= 0)
                {
                    if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertZeroProductsScreenConfirmMessage, AppResources.Yes, AppResources.No))
                    {
                        return;
                    }

                    // Completing with no products hides the list and adds a row with a fixed
                    // barcode and quantity to products.
                    lvInventoryProducts.IsVisible = false;

                    var productCompleteInventary = new ProductPromotionDisplay();
                    productCompleteInventary.ProductBarcode = "123456789";
                    productCompleteInventary.ProductQuantity = -9999;
                    products.Add(productCompleteInventary);
                }
                else if (numberProductsInserted > numberSpacePegs + numberSlots)
                {
                    if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenConfirmMessageMore, AppResources.Yes, AppResources.No))
                    {
                        return;
                    }
                }
                else if (numberProductsInserted < numberSpacePegs)
                {
                    if (!await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenConfirmMessageLess, AppResources.Yes, AppResources.No))
                    {
                        return;
                    }
                }

                // Rows are written only when the inventory cannot be reopened or nothing was
                // inserted. Each row marked isProduct is saved one at a time, in list order.
                if (!Constants.CanReOpenInventory || numberProductsInserted <= 0)
                {
                    foreach (var product in products.Where(p => p.isProduct))
                    {
                        await SaveProductIntoDatabase(product);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the prompts or saves shows an error and erases the inventory
                // space identified by idSpace. The method then returns, so no confirmation or
                // notes popup follows.
                await DisplayAlert(AppResources.Confirm, AppResources.ProductInsertProductScreenInventaryErrorMessage, AppResources.Ok);
                await App.Database.EraseInventorySpace(idSpace);

                return;
            }

            // A promotion tied to an edited or deleted product must get a note before confirming;
            // completion then continues from the notes popup callback instead of here. Without an
            // evaluation to note, it is confirmed at once.
            if (promotionProductsModified && idPromotionModified != 0)
            {
                List<ExternalPromotionEvaluation> externalEvaluationStatus = await App.Database.GetExternalPromotionEvaluation(idVisit, idPromotionModified);
                // Only the first evaluation's Id is handed to the notes popup.
                if (externalEvaluationStatus != null && externalEvaluationStatus.Count > 0)
                {
                    Popup.PromotionChangedNotesPopupPage popUpPromotionNotes = new Popup.PromotionChangedNotesPopupPage(idPromotionModified, externalEvaluationStatus[0].Id);
                    popUpPromotionNotes.backString += OnCallbackPromotionChangedNotesPopupPage;
                    await PopupNavigation.Instance.PushAsync(popUpPromotionNotes, true);
                }
                else
                {
                    confirmSavedInventory();
                }
            }
            else
            {
                confirmSavedInventory();
            }

        }

        private async void OnCallbackPromotionChangedNotesPopupPage(object sender, string e)
        {
            // The notes popup is closed first. The inventory is confirmed only when the callback
            // string is exactly "OK"; any other value leaves the page open and unconfirmed.
            await PopupNavigation.Instance.PopAsync(true);

            if (e.Equals("OK"))
            {
                confirmSavedInventory();
            }
        }

        /// <summary>
        /// Sets inventoryCompleted only after the user dismisses the success alert, then leaves the
        /// page. Because this method is async void, callers continue without waiting for it.
        /// </summary>
        private async void confirmSavedInventory()
        {
            await DisplayAlert(AppResources.Confirm, AppResources.ProductInsertProductScreenInventarySuccessMessage, AppResources.Ok);

            inventoryCompleted = true;
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Maps a display row to a new InventoryProduct under the current space visit and inventory
        /// type. Both timestamps are set to UTC now, and the database result is returned.
        /// </summary>
        private async Task<int> SaveProductIntoDatabase(ProductPromotionDisplay product)
        {
            InventoryProduct inventoryProduct = new InventoryProduct();
            inventoryProduct.barcode = product.ProductBarcode;
            inventoryProduct.column = product.Column;
            inventoryProduct.dateIns = DateTime.UtcNow;
            inventoryProduct.dateUpd = DateTime.UtcNow;
            inventoryProduct.idInvSpaceVisit = idSpaceVisit;
            inventoryProduct.price = product.ProductPrice;
            inventoryProduct.qty = product.ProductQuantity;
            inventoryProduct.row = product.Row;
            inventoryProduct.inventoryType = inventoryType;
            inventoryProduct.idExternalPromotion = product.IdExternalPromotion;

            return await App.Database.SaveInventoryProduct(inventoryProduct);
        }


        /// <summary>
        /// Deletes each promotion row that has a positive IdPromotion, one awaited call at a time.
        /// The back button uses this when leaving an unfinished inventory.
        /// </summary>
        private async Task DeleteInventoryPromotions()
        {
            foreach (var product in products.Where(p => p.IdPromotion > 0))
            {
                await App.Database.DeleteInventoryPromotion(product.IdPromotion);
            }
        }

        private async void TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            // itemIndex is -1 from swipe start until swipe end, so a tap during a swipe does
            // nothing.
            if (itemIndex >= 0)
            {
                ObservableCollection<ProductPromotionDisplay> productsPromotions = (ObservableCollection<ProductPromotionDisplay>)lvInventoryProducts.ItemsSource;

                ProductPromotionDisplay productPromotion = productsPromotions[itemIndex];
                if (productPromotion != null)
                {
                    if (productPromotion.isProduct)
                    {
                        List<InventoryPromotion> inventoryPromotions =
                                await App.Database.GetInventoryPromotions(idVisit, productPromotion.ProductBarcode);

                        int occurencesProductInventory =
                            await App.Database.GetInventoryProductsOccurences(idVisit, productPromotion.ProductBarcode);

                        // A product whose barcode has promotions and appears at most once in the
                        // visit takes its promotions with it. With 1 occurrence and 2 promotions,
                        // both are deleted. With 2 occurrences, only this row goes, because the
                        // barcode is still inventoried elsewhere.
                        if (inventoryPromotions.Count > 0 && occurencesProductInventory <= 1)
                        {
                            if (!await DisplayAlert(AppResources.Confirm, AppResources.ProductPopupConfirmDeleteAlsoPromotions, AppResources.Yes, AppResources.No))
                            {
                                return;
                            }

                            await DeleteProduct(productPromotion.productId);
                            await App.Database.DeleteInventoryPromotions(idVisit, productPromotion.ProductBarcode);
                        }
                        else
                        {
                            if (!await DisplayAlert(AppResources.Confirm, AppResources.GenericDeleteRowConfirmMessage, AppResources.Yes, AppResources.No))
                            {
                                return;
                            }

                            await DeleteProduct(productPromotion.productId);
                        }
                    }
                    else
                    {
                        if (!await DisplayAlert(AppResources.Confirm, AppResources.ProductChooseSpaceScreenDeletePromotionQuestionMessage, AppResources.Yes, AppResources.No))
                        {
                            return;
                        }

                        await App.Database.DeleteInventoryPromotion(productPromotion.IdPromotion);
                        // Promotion rows are removed from the list directly here, while product
                        // rows are removed inside DeleteProduct.
                        productsPromotions.RemoveAt(itemIndex);
                    }
                    // The swipe is reset only after a completed action; cancelling any
                    // confirmation returns before this line.
                    lvInventoryProducts.ResetSwipe(false);
                }
            }
        }

        private void lvInventoryProductsSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Clears the stored index so a stale index from an earlier swipe cannot be acted on.
            itemIndex = -1;
        }

        private void lvInventoryProductsSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            // Records the swiped row for the tap gesture handler.
            itemIndex = e.ItemIndex;
        }

        /// <summary>
        /// Always returns true, which suppresses the platform's default back action. Any leaving is
        /// done by PopAsync on the main thread, and navigation exceptions are swallowed.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!Constants.CanReOpenInventory)
            {
                // Only an unfinished inventory that cannot be reopened asks first. On yes, it
                // deletes this list's promotions before leaving.
                if (!inventoryCompleted)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            bool result = await DisplayAlert(AppResources.Warning, AppResources.ProductInsertProductScreenQuitInsertWarning, AppResources.Yes, AppResources.No);
                            if (result)
                            {
                                await DeleteInventoryPromotions();
                                await Navigation.PopAsync();
                            }
                        }
                        catch (Exception)
                        {
                            //ignored
                        }
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            await Navigation.PopAsync();
                        }
                        catch (Exception)
                        {
                            //ignored
                        }
                    });
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        await Navigation.PopAsync();
                    }
                    catch (Exception)
                    {
                        //ignored
                    }
                });
            }

            return true;
        }


        private async void OnItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            if (e.ItemData == null)
                return;

            ProductPromotionDisplay item = (ProductPromotionDisplay)e.ItemData;

            // Editability is checked before deletability. Products open the product popup, whose
            // answer arrives in OnCallBackPopup, and promotions open the promotion popup, which
            // reloads the list on return.
            if (item.CanEditProduct)
            {
				if (item.isProduct)
				{
                    var popUp = new Popup.ProductPopup(item.productId,
                                                       idVisit,
                                                       item.ProductBarcode,
                                                       item.ProductSKU,
                                                       item.ProductPrice,
                                                       item.ProductQuantity,
                                                       item.IdExternalPromotion);
                    popUp.backParameters += OnCallBackPopup;
                    await PopupNavigation.Instance.PushAsync(popUp, true);
                }
				else
				{
					var popupPromotions = new Popup.InputPromotionPopupPage(idVisit, isCompetitor, idBrand, item.IdPromotion);
					popupPromotions.backAction += PagePromotionbackAction;
					await PopupNavigation.Instance.PushAsync(popupPromotions, true);
				}
            } 
			else if (item.CanDeleteItem)
			{
                // A deletable product is removed without a confirmation, while a promotion asks
                // first.
                if (item.isProduct)
                {
                    await DeleteProduct(item.productId);
                }
				else
				{
					if (!await DisplayAlert(AppResources.Question, AppResources.ProductChooseSpaceScreenDeletePromotionQuestionMessage, AppResources.Yes, AppResources.No))
					{
						return;
					}

					await deletePromotion(item.IdPromotion);
				}
			}
        }

        /// <summary>
        /// Closes the promotion popup and reloads the list, so any edits made there show up.
        /// </summary>
        private async void PagePromotionbackAction(object sender, object[] e)
        {
            await PopupNavigation.Instance.PopAsync(true);
            await Populate();
        }

        private async void OnCallBackPopup(object sender, object[] parameters)
        {
            await PopupNavigation.Instance.PopAsync(true);

            // A null result means nothing changed. The popup has already been closed at this
            // point.
            if (parameters == null) return;

            // The callback array is positional: 0 id, 1 delete, 2 delete promotions, 3 modify, 4
            // price text, 5 quantity, 6 barcode, 7 promotion id, 8 promotion product modified.
            long productId = Convert.ToInt64(parameters[0]);
            bool delete = Convert.ToBoolean(parameters[1]);

            bool deletePromotionsFromProduct = Convert.ToBoolean(parameters[2]);

            if (delete)
            {
                await DeleteProduct(productId);

                if (deletePromotionsFromProduct)
                {
                    // Promotions are deleted by the barcode at position 6.
                    await App.Database.DeleteInventoryPromotions(idVisit, (string)parameters[6]);
                }
            }
            else
            {
                bool modify = Convert.ToBoolean(parameters[3]);
                if (modify)
                {
                    try
                    {
                        decimal newPrice;
                        // The price text is parsed with a dot as the decimal separator, so "12.50"
                        // gives 12.50. If parsing fails, newPrice stays 0 and the update still
                        // runs with that price.
                        decimal.TryParse((string)parameters[4], NumberStyles.Any, new NumberFormatInfo { NumberDecimalSeparator = "." }, out newPrice);
                        int newQty = Convert.ToInt32(parameters[5]);
                        await UpdateProduct(productId, newQty, newPrice);
                    }
                    catch (Exception ex)
                    {
                        //ignored
                    }
                }
            }

            // Promotion tracking is read whether the product was deleted, modified or left alone.
            // The flags it sets decide at completion whether the notes popup appears.
            Int32 idPromotion = Convert.ToInt32(parameters[7]);
            Boolean promoProductModified = Convert.ToBoolean(parameters[8]);
            if (idPromotion != 0 && promoProductModified)
            {
                promotionProductsModified = true;
                idPromotionModified = Convert.ToInt64(parameters[7]);
            }

            await Populate();
        }

        /// <summary>
        /// The database row is deleted only when the inventory can be reopened and the product is
        /// not tied to an external promotion. The inserted counter drops by one in every case.
        /// </summary>
        private async Task DeleteProduct(long productId)
        {
            InventoryProduct currentProduct = await App.Database.GetInventoryProduct(productId);

            if (Constants.CanReOpenInventory)
            {
                if (currentProduct != null)
                {
                    if (currentProduct.idExternalPromotion == 0)
                    {
                        await App.Database.DeleteInventoryProduct(productId);
                    }
                }
            }
            numberProductsInserted -= 1;

            ProductPromotionDisplay productPromotion = products.Where(p => p.productId == productId).FirstOrDefault();
            if (productPromotion != null)
            {
                // The freed row and column become the next insert position, and ChangeColumnsRows
                // is then called.
                nextRow = productPromotion.Row;
                nextColumn = productPromotion.Column;
                ChangeColumnsRows();

                // For a product from an external promotion, the first evaluation's level is set to
                // 2. The stored product is kept but moved to row 0, column 0. The promotion is
                // then flagged as modified, so completion asks for notes.
                if (productPromotion.IdExternalPromotion != 0)
                {
                    List<ExternalPromotionEvaluation> listaEvalExt = await App.Database.GetExternalPromotionEvaluation(idVisit, productPromotion.IdExternalPromotion);
                    if (listaEvalExt.Count > 0)
                    {
                        ExternalPromotionEvaluation extPromEvaluation = listaEvalExt[0];
                        extPromEvaluation.EvaluationLevel = 2;
                        await App.Database.SaveExternalPromotionEvaluation(extPromEvaluation);
                    }

                    if (currentProduct != null)
                    {
                        currentProduct.row = 0;
                        currentProduct.column = 0;
                        currentProduct.dateUpd = DateTime.UtcNow;
                        await App.Database.SaveInventoryProduct(currentProduct);
                    }

                    promotionProductsModified = true;
                    idPromotionModified = currentProduct != null ? currentProduct.idExternalPromotion : productPromotion.IdExternalPromotion;
                }
            }

            // The row is looked up again and removed from the list, even when it had no display
            // row above.
            var product = products.Where(p => p.productId == productId).FirstOrDefault();
            products.Remove(product);

            // When last-product deletion is allowed, the new last row becomes deletable. It is
            // removed and re-added so the collection raises change notifications for that row.
            if ((products.Count > 0) && (Constants.CanDeleteLastProduct))
            {
                ProductPromotionDisplay item = products[products.Count - 1];
                item.CanDeleteItem = true;
                products.RemoveAt(products.Count - 1);
                products.Add(item);
            }
        }

        /// <summary>
        /// Loads the stored product and overwrites its quantity, price and update time. It expects
        /// the product to exist in the database.
        /// </summary>
        private async Task UpdateProduct(long productId, int qty, decimal price)
        {
            InventoryProduct currentProduct = await App.Database.GetInventoryProduct(productId);
            currentProduct.qty = qty;
            currentProduct.price = price;
            currentProduct.dateUpd = DateTime.UtcNow;
            await App.Database.SaveInventoryProduct(currentProduct);
        }

        private void BarcodeCompleted(object sender, EventArgs e)
        {
            // Moves focus from barcode to quantity for fast entry.
            eQuantity.Focus();
        }

        private void QuantityCompleted(object sender, EventArgs e)
        {
            // Price focus follows quantity only for post-inventory without category, or
            // pre-inventory without category when prices are picked in pre-inventory.
            if (inventoryType == (int)Constants.InventoryType.PostDOWithoutCategory ||
                (inventoryType == (int)Constants.InventoryType.PreDOWithoutCategory && Constants.PickPricePreInventory))
            {
                ePrice.Focus();
            }
        }
    }
}
