/*
 * Lets the user add order lines to a visit, list them and delete them with a swipe. The
 * constructor fills the fulfillment-type and price-type pickers, then Populate reads the visit's
 * orders from App.Database into an ObservableCollection bound to lvOrder. Insert builds an Order
 * from the entries and the selected picker indexes, saves it and calls Populate again. The swipe
 * handlers store the swiped row index in itemIndex, and the tap handler uses it to delete that row
 * after the user confirms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using TelviNix.Interfaces;
using TelviNix.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using TelviNix.Popup;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderInsertOrderScreen : ContentPage
    {
        long idVisit;

        /// <summary>
        /// Fulfillment ids in the same order as the pFulfillmentType items, so a picker index maps
        /// straight to an id.
        /// </summary>
        List<long> idTypes;

        /// <summary>
        /// Price-type codes 1 and 2, paired by position with the CostPerUnit and TotalCost picker
        /// labels.
        /// </summary>
        List<int> idPriceTypes;

        /// <summary>
        /// Index of the row whose swipe last ended; -1 means no swiped row.
        /// </summary>
        int itemIndex = -1;

        ObservableCollection<OrderProductDisplay> orderProductsDisplay;

        /// <summary>
        /// One list row, holding the stored order fields plus display text resolved for binding.
        /// </summary>
        protected class OrderProductDisplay
        {
            public long id { get; set; }
            public string sku { get; set; }
            public int qty { get; set; }
            public decimal price { get; set; }
            public string priceType { get; set; }
            public string fulfillmentName { get; set; }
            public string note { get; set; }

            /// <summary>
            /// Joins the amount and the currency with a space, e.g. price 12.5 and currency "EUR"
            /// give "12.5 EUR".
            /// </summary>
            public string priceText { 
                get
                {
                    return price.ToString() + " " + currency;
                }
            }

            public string currency
            {
                get
                {
                    // If the platform helper throws, currency is empty and priceText ends with a
                    // trailing space.
                    try
                    {
                        return DependencyService.Get<IRegionInfoHelper>().GetCurrentCurrency();
                    }
                    catch (Exception e)
                    {
                        return "";
                    }
                }
            }

            public OrderProductDisplay()
            {

            }
        }
        public OrderInsertOrderScreen(long idVisit)
        {
            this.idVisit = idVisit;
            InitializeComponent();
            fillPickers();
        }

        /// <summary>
        /// Runs as async void from the constructor, so the pickers and list fill after the page is
        /// built; both pickers start on their first item.
        /// </summary>
        private async void fillPickers()
        {
            List<string> types = new List<string>();
            var fulfillmentTypes = await App.Database.GetOrderFulfillmentTypes();
            idTypes = new List<long>();
            foreach (var type in fulfillmentTypes)
            {
                types.Add(type.FulfillmentType);
                idTypes.Add(type.Id);
            }
            pFulfillmentType.ItemsSource = types;
            pFulfillmentType.SelectedIndex = 0;

            List<string> priceTypes = new List<string>();
            idPriceTypes = new List<int>();
            priceTypes.Add(Resx.AppResources.CostPerUnit);
            priceTypes.Add(Resx.AppResources.TotalCost);
            idPriceTypes.Add(1);
            idPriceTypes.Add(2);
            pPriceTypes.ItemsSource = priceTypes;
            pPriceTypes.SelectedIndex = 0;

            await Populate();
        }

        /// <summary>
        /// Rebuilds the whole collection on each call, with one extra database lookup per line to
        /// get its fulfillment name.
        /// </summary>
        private async Task Populate()
        {

            List<Order> orderProducts = await App.Database.GetOrder(idVisit);
            orderProductsDisplay = new ObservableCollection<OrderProductDisplay>();
            foreach (Order orderProduct in orderProducts)
            {
                string fulfillmentName = (await App.Database.GetOrderFulfillmentType(orderProduct.FulFillmentId)).FulfillmentType;

                OrderProductDisplay orderProductDisplay = new OrderProductDisplay();
                orderProductDisplay.sku = orderProduct.Sku;
                orderProductDisplay.qty = orderProduct.Qty;
                orderProductDisplay.fulfillmentName = fulfillmentName;
                orderProductDisplay.price = orderProduct.Price;
                // Any PriceType other than 1 is shown as total cost.
                orderProductDisplay.priceType = orderProduct.PriceType == 1 ? Resx.AppResources.CostPerUnit : Resx.AppResources.TotalCost;
                orderProductDisplay.note = orderProduct.Note;
                orderProductDisplay.id = orderProduct.Id;
                orderProductsDisplay.Add(orderProductDisplay);
            }
            lvOrder.ItemsSource = orderProductsDisplay;
        }
        private async void OnButtonInsertOrderClicked(object sender, EventArgs e)
        {
            Order orderProduct = new Order();
            orderProduct.DateIns = DateTime.UtcNow;
            orderProduct.FulFillmentId = idTypes[pFulfillmentType.SelectedIndex];
            // int.Parse throws if the quantity entry is empty or not a whole number.
            orderProduct.Qty = int.Parse(eQty.Text);
            orderProduct.Sku = eSku.Text;
            orderProduct.IdVisit = idVisit;
            orderProduct.PriceType = idPriceTypes[pPriceTypes.SelectedIndex];

            if (ePrice.Text != null && ePrice.Text.Length > 0)
            {
                // Uses a dot as the decimal separator whatever the device culture, so "3.50"
                // parses to 3.50; AllowDecimalPoint alone means signs and thousands separators
                // make parsing throw.
                var invC = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };
                orderProduct.Price = decimal.Parse(ePrice.Text, System.Globalization.NumberStyles.AllowDecimalPoint, invC);
            }
            else
            {
                // An empty price is saved as 0.
                orderProduct.Price = 0;
            }
            orderProduct.Note = eNote.Text;

            await App.Database.SaveOrder(orderProduct);
            await Populate();

            // Focus goes back to price for the next line; PriceCompleted then moves it to
            // quantity.
            ePrice.Focus();
        }

        private async void EntrySkuTapped(object sender, EventArgs e)
        {
            PriceListPickerPopup page = new PriceListPickerPopup(1, 1, 0);
            // The callback is attached before the popup opens so the chosen SKU comes back through
            // backString.
            page.backString += OnCallbackPriceListPicker;
            await PopupNavigation.Instance.PushAsync(page);
        }

        private async void OnCallbackPriceListPicker(object sender, string e)
        {
            // Closes the popup first; an empty result puts the search prompt back into the label.
            await PopupNavigation.Instance.PopAsync();
            eSku.Text = e;
            lSku.Text = (e.Length == 0) ? Resx.AppResources.OrderScreenSearchProduct : e;
        }

        private void OnOrderItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
            {
                return;
            }
            ((ListView)sender).SelectedItem = null;
        }

        private void PriceCompleted(object sender, EventArgs e)
        {
            eQty.Focus();
        }

        private async void TapGestureRecognizerTapped(object sender, EventArgs e)
        {
            // Acts only after a swipe has ended on a row; otherwise itemIndex is -1 and the tap is
            // ignored.
            if (itemIndex >= 0)
            {
                ObservableCollection<OrderProductDisplay> orderProducts = (ObservableCollection<OrderProductDisplay>)lvOrder.ItemsSource;
                OrderProductDisplay order = orderProducts[itemIndex];
                if (order != null)
                {
                    var confirmed = await this.DisplayAlert(Resx.AppResources.Confirm, Resx.AppResources.GenericDeleteRowConfirmMessage, Resx.AppResources.Yes, Resx.AppResources.No);
                    if (confirmed)
                    {
                        await App.Database.DeleteOrder(order.id);
                        await Populate();
                    }
                    // The swipe is closed whether or not the deletion was confirmed.
                    lvOrder.ResetSwipe(false);
                }
            }
        }

        private void lvOrderSwipeStarted(object sender, Syncfusion.ListView.XForms.SwipeStartedEventArgs e)
        {
            // Cleared when a new swipe begins so a tap cannot act on the previously swiped row.
            itemIndex = -1;
        }

        private void lvOrderSwipeEnded(object sender, Syncfusion.ListView.XForms.SwipeEndedEventArgs e)
        {
            itemIndex = e.ItemIndex;
        }
    }
}
