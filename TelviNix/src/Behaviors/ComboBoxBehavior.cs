/*
 * Tracks whether an SfComboBox has a selection: while attached, each SelectionChanged event sets
 * the read-only bindable IsValid to true when the event carries a non-null value and false
 * otherwise, and IsValid starts false.
 */
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace TelviNix.Behaviors
{
    class ComboBoxBehavior : Behavior<SfComboBox>
    {
        /// <summary>
        /// Made read-only so that only this class, holding the key, can set IsValid; bindings can
        /// only read it.
        /// </summary>
        private static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool), typeof(ComboBoxBehavior), false);
        public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            private set { SetValue(IsValidPropertyKey, value); }
        }

        protected override void OnAttachedTo(SfComboBox bindable)
        {
            bindable.SelectionChanged += BindableSelectionChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(SfComboBox bindable)
        {
            bindable.SelectionChanged -= BindableSelectionChanged;
            base.OnDetachingFrom(bindable);
        }

        private void BindableSelectionChanged(object sender, Syncfusion.XForms.ComboBox.SelectionChangedEventArgs e)
        {
            IsValid = (e.Value != null);
        }
    }
}
