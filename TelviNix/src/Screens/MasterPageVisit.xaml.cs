/*
 * Builds the side menu shown during a visit: three entries, each pairing a localized title and
 * icon with a page type. The public ListView property exposes the list to outside code.
 */
namespace TelviNix.Screens {
    using System.Collections.Generic;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPageVisit : ContentPage {
        
        public ListView ListView {
            get {
                return listView;
            }
        }
        
        public MasterPageVisit() {
            this.InitializeComponent();
            List<MasterPageItem> masterPageItems = new List<MasterPageItem>();
            masterPageItems.Add(new MasterPageItem() { Title = Resx.AppResources.Contacts, IconSource = "profile.png", TargetType = typeof(ContactScreen) });
            masterPageItems.Add(new MasterPageItem() { Title = Resx.AppResources.SuspendVisit, IconSource = "suspend.png", TargetType = typeof(HomeScreen) });
            // This entry carries no target page type, unlike the other two.
            masterPageItems.Add(new MasterPageItem() { Title = Resx.AppResources.QuitVisit, IconSource = "logout.png", TargetType = null });
            listView.ItemsSource = masterPageItems;
        }
    }
}
