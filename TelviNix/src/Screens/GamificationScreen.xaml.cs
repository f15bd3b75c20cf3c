/*
 * A carousel page with XAML compiled at build time, whose constructor only loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;
using Newtonsoft.Json;

namespace TelviNix.Screens
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GamificationScreen : CarouselPage
    {     
        public GamificationScreen()
        {
            // Without this call, the pages declared in markup never appear.
            InitializeComponent();                   
        }
    }
}
