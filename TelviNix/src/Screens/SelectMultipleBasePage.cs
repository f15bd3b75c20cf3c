using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TelviNix.Screens
{
    /// <summary>
    /// Lists the items by their pickerText with a check box each (a tap on the row toggles it);
    /// GetSelection returns the checked items, read by the caller when it appears again.
    /// </summary>
    public class SelectMultipleBasePage<T> : ContentPage
    {
        private readonly List<T> items;
        private readonly List<CheckBox> checks = new List<CheckBox>();

        public SelectMultipleBasePage(List<T> items, List<T> preselected)
        {
            this.items = items;
            StackLayout list = new StackLayout { Margin = new Thickness(10) };
            foreach (T item in items)
            {
                CheckBox check = new CheckBox { IsChecked = preselected != null && preselected.Contains(item), Color = Color.FromHex("#E610218B") };
                Label text = new Label { TextColor = Color.Black, VerticalOptions = LayoutOptions.Center };
                text.SetBinding(Label.TextProperty, "pickerText");
                StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, BindingContext = item, Children = { check, text } };
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => check.IsChecked = !check.IsChecked;
                row.GestureRecognizers.Add(tap);
                checks.Add(check);
                list.Children.Add(row);
            }
            Content = new ScrollView { Content = list };
        }

        public List<T> GetSelection()
        {
            return items.Where((item, i) => checks[i].IsChecked).ToList();
        }
    }
}
