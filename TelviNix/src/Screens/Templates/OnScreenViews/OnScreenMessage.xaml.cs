/*
 * A StackLayout that exposes a visibility flag and message text as bindable properties, so a page
 * can drive an on-screen message through data binding; its XAML is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens.Templates.OnScreenViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OnScreenMessage : StackLayout
    {
        public static readonly BindableProperty IsVisibleMessageProperty =
             BindableProperty.Create("IsVisibleMessage", typeof(bool), typeof(OnScreenMessage), default(bool), BindingMode.TwoWay);

        /// <summary>
        /// Defaults to null and, like the visibility flag, binds TwoWay unless a binding sets its
        /// own mode.
        /// </summary>
        public static readonly BindableProperty MessageProperty =
             BindableProperty.Create("Message", typeof(string), typeof(OnScreenMessage), default(string), BindingMode.TwoWay);

        public bool IsVisibleMessage
        {
            get { return (bool)GetValue(IsVisibleMessageProperty); }
            set { SetValue(IsVisibleMessageProperty, value); }
        }

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public OnScreenMessage()
        {
            InitializeComponent();
        }
    }
}
