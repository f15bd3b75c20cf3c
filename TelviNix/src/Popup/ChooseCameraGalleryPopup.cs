/*
 * Builds a white popup with three bordered buttons, Camera, Gallery and Default image, and each
 * click raises choose with that button's position, 1 to 3.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace TelviNix.Popup
{
    /// <summary>
    /// Asks where the new photo comes from: choose gets 1 camera, 2 gallery, 3 default image. The
    /// subscriber closes the popup.
    /// </summary>
    public class ChooseCameraGalleryPopup : PopupPage
    {
        public event EventHandler<int> choose;

        public ChooseCameraGalleryPopup()
        {
            StackLayout layout = new StackLayout { BackgroundColor = Color.White, VerticalOptions = LayoutOptions.CenterAndExpand, Padding = new Thickness(20) };
            string[] texts = { "Camera", "Gallery", "Default image" };
            for (int i = 0; i < texts.Length; i++)
            {
                // The position is copied into a per-iteration variable because the lambda would
                // otherwise capture the shared loop counter i, and every button would report 4,
                // its value after the loop ends.
                int option = i + 1;
                Button button = new Button { Text = texts[i], BorderWidth = 3, BorderColor = Color.FromHex("#E610218B"), BackgroundColor = Color.White, TextColor = Color.FromHex("#E610218B") };
                button.Clicked += (sender, e) => choose(this, option);
                layout.Children.Add(button);
            }
            Content = layout;
        }
    }
}
