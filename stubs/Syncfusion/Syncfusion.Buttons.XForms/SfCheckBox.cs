// Stand-in for Syncfusion's SfCheckBox, SfRadioButton and SfRadioGroup (package Syncfusion.Buttons.XForms):
// IsChecked (bool?, default false) raises StateChanged on every change; checking a radio button
// unchecks the others of its group; a finger's toggle is DeviceCheck().
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class StateChangedEventArgs : EventArgs
    {
        public bool? IsChecked { get; internal set; }
    }

    public class SfCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(SfCheckBox), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfCheckBox)b).Changed((bool?)n));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SfCheckBox), null);

        public bool? IsChecked { get => (bool?)GetValue(IsCheckedProperty); set => SetValue(IsCheckedProperty, value); }
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        /// <summary>
        /// IsThreeState is stored but never read here, so DeviceCheck only flips between true and
        /// false, whereas Syncfusion's three-state check box can also reach the indeterminate
        /// (null) state by a tap.
        /// </summary>
        public bool IsThreeState { get; set; }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        void Changed(bool? now)
        {
            if (this is SfRadioButton && now == true && Parent is SfRadioGroup group)
                foreach (var other in group.Children)
                    if (other != this && other is SfRadioButton radio) radio.IsChecked = false;
            StateChanged?.Invoke(this, new StateChangedEventArgs { IsChecked = now });
        }

        public void DeviceCheck()
        {
            if (!IsEnabled || InputTransparent || (this is SfRadioButton && IsChecked == true)) return;
            IsChecked = IsChecked != true;
        }
    }

    public class SfRadioButton : SfCheckBox { }

    public class SfRadioGroup : StackLayout { }
}
