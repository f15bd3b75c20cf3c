/*
 * Builds list row templates: each row is a medium black label bound to a property path, with a
 * one-unit black line below it. Brand rows show "Alias" and space-type rows show "Description".
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace TelviNix.Popup
{
    public partial class InputSpacePopupPage : PopupPage
    {
        private static DataTemplate CreateBrandItemTemplate()
        {
            // The factory lambda runs once per row, so each item gets its own view.
            return new DataTemplate(() => CreateItemView("Alias"));
        }

        private static DataTemplate CreateSpaceTypeItemTemplate()
        {
            return new DataTemplate(() => CreateItemView("Description"));
        }

        private static View CreateItemView(string textPath)
        {
            var customLabel = new Label
            {
                StyleId = "customLabel",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.Black
            };
            // The path resolves against each row's binding context, which is the item it shows.
            customLabel.SetBinding(Label.TextProperty, textPath);

            var layout = new StackLayout();
            // Each row gets its own name scope holding the label as "customLabel", so the name can
            // be looked up from that row's layout.
            var scope = new NameScope();
            NameScope.SetNameScope(layout, scope);
            ((INameScope)scope).RegisterName("customLabel", customLabel);

            layout.Children.Add(customLabel);
            layout.Children.Add(new BoxView
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = Color.Black
            });
            return layout;
        }
    }
}
