/*
 * Lists the contacts stored for one position id, opens a detail popup for a row, and soft-deletes
 * or restores contacts. Populate reads the contacts for idPos from App.Database, wraps each in a
 * row object and replaces the list's ItemsSource, with one extra row appended at the end. Each
 * handler that changes data, or closes the popup, calls Populate afterwards so the list matches
 * the database.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Model;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Services;
using TelviNix.Popup;
using FFImageLoading.Forms;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactScreen : ContentPage
    {
        /// <summary>
        /// Row model for the list: contact rows have exactly one of canBeDeleted or canBeRestored
        /// set, while the appended last row has neither.
        /// </summary>
        class ContactDisplay
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string Surname { get; set; }
            public bool LastRow { get; set; }
            public bool notLastRow { get { return !LastRow; } }
            public string img { get; set; }
            public bool canBeDeleted { get; set; }
            public bool canBeRestored { get; set; }
        }

        private int idPos;

        public ContactScreen(int idPos)
        {
            this.idPos = idPos;
            InitializeComponent();
            // Populate is not awaited, so the constructor returns before the list is filled.
            Populate();
        }

        async Task Populate()
        {
            ObservableCollection<ContactDisplay> contactsDisplay = new ObservableCollection<ContactDisplay>();
            List<Contact> contacts = await App.Database.GetContacts(idPos);
            foreach(var c in contacts)
            {
                ContactDisplay d = new ContactDisplay() {
                    Id = c.localId,
                    img = "blueArrow.png",
                    LastRow = false,
                    Name = c.name,
                    Surname = c.surname,
                    canBeRestored = !c.isEnabled,
                    canBeDeleted = c.isEnabled
                };
                contactsDisplay.Add(d);
            }

            // The trailing row keeps Id at its default 0 and LastRow true, and both values are
            // passed to the popup when it is tapped.
            contactsDisplay.Add(new ContactDisplay() { img = "plus.png", LastRow = true, canBeRestored = false, canBeDeleted = false});
            lvContacts.ItemsSource = contactsDisplay;

        }

        async void OnItemTapped(Object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;

            ListView lv = (ListView)sender;
            // The row is read before SelectedItem is cleared below, since clearing it first would
            // leave a null here.
            ContactDisplay item = (ContactDisplay)lv.SelectedItem;

            // Clearing the selection lets the same row be tapped again later.
            lv.SelectedItem = null;

            ContactDetailPopup contactPopup = new ContactDetailPopup(item.LastRow, item.Id, this.idPos);
            contactPopup.backParameters += OnCallBackPopup;
            await PopupNavigation.Instance.PushAsync(contactPopup);
        }

        async void OnCallBackPopup(object sender, object[] parameters)

        {

            await PopupNavigation.Instance.PopAsync();
            //Update contacts list view content
            await Populate();
        }


        async void OnRestoreContactButtonClicked(object sender, EventArgs e)
        {
            // The image's ClassId holds the contact Id as text; Convert.ToInt32 throws on
            // non-numeric text.
            int id = Convert.ToInt32(((CachedImage)sender).ClassId);

            Contact c = await App.Database.GetContact(id);
            c.isEnabled = true;
            c.dateUpd = DateTime.UtcNow;
            // Setting toBeUpdated with a UTC timestamp marks the change on the record instead of
            // removing it.
            c.toBeUpdated = true;

            await App.Database.SaveContact(c);

            await Populate();
        }

        async void OnDeleteContactButtonClicked(object sender, EventArgs e)
        {
            int id = Convert.ToInt32(((CachedImage)sender).ClassId);

            Contact c = await App.Database.GetContact(id);
            // Disabling keeps the row in the database, so it shows again with a restore button.
            c.isEnabled = false;
            c.toBeUpdated = true;
            c.dateUpd = DateTime.UtcNow;

            await App.Database.SaveContact(c);

            await Populate();
        }

        async void OnConfirmButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync();
        }
    }
}
