/*
 * Builds the product insertion page in code. A form of barcode, quantity, price, rows and columns
 * entries with validators, switches and buttons sits above a swipeable multi-select product list,
 * all layered over a background image.
 */
using TelviNix.Behaviors;
using FFImageLoading.Forms;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace TelviNix.Screens
{
    public partial class ProductsInsertProductScreen : ContentPage
    {
        private CachedImage iBackGround, bCamera, bEnter;
        private Grid gInsert;
        /// <summary>
        /// eRows and eColumns start hidden; their validators require a value of at least 1.
        /// </summary>
        private Entry eBarcode, eQuantity, ePrice, eRows, eColumns;
        private EntryBehavior BarcodeValidator, QuantityValidator, PriceValidator, RowValidator, ColumnValidator;
        private Switch sOutStock, sPromotion;
        private Label lCurrency, lColumnsRows, lRows, lColumns, lPrice;
        private Button bInsertProduct, bCompleteInventory;
        private SfListView lvInventoryProducts;
        private DataTemplate RightSwipeTemplate;

        /// <summary>
        /// Insert stays disabled until all five entry validators report IsValid.
        /// </summary>
        private void InitializeComponent()
        {
            string Translate(string key) =>
                (string)((Xamarin.Forms.Xaml.IMarkupExtension)new TranslateExtension { Text = key }).ProvideValue(null);

            BindingCondition IsValidCondition(EntryBehavior validator) =>
                new BindingCondition { Binding = new Binding("IsValid", source: validator), Value = "true" };

            Color entryBackground = Color.FromHex("#FBFBFB");
            Color accentColor = Color.FromHex("#E610218B");

            Resources = new ResourceDictionary
            {
                { "inverter", new NegateBooleanConverter() }
            };

            iBackGround = new CachedImage
            {
                Aspect = Aspect.Fill,
                Source = new OnIdiom<ImageSource>
                {
                    Phone = "bgroundInventory.png",
                    Tablet = "bgroundInventoryTablet.jpg"
                }
            };
            AbsoluteLayout.SetLayoutBounds(iBackGround, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(iBackGround, AbsoluteLayoutFlags.All);

            gInsert = new Grid
            {
                Margin = new Thickness(10, 10, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            bCamera = new CachedImage
            {
                BackgroundColor = Color.White,
                Source = "camera.png",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            var cameraTap = new TapGestureRecognizer();
            cameraTap.Tapped += OnCameraButtonClicked;
            bCamera.GestureRecognizers.Add(cameraTap);
            gInsert.Children.Add(bCamera, 0, 0);

            var magnifierImage = new CachedImage
            {
                BackgroundColor = Color.White,
                Source = "magnifier.png",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            var magnifierTap = new TapGestureRecognizer();
            magnifierTap.Tapped += OnMagnifierButtonClicked;
            magnifierImage.GestureRecognizers.Add(magnifierTap);
            gInsert.Children.Add(magnifierImage, 1, 0);

            eBarcode = new Entry
            {
                Placeholder = Translate("Barcode"),
                FontSize = 14,
                BackgroundColor = entryBackground,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            eBarcode.Completed += BarcodeCompleted;
            BarcodeValidator = new EntryBehavior
            {
                bMinimumLength = true,
                bMaximumLength = true,
                minimumLength = 11,
                maximumLength = 13,
                intNumeric = true,
                floatNumeric = false,
                alphanumeric = false
            };
            eBarcode.Behaviors.Add(BarcodeValidator);
            gInsert.Children.Add(eBarcode, 2, 6, 0, 1);

            eQuantity = new Entry
            {
                Placeholder = Translate("Quantity"),
                FontSize = 14,
                BackgroundColor = entryBackground,
                Keyboard = Keyboard.Numeric,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            eQuantity.Completed += QuantityCompleted;
            QuantityValidator = new EntryBehavior
            {
                bFixedLength = false,
                bMinimumLength = true,
                bMaximumLength = true,
                minimumLength = 1,
                maximumLength = 10,
                intNumeric = true,
                floatNumeric = false,
                alphanumeric = false
            };
            eQuantity.Behaviors.Add(QuantityValidator);
            gInsert.Children.Add(eQuantity, 6, 8, 0, 1);

            var outOfStockLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            outOfStockLayout.Children.Add(new Label
            {
                Text = Translate("ProductInsertProductScreenOutOfStockAbbr"),
                TextColor = Color.Black,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            });
            sOutStock = new Switch { HorizontalOptions = LayoutOptions.Center };
            sOutStock.Toggled += sOutStockToggled;
            outOfStockLayout.Children.Add(sOutStock);
            gInsert.Children.Add(outOfStockLayout, 0, 2, 1, 2);

            ePrice = new Entry
            {
                Keyboard = Keyboard.Text,
                Placeholder = Translate("Price"),
                BackgroundColor = entryBackground,
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            PriceValidator = new EntryBehavior
            {
                bMinimumLength = true,
                bMaximumLength = true,
                minimumLength = 1,
                maximumLength = 10,
                decimalNumeric = true
            };
            ePrice.Behaviors.Add(PriceValidator);
            gInsert.Children.Add(ePrice, 2, 4, 1, 2);

            lCurrency = new Label
            {
                TextColor = Color.Black,
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            gInsert.Children.Add(lCurrency, 4, 1);

            var promotionLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            promotionLayout.Children.Add(new Label
            {
                Text = Translate("ProductInsertProductScreenPromotionAbbr"),
                FontSize = 14,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.Black
            });
            sPromotion = new Switch { VerticalOptions = LayoutOptions.Center };
            sPromotion.Toggled += sPromotionToggled;
            promotionLayout.Children.Add(sPromotion);
            gInsert.Children.Add(promotionLayout, 5, 8, 1, 2);

            lColumnsRows = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            gInsert.Children.Add(lColumnsRows, 0, 2, 2, 3);

            lRows = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Text = "R:"
            };
            gInsert.Children.Add(lRows, 0, 2);

            eRows = new Entry
            {
                Keyboard = Keyboard.Numeric,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            RowValidator = new EntryBehavior
            {
                bMinimumLength = true,
                minimumLength = 1,
                bMaximumLength = true,
                maximumLength = 3,
                intNumeric = true,
                minimum = true,
                minimumValueInt = 1
            };
            eRows.Behaviors.Add(RowValidator);
            gInsert.Children.Add(eRows, 1, 2);

            lColumns = new Label
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false,
                Text = "C:"
            };
            gInsert.Children.Add(lColumns, 2, 2);

            eColumns = new Entry
            {
                Keyboard = Keyboard.Numeric,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            ColumnValidator = new EntryBehavior
            {
                bMinimumLength = true,
                minimumLength = 1,
                bMaximumLength = true,
                maximumLength = 3,
                intNumeric = true,
                minimum = true,
                minimumValueInt = 1
            };
            eColumns.Behaviors.Add(ColumnValidator);
            gInsert.Children.Add(eColumns, 3, 2);

            var mktgMaterialLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            var mktgMaterialButton = new Button
            {
                IsEnabled = true,
                Text = Translate("ProductInsertProductScreenMktgMaterialAbbrv"),
                BackgroundColor = accentColor,
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            mktgMaterialButton.Clicked += bMktgMaterialClicked;
            mktgMaterialLayout.Children.Add(mktgMaterialButton);
            gInsert.Children.Add(mktgMaterialLayout, 4, 7, 2, 3);

            bInsertProduct = new Button
            {
                Text = Translate("Insert"),
                Margin = new Thickness(5, 0, 5, 0),
                IsEnabled = false,
                BackgroundColor = accentColor,
                TextColor = Color.White
            };
            bInsertProduct.Clicked += OnButtonInsertProductClicked;
            var insertTrigger = new MultiTrigger(typeof(Button));
            insertTrigger.Conditions.Add(IsValidCondition(BarcodeValidator));
            insertTrigger.Conditions.Add(IsValidCondition(QuantityValidator));
            insertTrigger.Conditions.Add(IsValidCondition(PriceValidator));
            insertTrigger.Conditions.Add(IsValidCondition(ColumnValidator));
            insertTrigger.Conditions.Add(IsValidCondition(RowValidator));
            insertTrigger.Setters.Add(new Setter { Property = VisualElement.IsEnabledProperty, Value = true });
            bInsertProduct.Triggers.Add(insertTrigger);
            gInsert.Children.Add(bInsertProduct, 1, 7, 3, 4);

            bEnter = new CachedImage
            {
                BackgroundColor = Color.White,
                Source = "enter.png",
                WidthRequest = 30,
                HeightRequest = 30,
                VerticalOptions = LayoutOptions.Center
            };
            var enterTap = new TapGestureRecognizer();
            enterTap.Tapped += OnNewRowClicked;
            bEnter.GestureRecognizers.Add(enterTap);
            gInsert.Children.Add(bEnter, 6, 8, 2, 3);

            var separator = new BoxView
            {
                BackgroundColor = Color.Black,
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            var headerGrid = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(10, 0, 10, 0),
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.7, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.8, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.9, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) }
                }
            };

            headerGrid.Children.Add(new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Pos.",
                TextColor = Color.Black
            }, 0, 0);

            headerGrid.Children.Add(new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "EAN",
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 1, 0);

            headerGrid.Children.Add(new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Translate("AbbrQuantity"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            }, 2, 0);

            lPrice = new Label
            {
                FontSize = 13,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = Translate("AbbrPrice"),
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Center
            };
            headerGrid.Children.Add(lPrice, 3, 0);

            var flagsHeaderLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            flagsHeaderLayout.Children.Add(new Label
            {
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Translate("ProductInsertProductScreenOutOfStockAbbr"),
                TextColor = Color.Black
            });
            flagsHeaderLayout.Children.Add(new Label
            {
                FontSize = 13,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Translate("AbbrPromo"),
                TextColor = Color.Black
            });
            headerGrid.Children.Add(flagsHeaderLayout, 4, 0);

            lvInventoryProducts = new SfListView
            {
                BackgroundColor = Color.FromHex("#20FFFFFF"),
                AutoFitMode = AutoFitMode.Height,
                ItemSize = 100,
                ItemSpacing = new Thickness(5),
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple,
                Margin = new Thickness(10, 0, 10, 5),
                AllowSwiping = true
            };
            lvInventoryProducts.ItemTapped += OnItemTapped;
            lvInventoryProducts.SwipeStarted += lvInventoryProductsSwipeStarted;
            lvInventoryProducts.SwipeEnded += lvInventoryProductsSwipeEnded;
            RightSwipeTemplate = new DataTemplate(CreateRightSwipeTemplateContent);
            lvInventoryProducts.RightSwipeTemplate = RightSwipeTemplate;
            lvInventoryProducts.ItemTemplate = new DataTemplate(CreateProductItemCell);

            bCompleteInventory = new Button
            {
                Text = Translate("Confirm"),
                Margin = new Thickness(50, 10, 50, 10),
                TextColor = Color.White,
                BackgroundColor = accentColor
            };
            bCompleteInventory.Clicked += OnButtonCompleteInventoryClicked;

            var mainLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    gInsert,
                    separator,
                    headerGrid,
                    lvInventoryProducts,
                    bCompleteInventory
                }
            };
            AbsoluteLayout.SetLayoutBounds(mainLayout, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(mainLayout, AbsoluteLayoutFlags.All);

            var topBar = new BoxView
            {
                HeightRequest = 5,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Color = accentColor,
                VerticalOptions = LayoutOptions.Start
            };
            AbsoluteLayout.SetLayoutBounds(topBar, new Rectangle(0, 0, 1, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(topBar, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            Content = new AbsoluteLayout
            {
                Children =
                {
                    iBackGround,
                    mainLayout,
                    topBar
                }
            };
        }
    }
}
