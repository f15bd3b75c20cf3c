using TelviNix.Behaviors;
using TelviNix.Controls;
using TelviNix.Models;
using TelviNix.Services;
using TelviNix.Services.CommonFunctions;
using TelviNix.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Syncfusion.XForms.ComboBox;
using Xamarin.Forms;

namespace TelviNix.Popup
{
	public partial class InputPromotionPopupPage : PopupPage
	{
		/// <summary>
		/// Binding target for the promotion range drop-down; its property name must stay
		/// "promotionRangeText" because the item template binds to that string path.
		/// </summary>
		private class PromotionRangeDisplay 
		{
			public int promotionRangeId { get; set; }
			public string promotionRangeText { get; set; }
		}

		// Item templates of the brand, promotion range and promotion type drop-downs
		private readonly DataTemplate brandItemTemplate = CreateComboBoxItemTemplate("Alias");
		/// <summary>
		/// The binding path is a plain string, so renaming the bound property silently leaves
		/// labels empty instead of failing to compile.
		/// </summary>
		private readonly DataTemplate promotionRangeItemTemplate = CreateComboBoxItemTemplate("promotionRangeText");
		private readonly DataTemplate promotionTypeItemTemplate = CreateComboBoxItemTemplate("Description");

		private static DataTemplate CreateComboBoxItemTemplate(string bindingPath)
		{
			// The factory runs once per displayed item, giving every row its own label and
			// separator.
			return new DataTemplate(() =>
			{
				var customLabel = new Label
				{
					StyleId = "customLabel",
					FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
					TextColor = Color.Black
				};
				customLabel.SetBinding(Label.TextProperty, bindingPath);

				var separator = new BoxView
				{
					HeightRequest = 1,
					HorizontalOptions = LayoutOptions.FillAndExpand,
					Color = Color.Black
				};

				var layout = new StackLayout();
				layout.Children.Add(customLabel);
				layout.Children.Add(separator);
				return layout;
			});
		}
	}
}
