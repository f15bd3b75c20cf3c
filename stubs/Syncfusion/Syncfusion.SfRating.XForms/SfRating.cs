// Stand-in for Syncfusion's SfRating (package Syncfusion.SfRating.XForms): Value raises ValueChanged
// when it changes; a finger picks a value among DeviceChoices (whole or half steps up to ItemCount).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfRating.XForms
{
    public enum Precision { Standard, Half }

    public class ValueEventArgs : EventArgs { }

    public class SfRating : View
    {
        double rating;

        public double Value
        {
            get => rating;
            set
            {
                if (rating == value) return;
                rating = value;
                OnPropertyChanged();
                ValueChanged?.Invoke(this, new ValueEventArgs());
            }
        }
        public Precision Precision { get; set; }
        public int ItemCount { get; set; } = 5;

        public event EventHandler<ValueEventArgs> ValueChanged;

        double Step => Precision == Precision.Half ? 0.5 : 1;

        public IList<string> DeviceChoices => Enumerable.Range(0, (int)(ItemCount / Step) + 1).Select(i => (i * Step).ToString(CultureInfo.InvariantCulture)).ToList();

        public void DevicePick(int index)
        {
            if (IsEnabled && index >= 0 && index < DeviceChoices.Count) Value = index * Step;
        }
    }
}
