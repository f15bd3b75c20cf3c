/*
 * A StackLayout used as an activity indicator, with a busy flag and a caption exposed as bindable
 * properties so the page hosting it can bind them.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens.Templates.OnScreenViews
{
    public partial class CustomActivityIndicator : StackLayout
    {
        /// <summary>
        /// Defaults to false and binds TwoWay by default, so a binding without an explicit mode
        /// also writes changes back to its source.
        /// </summary>
        public static readonly BindableProperty IsBusyParentProperty =
            BindableProperty.Create("IsBusyParent", typeof(bool), typeof(CustomActivityIndicator), default(bool), BindingMode.TwoWay);

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create("Label", typeof(string), typeof(CustomActivityIndicator), default(string), BindingMode.TwoWay);

        public bool IsBusyParent
        {
            get { return (bool)GetValue(IsBusyParentProperty); }
            set { SetValue(IsBusyParentProperty, value); }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        public CustomActivityIndicator()
        {
            InitializeComponent();
        }
    }
}
