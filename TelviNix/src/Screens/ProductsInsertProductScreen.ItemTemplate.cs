/*
 * Builds, in code, the list cell for one product row on this page, binding each view to properties
 * of the row's data item. Every row holds two overlapping layouts. Product labels are visible when
 * isProduct is true. Header labels bind isProduct through the "inverter" converter that
 * FindValueConverter locates. CreateItemLabel gives all text labels the same font, colour and
 * centring. The price label and the two check boxes follow their own bindings and are not tied to
 * isProduct.
 */
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelviNix.Screens
{
	public partial class ProductsInsertProductScreen : ContentPage
	{
		public ProductsInsertProductScreen ()
		{
            // Loads the page content generated from its markup for this partial class.
            InitializeComponent();
		}

		/// <summary>
		/// Builds a two-line row plus a thin bottom separator. Product and header views share cells
		/// and rely on opposite visibility bindings.
		/// </summary>
		private ViewCell CreateProductItemCell()
		{
			// Can be null. A Binding with a null converter passes isProduct through unchanged.
			var inverter = FindValueConverter("inverter");

			var grid = new Grid();
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			// A fixed one-unit row that holds only the separator frame.
			grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
			// Star weights total 5.8, so this column gets 0.7/5.8, about 12% of the width, and the
			// barcode column gets 2/5.8, about 34%.
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });

			// Spans both text rows, so the position sits beside both the barcode and the name.
			var positionLabel = CreateItemLabel("ProductPosition");
			positionLabel.HorizontalTextAlignment = TextAlignment.Start;
			positionLabel.SetBinding(VisualElement.IsVisibleProperty, "isProduct");
			Grid.SetRow(positionLabel, 0);
			Grid.SetColumn(positionLabel, 0);
			Grid.SetRowSpan(positionLabel, 2);
			grid.Children.Add(positionLabel);

			var barcodeLabel = CreateItemLabel("ProductBarcode");
			barcodeLabel.HorizontalTextAlignment = TextAlignment.Start;
			barcodeLabel.SetBinding(VisualElement.IsVisibleProperty, "isProduct");
			Grid.SetRow(barcodeLabel, 0);
			Grid.SetColumn(barcodeLabel, 1);
			grid.Children.Add(barcodeLabel);

			// Covers columns 0 and 1 of the first row, overlapping the position and barcode
			// labels.
			var headerBarcodeLabel = CreateItemLabel("ProductBarcode");
			headerBarcodeLabel.HorizontalTextAlignment = TextAlignment.Start;
			headerBarcodeLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("isProduct", converter: inverter));
			Grid.SetRow(headerBarcodeLabel, 0);
			Grid.SetColumn(headerBarcodeLabel, 0);
			Grid.SetColumnSpan(headerBarcodeLabel, 2);
			grid.Children.Add(headerBarcodeLabel);

			var quantityLabel = CreateItemLabel("ProductQuantity");
			quantityLabel.HorizontalTextAlignment = TextAlignment.Start;
			quantityLabel.SetBinding(VisualElement.IsVisibleProperty, "isProduct");
			Grid.SetRow(quantityLabel, 0);
			Grid.SetColumn(quantityLabel, 2);
			grid.Children.Add(quantityLabel);

			var priceLabel = CreateItemLabel("ProductPriceCurrency");
			priceLabel.HorizontalTextAlignment = TextAlignment.Start;
			// Depends only on ShowPrice, so a price can appear on header rows too.
			priceLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowPrice");
			Grid.SetRow(priceLabel, 0);
			Grid.SetColumn(priceLabel, 3);
			grid.Children.Add(priceLabel);

			var flagsLayout = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// Input-transparent, so the boxes only display the bound flags and taps reach the cell
			// instead.
			var outOfStockCheckBox = new SfCheckBox { InputTransparent = true };
			outOfStockCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, "ProductOOS");
			flagsLayout.Children.Add(outOfStockCheckBox);
			var promotionCheckBox = new SfCheckBox { InputTransparent = true };
			promotionCheckBox.SetBinding(SfCheckBox.IsCheckedProperty, "ProductPromotion");
			flagsLayout.Children.Add(promotionCheckBox);
			Grid.SetRow(flagsLayout, 0);
			Grid.SetColumn(flagsLayout, 4);
			grid.Children.Add(flagsLayout);

			var nameLabel = CreateItemLabel("ProductName");
			nameLabel.SetBinding(VisualElement.IsVisibleProperty, "isProduct");
			Grid.SetRow(nameLabel, 1);
			Grid.SetColumn(nameLabel, 1);
			Grid.SetColumnSpan(nameLabel, 4);
			grid.Children.Add(nameLabel);

			// Spans all five columns of the second row, while the product name starts at column 1.
			var headerNameLabel = CreateItemLabel("ProductName");
			headerNameLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("isProduct", converter: inverter));
			Grid.SetRow(headerNameLabel, 1);
			Grid.SetColumn(headerNameLabel, 0);
			Grid.SetColumnSpan(headerNameLabel, 5);
			grid.Children.Add(headerNameLabel);

			var separator = new Frame
			{
				OutlineColor = Color.FromHex("#E610218B"),
				HasShadow = false,
				HeightRequest = 1
			};
			// Placed in the fixed-height third row across all five columns, so it draws a line
			// under the whole row.
			Grid.SetRow(separator, 2);
			Grid.SetColumn(separator, 0);
			Grid.SetColumnSpan(separator, 5);
			grid.Children.Add(separator);

			return new ViewCell { View = grid };
		}

		/// <summary>
		/// Returns a 13-point black, vertically centred label whose Text is bound to the given
		/// property path.
		/// </summary>
		private static Label CreateItemLabel(string textPath)
		{
			var label = new Label
			{
				FontSize = 13,
				TextColor = Color.Black,
				VerticalOptions = LayoutOptions.Center
			};
			label.SetBinding(Label.TextProperty, textPath);
			return label;
		}

		/// <summary>
		/// Searches page resources first, then application resources. If the page holds the key
		/// with a non-converter value, it returns null without checking the application.
		/// </summary>
		private IValueConverter FindValueConverter(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as IValueConverter;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as IValueConverter;
			return null;
		}
	}
}
