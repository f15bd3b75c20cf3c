using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;

using TelviNix.Model;

namespace TelviNix.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PickerPopup : PopupPage
    {
        /// <summary>
        /// Event for item tapped and Cancel button clicked
        /// </summary>
        public event EventHandler<PickerPopupDisplayClass> backObject;

        /// <summary>
        /// Observable collection for candidate name showing
        /// </summary>
        ObservableCollection<PickerPopupDisplayClass> oc;

        /// <summary>
        /// Counts keystrokes so that only the newest pending search runs after its delay; each
        /// change takes its own snapshot of this value.
        /// </summary>
        int nTextChanged;

        List<PickerPopupDisplayClass> displayClass;

        /// <summary>
        /// Constructor for picker popup
        /// </summary>
        /// <param name="displayClass"></param>
        public PickerPopup(List<PickerPopupDisplayClass> displayClass)
        {
            // Stored before Populate, which reads this list.
            this.displayClass = displayClass;
            // Must run before Populate, since it creates eInputSearch and lvPicker.
            InitializeComponent();
            Populate();
        }

        /// <summary>
        /// Run when popup is appearing
        /// </summary>
        protected override void OnAppearing()
        {
            //Initialize the popup
            base.OnAppearing();
        }

        private void Populate()
        {
            // A null Text is treated as empty, so the full list is shown.
            string input = eInputSearch.Text == null ? "" : eInputSearch.Text;
            List<PickerPopupDisplayClass> matches;
            // Contains is ordinal and case-sensitive, so typing "ab" does not match "Abc".
            if (input.Length > 0)
                matches = displayClass.Where(d => d.DisplayName.Contains(input)).ToList();
            else
                matches = displayClass.ToList();

            // A new collection is assigned on each search rather than clearing the old one in
            // place.
            oc = new ObservableCollection<PickerPopupDisplayClass>();
            foreach (PickerPopupDisplayClass obj in matches.OrderBy(d => d.DisplayName))
            {
                // Each shown entry is a fresh copy, so a tapped item is never the same reference
                // as an element of the caller's list. Callers must match on Value or DisplayName.
                PickerPopupDisplayClass item = new PickerPopupDisplayClass();
                item.DisplayName = obj.DisplayName;
                item.Value = obj.Value;
                oc.Add(item);
            }
            lvPicker.ItemsSource = oc;
        }

        private void InputCompleted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Callback to the main controller
        /// </summary>
        protected void InvokeCallback(PickerPopupDisplayClass returnDisplayClass)
        {
            // The handler runs synchronously. This page does not close itself, so removing the
            // popup is left to the handler.
            backObject.Invoke(this, returnDisplayClass);
        }

        /// <summary>
        /// Action perfomed when screen is closed
        /// </summary>
        protected override void OnDisappearing()
        {
            //Invoke OnDisappearing
            base.OnDisappearing();
        }

        //Animation on screen appearing
        protected override Task OnAppearingAnimationEndAsync()
        {
            return Content.FadeTo(1, 250);
        }

        //Animation on screen hiding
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

        private void OnRowTapped(object sender, ItemTappedEventArgs e)
        {
            // The item is one of the copies built in Populate.
            PickerPopupDisplayClass item = (PickerPopupDisplayClass)e.Item;
            InvokeCallback(item);
        }

        /// <summary>
        /// Monitor the text change
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            //Add to list of keystrokes
            nTextChanged++;

            //Record the value of the integer (this needs to be to the current integer, so it is there
            //at the end of the delay).
            int localTextChanged = nTextChanged;

            //Delay the query for one second
            await Task.Delay(1000);

            //If another text change has occurred, its value will be different to the local, and the processes
            //will stop
            if (nTextChanged == localTextChanged)
            {
                //Search
                Populate();
            }
        }

        /// <summary>
        /// Callback to the main controller
        /// </summary>
        public void OnCancelButtonClicked(object sender, EventArgs e)
        {
            // Null signals that nothing was chosen.
            InvokeCallback(null);
        }
    }
}
