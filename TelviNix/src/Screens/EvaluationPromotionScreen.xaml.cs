/*
 * Shows a promotion evaluation form. It loads the promotion's date range and its distinct products
 * from the local database, then builds one editable row per product with barcode, price, stock
 * quantity and shelf row/column entries. Each entry's ClassId holds a type prefix and the product
 * id, and dataValidation and BtnConfirm_Clicked both walk the same layout tree, using that prefix
 * to tell which field an entry holds. Confirming validates every row and checks for shelf position
 * conflicts against stored and in-form products. It then saves the evaluation record, then one
 * inventory product per row, and closes the page. A nested Behavior colors an Entry by live
 * validation rules and toggles a confirm button.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelviNix.Behaviors;

using TelviNix.Model;
using TelviNix.Interfaces;
using TelviNix.Resx;

namespace TelviNix.Screens
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class EvaluationPromotionScreen : ContentPage
	{
		/// <summary>
		/// Identifiers passed in by the caller. evaluationLevel also changes validation: level 2
		/// lets row and column be zero.
		/// </summary>
		long idPromo;
		long evaluationLevel;
		long idSpace;
		long idVisit;
		/// <summary>
		/// Not passed in: populateData looks it up from idVisit and idSpace, and every saved
		/// evaluation and product is tagged with it.
		/// </summary>
		long idSpaceVisit;

		private const string alphanumericRegex = "^[a-zA-Z0-9_]*$";
		private const string numericRegex = "^\\d+$";
		/// <summary>
		/// Accepts digits with an optional dot and one to three decimals: "12", "12.5" and "12.505"
		/// match; "12.", ".5" and "12.5055" do not.
		/// </summary>
		private const string decimalRegexWithThreeDecimals = "^[0-9]+(\\.[0-9]{1,3})?$";

		public EvaluationPromotionScreen(long idPromotion, long evaluationLevel, long idSpace, long idVisit)
		{
			InitializeComponent();
			idPromo = idPromotion;
			this.evaluationLevel = evaluationLevel;
			this.idSpace = idSpace;
			this.idVisit = idVisit;
			// Both loaders are async void and are not awaited, so they finish after the
			// constructor returns and the page may show before rows or dates appear.
			populateData();
			populateProducts();
		}

		async void populateData()
		{
			// The visit's inventory space record supplies the id stored on every saved row; its id
			// field is read directly from the lookup result.
			idSpaceVisit = (await App.Database.GetInventorySpaceVisit(idVisit, idSpace)).id;
			ExternalPromotion promo = await App.Database.GetExternalPromotionById(Convert.ToInt32(idPromo), false);
			dpDateFrom.Date = promo.DateFrom;
			dpDateTo.Date = promo.DateTo;
		}

		async void populateProducts()
		{
			// One UI row is built per returned product, and the header below is added first.
			List<ExternalPromotionProduct> skuList = await App.Database.GetDistinctProductsByIdPromo(Convert.ToInt32(idPromo));

			// The header is a Grid placed straight into slProducts. The save and validation loops
			// only visit children whose exact type is StackLayout, so the header is skipped.
			Grid intestazione = new Grid()
			{
				HeightRequest = 60,
				ClassId = "gridIntesta",
				RowDefinitions =
				{
					new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(58, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(21, GridUnitType.Star)},
					new ColumnDefinition { Width = new GridLength(21, GridUnitType.Star) },
				}
			};
		Label intestazione1 = new Label { Text = AppResources.Barcode, HorizontalOptions = LayoutOptions.StartAndExpand };
		Label intestazione2 = new Label { Text = AppResources.PromoPrice, HorizontalOptions = LayoutOptions.StartAndExpand };
		Label intestazione3 = new Label { Text = AppResources.Stock, HorizontalOptions = LayoutOptions.StartAndExpand };
				
		intestazione.Children.Add(intestazione1, 0, 0);
		intestazione.Children.Add(intestazione2, 1, 0);
		intestazione.Children.Add(intestazione3, 2, 0);

		// slProducts receives the header first and then one StackLayout per product, which is the
		// shape the confirm and validation walks expect.
		slProducts.Children.Add(intestazione);

			foreach(ExternalPromotionProduct sku in skuList)
			{
				StackLayout slRiga = new StackLayout();
				// Barcode, info button, price and quantity go in this grid, with column weights
				// 50/8/21/21 so price and quantity line up under the 21/21 header columns.
				Grid firstGrid = new Grid()
				{
					HeightRequest = 50,
					ClassId = "grid1_"+sku.Id.ToString(),
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(8, GridUnitType.Star)},
						new ColumnDefinition { Width = new GridLength(21, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(21, GridUnitType.Star) }
					}
				};
				Grid secondGrid = new Grid()
				{
					HeightRequest = 50,
					ClassId = "grid2_"+sku.Id.ToString(),
					RowDefinitions =
					{
						new RowDefinition{ Height = new GridLength(1, GridUnitType.Star)}
					},
					ColumnDefinitions =
					{
						new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) },
						new ColumnDefinition { Width = new GridLength(50, GridUnitType.Star) },
					}
				};

				// The barcode is shown read-only, but its Text is still read back on confirm as
				// the product's sku.
				Entry sku_barCodeText = new Entry
				{
					ClassId = "sku_"+sku.Id.ToString(),
					Text = sku.SkuProduct,
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					IsEnabled = false
				};
				// This ClassId uses the SKU rather than the product id, so btnInfoClick can take
				// the SKU back out of it.
				ImageButton infoProd = new ImageButton
				{
					ClassId = "btnInfo_"+sku.SkuProduct.ToString(),
					Source = "iconInfo.png",
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					VerticalOptions = LayoutOptions.CenterAndExpand,
					BackgroundColor = Color.Transparent
				};
				infoProd.Clicked += btnInfoClick;

				Entry price_barCodeText = new Entry
				{
					ClassId = "price_"+sku.Id.ToString(),
					Text = sku.PromotionPrice.ToString().Replace(",", "."),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					Keyboard = Keyboard.Text
				};

				// Quantity starts empty, so validation rejects the row until a value is typed.
				Entry qty_barCodeText = new Entry
				{
					ClassId = "qty_"+sku.Id.ToString(),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					Keyboard = Keyboard.Numeric
				};
				Label lblRow = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)), Text = "R:", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
				Entry row_barCodeText = new Entry
				{
					ClassId = "row_" + sku.Id.ToString(),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					Keyboard = Keyboard.Numeric
				};

				Label lblColumn = new Label { FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)), Text = "C:", HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center };
				Entry column_barCodeText = new Entry
				{
					ClassId = "column_" + sku.Id.ToString(),
					FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
					Keyboard = Keyboard.Numeric
				};


				firstGrid.Children.Add(sku_barCodeText, 0, 0);
				firstGrid.Children.Add(infoProd, 1, 0);
				firstGrid.Children.Add(price_barCodeText, 2, 0);
				firstGrid.Children.Add(qty_barCodeText, 3, 0);

				secondGrid.Children.Add(lblRow, 0, 0);
				secondGrid.Children.Add(row_barCodeText, 1, 0);
				secondGrid.Children.Add(lblColumn, 2, 0);
				secondGrid.Children.Add(column_barCodeText, 3, 0);

				slRiga.Children.Add(firstGrid);
				slRiga.Children.Add(secondGrid);

				// The separator is a BoxView, not a Grid, so the walks over row children skip it,
				// just as they skip the Labels and the ImageButton inside the grids.
				BoxView separatore = new BoxView
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = 1,
					Color = Color.FromHex("E610218B"),
					Margin = 10
				};
				slRiga.Children.Add(separatore);

				slProducts.Children.Add(slRiga);
			}

		}

		void btnInfoClick(System.Object sender, System.EventArgs e)
		{
			// Splitting into at most two parts keeps underscores inside the SKU: "btnInfo_AB_12"
			// gives "AB_12".
			string classe = ((ImageButton)sender).ClassId.Split(new[] { '_' }, 2)[1];
			openProductInfo(classe);
		}

		async void openProductInfo(string sku)
		{
			DataFeedProduct prodotto = await App.Database.GetDataFeedProductBySku(sku);
			// When no data feed product matches, the alert still opens, with the SKU as its title
			// and an empty message.
			var message = prodotto == null ? "" : AppResources.Barcode+": " + prodotto.Ean + " - " + prodotto.ProductName;
			await DisplayAlert(sku, message, "Ok");
		}

		async void BtnConfirm_Clicked(object sender, System.EventArgs e)
		{
			// Validation must pass first. The Convert.ToInt32 calls below rely on it having
			// rejected empty or non-numeric quantity, row and column text.
			if (!dataValidation())
			{
				await DisplayAlert(AppResources.Warning, AppResources.CompileFieldsCorrectly, AppResources.Ok);
			}
			else
			{
				ExternalPromotionEvaluation eve = new ExternalPromotionEvaluation();
				eve.DateFrom = dpDateFrom.Date;
				eve.DateTo = dpDateTo.Date;
				string notes = "";
				if (!String.IsNullOrEmpty(eNotes.Text))
				{
					notes = eNotes.Text;
				}
				eve.Notes = notes;
				// The local time is converted to UTC before it is stored.
				eve.EvaluationDate = DateTime.Now.ToUniversalTime();
				// "userId" must already be in the application properties, because the dictionary
				// indexer throws when the key is missing.
				eve.EvaluationUser = Application.Current.Properties["userId"].ToString();
				eve.IdVisit = idVisit;
				Visit vis = await App.Database.GetVisit(idVisit);
				// When the visit or its point of sale is not found, these defaults of 0 and an
				// empty string are saved.
				long idPos = 0;
				long idChain = 0;
				string country = "";
				if (vis != null)
				{
					idPos = vis.idPos;
					PointOfSale pos = await App.Database.GetPointOfSale(vis.idPos);
					if (pos != null)
					{
						idChain = pos.IdChain;
						country = pos.Country;
					}
				}

				eve.IdChain = idChain;
				eve.Country = country;
				eve.IdPos = idPos;
				eve.EvaluationLevel = evaluationLevel;
				eve.Synchronized = false;
				eve.IdExternalPromotion = idPromo;
				eve.IdInvSpaceVisit = idSpaceVisit;
				List<InventoryProduct> listProducts = new List<InventoryProduct>();

				foreach (View view in slProducts.Children)
				{
					// Exact type check: only the per-product StackLayouts count; the header Grid
					// is skipped.
					if (view.GetType() == typeof(StackLayout))
					{
						StackLayout row = (StackLayout)view;
						InventoryProduct prod = new InventoryProduct();

						// Every row is saved with the same inventory type that the stored-position
						// conflict query below filters on.
						prod.inventoryType = (int)Constants.InventoryType.PostDOWithoutCategory; // Promotion

						prod.currency = DependencyService.Get<IRegionInfoHelper>().GetCurrentCurrency();
						prod.dateIns = DateTime.UtcNow;
						prod.dateUpd = DateTime.UtcNow;
						prod.idInvSpaceVisit = idSpaceVisit;
						prod.idExternalPromotion = idPromo;

						foreach (View stackEntryGrid in row.Children)
						{
							if (stackEntryGrid.GetType() == typeof(Grid))
							{								
								foreach (View entry in ((Grid)stackEntryGrid).Children)
								{
									if (entry.GetType() == typeof(Entry))
									{
										Entry focusedEntry = (Entry)entry;
										// The prefix before the first underscore selects the
										// field, e.g. "qty_42" gives "qty".
										string typeEntry = focusedEntry.ClassId.Split('_')[0];
										switch (typeEntry)
										{
										case "sku":
											prod.sku = focusedEntry.Text;											
											break;
										case "price":
											decimal priceDecimal = 0;
											// A dot separator is forced so the text produced in
											// populateProducts parses whatever the device culture.
											// If parsing fails, the price stays 0.
											decimal.TryParse(focusedEntry.Text, System.Globalization.NumberStyles.Any, new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." }, out priceDecimal);
											prod.price = priceDecimal;
											break;
										case "qty":
											prod.qty = Convert.ToInt32(focusedEntry.Text);											
											break;
										case "row":
											prod.row = Convert.ToInt32(focusedEntry.Text);											
											break;
										case "column":
											prod.column = Convert.ToInt32(focusedEntry.Text);
											break;
										}
									}
								}
							}							
						}
						// The barcode is filled only when the data feed knows the sku; otherwise
						// it stays unset.
						DataFeedProduct prodotto = await App.Database.GetDataFeedProductBySku(prod.sku);
						if (prodotto != null)
						{
							prod.barcode = prodotto.Ean;
						}
						// Positions already saved for this space, visit and inventory type block
						// the whole save. The method returns before anything is written, so no
						// partial save happens.
						List<InventoryProduct> checkPositions = await App.Database.GetInventoryProductsAlreadyDone(idSpace, (int)Constants.InventoryType.PostDOWithoutCategory, idVisit, prod.row, prod.column);

						if(checkPositions.Count > 0)
						{
							await DisplayAlert(AppResources.Warning, AppResources.ProductsInsertPositionConflict, AppResources.Ok);
							return;
						}
						// Rows earlier in this form with the same row and column also block the
						// save, but only for row values above 0. Two level-2 rows both left at row
						// 0 therefore don't conflict.
						if (listProducts.Where(prodotti => prodotti.row == prod.row && prodotti.column == prod.column).ToList().Where(prodotti => prodotti.row > 0).ToList().Count > 0)
						{
							await DisplayAlert(AppResources.Warning, AppResources.ProductsInsertPositionConflict, AppResources.Ok);
							return;
						}
						// At level 2 a zero quantity is allowed only with row and column both 0.
						// Quantity 0 at row 3, column 0 is rejected.
						if (prod.qty == 0 && evaluationLevel == 2)
						{
							if(prod.row != 0 || prod.column != 0)
							{
								await DisplayAlert(AppResources.Warning, AppResources.CompileFieldsCorrectly, AppResources.Ok);
								return;
							}
						}
						
						listProducts.Add(prod);
					}
				}
				// The evaluation is saved only after every row has passed, then each product is
				// saved in form order.
				await App.Database.SaveExternalPromotionEvaluation(eve);
				foreach (InventoryProduct prod in listProducts)
				{
					await App.Database.SaveInventoryProduct(prod);
				}
				
				await Navigation.PopAsync();
			}
		}

		/// <summary>
		/// Returns false on the first bad entry. Any exception, such as a Convert.ToInt32
		/// FormatException or OverflowException, or a regex timeout, is also turned into false.
		/// </summary>
		private bool dataValidation()
		{
			bool check = true;
			try
			{
				foreach (View view in slProducts.Children)
				{
					if (view.GetType() == typeof(StackLayout))
					{
						StackLayout row = (StackLayout)view;

						foreach (View stackEntryGrid in row.Children)
						{
							if (stackEntryGrid.GetType() == typeof(Grid))
							{
								foreach (View entry in ((Grid)stackEntryGrid).Children)
								{
									if (entry.GetType() == typeof(Entry))
									{
										Entry focusedEntry = (Entry)entry;
										string typeEntry = focusedEntry.ClassId.Split('_')[0];
										switch (typeEntry)
										{											
											case "price":
												if (focusedEntry.Text == null || focusedEntry.Text.Trim() == "" || focusedEntry.Text.Trim().Length < 1 || !(Regex.IsMatch(focusedEntry.Text, decimalRegexWithThreeDecimals, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))))
												{
													check = false;
													return check;
												}
												break;
											case "qty":
												// Convert.ToInt32 runs before the regex, so text
												// such as "abc" throws and reaches the catch instead
												// of failing the regex.
												if (focusedEntry.Text == null || focusedEntry.Text.Trim() == "" || (Convert.ToInt32(focusedEntry.Text.Trim())) < 0 || !(Regex.IsMatch(focusedEntry.Text, numericRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))))
												{
													check = false;
													return check;
												}
												break;
											case "row":
											case "column":
												// Row and column must be positive integers, with one
												// exception worked out in the inner test below.
												if
												(
													(focusedEntry.Text == null || !(focusedEntry.Text.Trim() != ""))
													||
													(Convert.ToInt32(focusedEntry.Text.Trim()) <= 0 || !(Regex.IsMatch(focusedEntry.Text, numericRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250))))
												)
												{
													// The value is kept only when the text is non-empty,
													// evaluationLevel is 2 and it converts to exactly 0.
													// "0" at level 2 passes; "0" at level 1, "-1" or ""
													// is rejected.
													if ((focusedEntry.Text == null || !(focusedEntry.Text.Trim() != "")) || evaluationLevel != 2 || (Convert.ToInt32(focusedEntry.Text)) != 0)
													{
														check = false;
														return check;
													}
												}
												break;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				return false;
			}
			return check;
		}

		async void BtnInfoData_Clicked(object sender, EventArgs e)
		{
			// Only levels 1 and 2 show a message; any other level shows nothing.
			if (evaluationLevel == 1)
			{
				await DisplayAlert(AppResources.Information, AppResources.InfoGreenTick, AppResources.Ok);
			}
			if (evaluationLevel == 2)
			{
				await DisplayAlert(AppResources.Information, AppResources.InfoYellowTick, AppResources.Ok);
			}
		}

		/// <summary>
		/// Validates an Entry as its text changes and switches the given confirm button to match.
		/// Each enabled flag adds one check, and each check can only turn IsValid false.
		/// </summary>
		private class EntryBehaviorPromotion : Behavior<Entry>
		{
			private const string numericRegex = "^\\d+$";
			/// <summary>
			/// Unlike the other patterns, this one has no anchors, so it matches when any part of
			/// the text looks like a number: "a1" matches.
			/// </summary>
			private const string floatRegex = "[+-]?([0-9]*[.])?[0-9]+";
			private const string decimalRegexWithThreeDecimals = "^[0-9]+(\\.[0-9]{1,3})?$";

			public Button btnConfirm;
			public int maximumLength { get; set; }
			public int fixedLength { get; set; }
			public int minimumLength { get; set; }
			public bool bFixedLength { get; set; }
			public bool bMinimumLength { get; set; }
			public bool bMaximumLength { get; set; }
			public bool alphanumeric { get; set; }
			public bool alphaUnicode { get; set; }
			public bool alphaCustomUnicode { get; set; }
			public bool alphaNumericUnicodeWithSpace { get; set; }
			public bool email { get; set; }
			public bool intNumeric { get; set; }
			public bool floatNumeric { get; set; }
			public bool decimalNumeric { get; set; }
			public bool minimum { get; set; }
			public int minimumValueInt { get; set; }
			public bool allowEmptyValue { get; set; }

			public string backGroundColorOk { get; set; }

			public bool IsValid
			{
				get { return (bool)GetValue(IsValidProperty); }
				private set { SetValue(IsValidPropertyKey, value); }
			}

			public EntryBehaviorPromotion(Button btn)
			{
				btnConfirm = btn;
			}
			protected override void OnAttachedTo(Entry entry)
			{
				// With no length requirement, or when empty is allowed, an empty entry counts as
				// valid from the start. Otherwise IsValid stays at its default of false until the
				// text first changes.
				if ((!bFixedLength && !bMinimumLength) || allowEmptyValue)
				{
					IsValid = true;
				}
				entry.TextChanged += OnEntryTextChanged;
				base.OnAttachedTo(entry);
			}

			protected override void OnDetachingFrom(Entry entry)
			{
				entry.TextChanged -= OnEntryTextChanged;
				base.OnDetachingFrom(entry);
			}

			/// <summary>
			/// The key is private, so only this behavior can set IsValid, while bindings can read
			/// IsValidProperty.
			/// </summary>
			static readonly BindablePropertyKey IsValidPropertyKey = BindableProperty.CreateReadOnly("IsValid", typeof(bool),
			typeof(EvaluationPromotionScreen.EntryBehaviorPromotion), false);

			public static readonly BindableProperty IsValidProperty = IsValidPropertyKey.BindableProperty;

			void OnEntryTextChanged(object sender, TextChangedEventArgs e)
			{
				// Each change resets to valid and re-runs every enabled check from scratch, so an
				// earlier failure does not carry over.
				IsValid = true;

				Entry entry = (Entry)sender;
				if (allowEmptyValue)
				{
					// Empty text with allowEmptyValue set turns the entry white and returns early,
					// leaving the confirm button as it was.
					if (entry.Text == null || entry.Text.Length <= 0)
					{
						entry.BackgroundColor = Color.White;
						return;
					}
				}
				if (bMinimumLength)
				{
					if (entry.Text.Length < minimumLength)
					{
						IsValid = false;
					}
				}
				if (this.intNumeric)
				{
					if(entry.Text != null && entry.Text.Length > 0)
					{
						if (!Regex.IsMatch(e.NewTextValue, EvaluationPromotionScreen.EntryBehaviorPromotion.numericRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
						{
							IsValid = false;
						}
					}
				}
				if (this.minimum && this.intNumeric)
				{
					if (entry.Text.Length > 0)
					{
						// The minimum is compared only when the text is all digits, so Convert
						// never sees non-numeric text. With minimumValueInt 1, the text "0" is
						// invalid.
						if (Regex.IsMatch(e.NewTextValue, EvaluationPromotionScreen.EntryBehaviorPromotion.numericRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
						{
							if (Convert.ToInt32(e.NewTextValue) < this.minimumValueInt)
							{
								IsValid = false;
							}
						}
					}
				}
				if (this.floatNumeric)
				{
					if (entry.Text.Length > 0)
					{
						if (!Regex.IsMatch(e.NewTextValue, EvaluationPromotionScreen.EntryBehaviorPromotion.floatRegex, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
						{
							IsValid = false;
						}
					}
				}
				if (this.decimalNumeric)
				{
					if (entry.Text.Length > 0)
					{
						if (!Regex.IsMatch(e.NewTextValue, EvaluationPromotionScreen.EntryBehaviorPromotion.decimalRegexWithThreeDecimals, RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250)))
						{
							IsValid = false;
						}
					}
				}


				((Entry)sender).BackgroundColor = IsValid ? (this.backGroundColorOk != null ? Color.FromHex(this.backGroundColorOk) : Color.White) : Color.FromHex("FFCCCC");
				// The button follows only the entry that changed last, so one valid edit
				// re-enables it even if another entry was invalid.
				if (IsValid)
				{
					btnConfirm.IsEnabled = true;
				}
				else
				{
					btnConfirm.IsEnabled = false;
				}

			}
		}


	}
}
