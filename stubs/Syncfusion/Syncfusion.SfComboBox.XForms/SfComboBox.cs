// Stand-in for Syncfusion's SfComboBox (package Syncfusion.SfComboBox.XForms): SelectedItem and
// SelectedIndex (-1 when none) follow DataSource; SelectionChanged on every change, SelectionChanging
// (cancellable) only before a user's pick, DevicePick(i) among DeviceChoices.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public object Value { get; internal set; }
    }

    public class SelectionChangingEventArgs : CancelEventArgs
    {
        public object Value { get; internal set; }
    }

    public class SfComboBox : View
    {
        object selectedItem;

        public IEnumerable DataSource { get; set; }
        public string DisplayMemberPath { get; set; }
        public DataTemplate ItemTemplate { get; set; }
        public object SelectedItem
        {
            get => selectedItem;
            set
            {
                if (Equals(selectedItem, value)) return;
                selectedItem = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(SelectedIndex));
                OnPropertyChanged(nameof(Text));
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { Value = value });
            }
        }
        /// <summary>
        /// SelectedIndex is read-only here and derived from SelectedItem, whereas Syncfusion's
        /// SelectedIndex can also be set to choose an item.
        /// </summary>
        public int SelectedIndex => Items.IndexOf(selectedItem);
        // What the closed box shows: the selected item's display text.
        public string Text => selectedItem == null ? null : Display(selectedItem);

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;
        public event EventHandler<SelectionChangingEventArgs> SelectionChanging;

        List<object> Items => (DataSource ?? new object[0]).Cast<object>().ToList();

        string Display(object item) => (DisplayMemberPath == null ? item : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item))?.ToString();

        public IList<string> DeviceChoices => Items.Select(Display).ToList();

        public void DevicePick(int index)
        {
            var item = Items[index];
            if (!IsEnabled || Equals(item, selectedItem)) return;
            var changing = new SelectionChangingEventArgs { Value = item };
            SelectionChanging?.Invoke(this, changing);
            if (!changing.Cancel) SelectedItem = item;
        }
    }
}
