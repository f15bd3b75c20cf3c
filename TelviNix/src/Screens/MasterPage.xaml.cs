/*
 * Builds the flyout menu as a list of four entries, each with a localized title, an icon and a
 * target page type. The list is bound to the XAML list view. The hosting page reaches that list
 * view through the ListView property and reacts when an entry is selected.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
    /// <summary>
    /// This is the masterpage Class of the mobile application
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        /// <summary>
        /// Exposes the XAML-named list so MainPage can subscribe to its ItemSelected event and
        /// reset its selection.
        /// </summary>
        public ListView ListView { get { return listView; } }

        /// <summary>
        ///  Constructor method
        /// </summary>
        public MasterPage()
        {
            InitializeComponent();

            // The order in which entries are added is the order they appear in the menu.
            var masterPageItems = new List<MasterPageItem>();
            masterPageItems.Add(new MasterPageItem
            {
                Title = Resx.AppResources.Home,
                IconSource = "home.png",
                TargetType = typeof(HomeScreen)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = Resx.AppResources.Profile,
                IconSource = "profile.png",
                TargetType = typeof(ViewProfileScreen)
            });
            masterPageItems.Add(new MasterPageItem
            {
                Title = Resx.AppResources.Settings,
                IconSource = "settings.png",
                TargetType = typeof(Settings)
            });
            // A null TargetType is what MainPage.OnItemSelected treats as the logout action
            // instead of navigation.
            masterPageItems.Add(new MasterPageItem
            {
                Title = Resx.AppResources.Logout,
                IconSource = "logout.png",
                TargetType = null
            });

            listView.ItemsSource = masterPageItems;
        }
    }

    /// <summary>
    /// This is an entry of the master page menu
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        /// <summary>
        /// For navigation entries this must be a Page type with a parameterless constructor,
        /// because MainPage creates it through Activator.
        /// </summary>
        public Type TargetType { get; set; }
    }
}
