/*
 * Shows a list of external promotions that the user can search by text, filter by date window and
 * sort by one of four keys in either direction. The constructor fills both pickers, sorts the
 * incoming promotions by end date, newest first, and keeps that list as the master list. Each
 * search, filter or order change builds a new list from the master list and hands it to Populate,
 * which rebuilds the display rows and replaces the list view's items source. Text search waits a
 * second and runs only for the last keystroke. Tapping a row opens the detail page for that
 * promotion's id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using TelviNix.Model;
using System.Collections.ObjectModel;
using TelviNix.Resx;
using System.Globalization;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseExternalPromotionScreen : ContentPage
    {
        /// <summary>
        /// Picker item pairing a key with its label; one enum serves both pickers, with DateTo to
        /// Country used for sorting and All to ThisMonth for date filtering.
        /// </summary>
        class FilterOrderMethod
        {
            public enum IndexNumber
            {
                DateTo,
                Name,
                Chain,
                Country,
                All,
                ThisWeek,
                ThisMonth,
            }

            public IndexNumber Index { get; set; }
            public string Text { get; set; }
        }

        /// <summary>
        /// Row bound to the list view; the label strings are built in Populate, and Index is the
        /// row's position in the list Populate was given.
        /// </summary>
        class ExternalPromotionDisplay
        {
            public int Index { get; set; }
            public int Id { get; set; }
            public string Name { get; set; }
            public string Country { get; set; }
            public string Chain { get; set; }
            public string ChainCountry { get; set; }
            public string DateFrom { get; set; }
            public DateTime DateFromDate { get; set; }
            public DateTime DateToDate { get; set; }
            public string DateTo { get; set; }
            public string ValidationPeriod { get; set; }
            public string PromotionProductsMemo { get; set; }
        }

        /// <summary>
        /// Starts true to match the constructor's initial descending sort by DateTo.
        /// </summary>
        private bool descendingOrder = true;
        private int section = 0;
        private ObservableCollection<ExternalPromotionDisplay> promos;
        /// <summary>
        /// Master list, sorted once in the constructor; search and filtering both start from it,
        /// never from the subset currently shown.
        /// </summary>
        private List<ExternalPromotion> promotions;
        /// <summary>
        /// Holds whichever list was last passed to Populate.
        /// </summary>
        private List<ExternalPromotion> promotionsDisplayed;
        private int index = 0;
        /// <summary>
        /// Debounce counter: each keystroke raises it, and a delayed search runs only if no later
        /// keystroke has raised it again.
        /// </summary>
        private int nTextChanged = 0;

        public ChooseExternalPromotionScreen(List<ExternalPromotion> promotions)
        {
            InitializeComponent();
            Title = Resx.AppResources.ActivePromotion;
            lvExternalPromotions.AllowSwiping = true;
            // Date filter choices; All is selected first and leaves the list unfiltered, because
            // FilterOrderPromotions has no case for it.
            List<FilterOrderMethod> picker = new List<FilterOrderMethod>
            {
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.All,
                    Text = "All",
                },
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.ThisWeek,
                    Text = AppResources.ThisWeek,
                },
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.ThisMonth,
                    Text = AppResources.ThisMonth,
                },
            };
            pFilterDate.ItemsSource = picker;
            pFilterDate.SelectedIndex = 0;

            // Sort keys; DateTo is selected first.
            List<FilterOrderMethod> orderBy = new List<FilterOrderMethod>
            {
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.DateTo,
                    Text = AppResources.DateTo,
                },
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.Name,
                    Text = AppResources.Name,
                },
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.Chain,
                    Text = AppResources.Chain,
                },
                new FilterOrderMethod
                {
                    Index = FilterOrderMethod.IndexNumber.Country,
                    Text = AppResources.Country,
                },
            };
            pOrderMethods.ItemsSource = orderBy;
            pOrderMethods.SelectedIndex = 0;
            gOrdering.IsVisible = true;

            // Sorted copy kept as the source for search and filtering, and shown first, as the
            // order picker and arrow say.
            this.promotions = promotions.OrderByDescending(v => v.DateTo).ToList();
            Populate(this.promotions);
        }

        /// <summary>
        /// Rebuilds the rows from scratch and assigns a new collection on each call, rather than
        /// editing the old one. Index counts from 0 in list order, so a three-item list gives rows
        /// 0, 1 and 2. Dates are converted to local time and shown in the current culture's short
        /// date format. In the memo, each "&lt;br /&gt;" becomes a comma, so "A&lt;br /&gt;B" shows
        /// as "A,B".
        /// </summary>
        private void Populate(List<ExternalPromotion> promotions)
        {
            promotionsDisplayed = promotions;
            IsBusy = true;
            promos = new ObservableCollection<ExternalPromotionDisplay>();
            int index = 0;
            CultureInfo ci = CultureInfo.CurrentCulture;
            foreach (ExternalPromotion p in promotions)
            {
                promos.Add(new ExternalPromotionDisplay()
                {
                    Index = index,
                    Id = p.Id,
                    Name = AppResources.Name + ": " + p.Name,
                    Chain = p.Chain,
                    Country = p.Country,
                    ChainCountry = AppResources.Chain + ": " + p.Chain + " " + p.Country,
                    DateFrom = p.DateFrom.ToLocalTime().ToString("d", ci),
                    DateFromDate = p.DateFrom.ToLocalTime(),
                    DateToDate = p.DateTo.ToLocalTime(),
                    DateTo = p.DateTo.ToLocalTime().ToString("d", ci),
                    ValidationPeriod = AppResources.Validity + ": " + p.DateFrom.ToLocalTime().ToString("d", ci) + " - " + p.DateTo.ToLocalTime().ToString("d", ci),
                    PromotionProductsMemo = p.PromotionProductsMemo.Replace("<br />", ","),
                });
                index++;
            }
            lvExternalPromotions.ItemsSource = promos;
            IsBusy = false;
        }

        /// <summary>
        /// Debounce trace: typing "ab" quickly raises the counter to 1, then 2. The first handler
        /// wakes after 1 s, sees 2 rather than 1, and does nothing; the second runs the search.
        /// Matches keep the master list's order and are not passed through the date filter or the
        /// sort picker.
        /// </summary>
        async void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            nTextChanged++;
            int localTextChanged = nTextChanged;

            await Task.Delay(1000);

            if (nTextChanged == localTextChanged)
            {
                var searchedText = eSearch.Text.ToLower();
                // One character or none shows the whole master list. From two characters on, a
                // promotion matches if the text occurs in its name, chain, country or memo,
                // ignoring case.
                if (eSearch.Text.Length > 1)
                {
                    Populate(promotions.FindAll(v => 
                        v.Name.ToLower().Contains(searchedText) || 
                        v.Chain.ToLower().Contains(searchedText) ||
                        v.Country.ToLower().Contains(searchedText) ||
                        v.PromotionProductsMemo.ToLower().Contains(searchedText)));
                }
                else
                {
                    Populate(promotions);
                }
            }
        }

        void OrderButtonTapped(object sender, EventArgs e)
        {
            try
            {
                // The flag flips before the list is rebuilt, so a tap reverses the order shown and
                // the arrow with it.
                descendingOrder = !descendingOrder;
                // The arrow is turned 180 degrees for descending order and 0 for ascending.
                iOrderArrow.Rotation = descendingOrder ? 180 : 0;
                FilterOrderPromotions();
            }
            catch (Exception error)
            {
            }
        }

        void FilterPickerChanged(object sender, EventArgs e)
        {
            try
            {
                FilterOrderPromotions();
            }
            catch(Exception error)
            {

            }
        }

        /// <summary>
        /// Applies the date filter first and then the sort, starting from the master list each
        /// time, so any list from a text search is replaced. With All selected, filtered remains
        /// the master list itself, and sorting produces a new list from it.
        /// </summary>
        void FilterOrderPromotions()
        {
            List<ExternalPromotion> filtered = promotions;
            FilterOrderMethod.IndexNumber index = ((FilterOrderMethod)pFilterDate.SelectedItem).Index;

            // All three start at today's UTC date at midnight; monthEnd is used only for
            // ThisMonth.
            DateTime firstDate = DateTime.UtcNow.Date;
            DateTime lastDate = DateTime.UtcNow.Date;
            DateTime monthEnd = DateTime.UtcNow.Date;
            switch (index)
            {
                case FilterOrderMethod.IndexNumber.ThisWeek:
                    // Week runs Monday to Sunday from DayOfWeek, Sunday being 0: on a Wednesday
                    // (3) the start is today - 2 days and the end today + 4; on a Sunday it is
                    // today - 6 days to today.
                    firstDate = firstDate.AddDays(-(((int)firstDate.DayOfWeek + 6) % 7));
                    lastDate = firstDate.AddDays(6);
                    // Keeps only promotions lying wholly inside the window, up to the end of its
                    // Sunday; one that started before it or ends after it is dropped.
                    filtered = promotions.Where(v => v.DateFrom >= firstDate && v.DateTo < lastDate.AddDays(1)).ToList();
                    break;
                case FilterOrderMethod.IndexNumber.ThisMonth:
                    // Month window: first day of the current UTC month through its last day, e.g.
                    // February 2024 gives the 1st to the end of the 29th.
                    firstDate = new DateTime(firstDate.Year, firstDate.Month, 1);
                    monthEnd = firstDate.AddMonths(1).AddDays(-1);
                    // Bounds are UTC midnight dates compared with the raw DateFrom/DateTo; the
                    // window runs to the end of the last day.
                    filtered = promotions.Where(v => v.DateFrom >= firstDate && v.DateTo < monthEnd.AddDays(1)).ToList();
                    break;
            }
            // The same variable now holds the sort key; the date filter has already been applied
            // to filtered.
            index = ((FilterOrderMethod)pOrderMethods.SelectedItem).Index;
            switch (index)
            {
                case FilterOrderMethod.IndexNumber.DateTo:
                    if (descendingOrder)
                    {
                        // End dates are compared after conversion to local time; names, chains and
                        // countries below use the default string ordering.
                        Populate(filtered.OrderByDescending(v => v.DateTo.ToLocalTime()).ToList());
                    }
                    else
                    {
                        Populate(filtered.OrderBy(v => v.DateTo.ToLocalTime()).ToList());
                    }
                    break;
                case FilterOrderMethod.IndexNumber.Name:
                    if (descendingOrder)
                    {
                        Populate(filtered.OrderByDescending(v => v.Name).ToList());
                    }
                    else
                    {
                        Populate(filtered.OrderBy(v => v.Name).ToList());
                    }
                    break;
                case FilterOrderMethod.IndexNumber.Chain:
                    if (descendingOrder)
                    {
                        Populate(filtered.OrderByDescending(v => v.Chain).ToList());
                    }
                    else
                    {
                        Populate(filtered.OrderBy(v => v.Chain).ToList());
                    }
                    break;
                case FilterOrderMethod.IndexNumber.Country:
                    if (descendingOrder)
                    {
                        Populate(filtered.OrderByDescending(v => v.Country).ToList());
                    }
                    else
                    {
                        Populate(filtered.OrderBy(v => v.Country).ToList());
                    }
                    break;
            }
        }

        /// <summary>
        /// Clears the selection so the row does not stay highlighted and can be tapped again,
        /// stores the row's position in the index field, then opens the detail page for the
        /// promotion's Id.
        /// </summary>
        void LvExternalPromotions_ItemTapped(object sender, Syncfusion.ListView.XForms.ItemTappedEventArgs e)
        {
            SfListView listview = (SfListView)sender;
            var selectedPromo = (ExternalPromotionDisplay)e.ItemData;
            listview.SelectedItem = null;
            index = selectedPromo.Index;
            openPromoDetailPage(selectedPromo.Id);
        }

        /// <summary>
        /// Because the method is async void, the caller returns at once and does not wait for the
        /// push; the detail page receives only the promotion id.
        /// </summary>
        private async void openPromoDetailPage(int idPromo)
        {
            await Navigation.PushAsync(new ExternalPromotionDetail(idPromo));
        }
    }
}
