/*
 * Defines two plain nested row types for the profile page: Properties carries one field's text,
 * flags and picker, date or image data, and Right carries a named checked state. Neither class
 * implements INotifyPropertyChanged, so changes made after binding are not announced by these
 * types.
 */
using System;
using System.Collections.ObjectModel;

using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Services;
using TelviNix.Behaviors;
using TelviNix.Model;
using TelviNix.Screens.Templates;
using TelviNix.Screens.Templates.OnScreenViews;

using Plugin.Media;
using Plugin.Media.Abstractions;

using Syncfusion.SfPicker.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.SfDataGrid.XForms;

using Xamarin.Forms;

using ZXing.Net.Mobile.Forms;

namespace TelviNix.Screens
{
    public partial class ViewProfileScreen : ContentPage
    {
        /// <summary>
        /// Holds one row's state; the visible flags pick which input shows, and nothing here keeps
        /// them exclusive.
        /// </summary>
        public class Properties
        {
            public string name { get; set; }
            public string value { get; set; }
            public bool enable { get; set; }
            public string nameField { get; set; }
            public bool check { get; set; }
            public bool visibleEntry { get; set; }
            public bool visibleCheckbox { get; set; }
            public bool visibleCountryPicker { get; set; }
            public bool visibleCulturePicker { get; set; }
            public bool visibleDatePicker { get; set; }
            public bool visibleImage { get; set; }
            /// <summary>
            /// Read-only and computed from visibleImage, so setting visibleImage true yields false
            /// here: each row shows its image or its label.
            /// </summary>
            public bool visibleLabel { get { return !visibleImage; } }
            public ImageSource image { get; set; }

            public ObservableCollection<Country> pickerCountrySource { get; set; }
            public ObservableCollection<Culture> pickerCultureSource { get; set; }
            /// <summary>
            /// Stored apart from both picker sources; nothing here checks it against their counts.
            /// </summary>
            public int selectedIndex { get; set; }
            public DateTime dateDatePicker { get; set; }
        }
        /// <summary>
        /// Pairs a display name and field name with one checked flag.
        /// </summary>
        public class Right
        {
            public string name { get; set; }
            public bool check { get; set; }
            public string nameField { get; set; }
        }
    }
}
