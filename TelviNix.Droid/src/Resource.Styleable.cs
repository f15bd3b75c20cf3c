// The Styleable fields that Resource.designer.cs assigns in its static constructor, declared here
// (generated from those assignments).
namespace TelviNix.Droid {
	public partial class Resource {
		public partial class Styleable {
			/// <summary>
			/// Each name holds the array of attribute resource ids for one styleable, the form
			/// Android views read when they obtain styled attributes. All are declared in one
			/// statement as public static int arrays that are not readonly, so they hold null until
			/// a value is assigned to them.
			/// </summary>
			public static int[] ActionBar, ActionBarLayout, ActionMenuItemView, ActionMenuView, ActionMode,
				ActivityChooserView, AlertDialog, AnimatedStateListDrawableCompat, AnimatedStateListDrawableItem,
				AnimatedStateListDrawableTransition, AppBarLayout, AppBarLayoutStates, AppBarLayout_Layout,
				AppCompatImageView, AppCompatSeekBar, AppCompatTextHelper, AppCompatTextView, AppCompatTheme,
				BottomAppBar, BottomNavigationView, BottomSheetBehavior_Layout, ButtonBarLayout, CardView, Chip,
				ChipGroup, CollapsingToolbarLayout, CollapsingToolbarLayout_Layout, ColorStateListItem, CompoundButton,
				CoordinatorLayout, CoordinatorLayout_Layout, DesignTheme, DrawableStates, DrawerArrowToggle,
				FloatingActionButton, FloatingActionButton_Behavior_Layout, FlowLayout, FontFamily, FontFamilyFont,
				ForegroundLinearLayout, GradientColor, GradientColorItem, LinearLayoutCompat, LinearLayoutCompat_Layout,
				ListPopupWindow, MaterialButton, MaterialCardView, MaterialComponentsTheme, MediaRouteButton, MenuGroup,
				MenuItem, MenuView, NavigationView, PopupWindow, PopupWindowBackgroundState, RecycleListView,
				RecyclerView, ScrimInsetsFrameLayout, ScrollingViewBehavior_Layout, SearchView, SfBusyIndicator,
				SfCheckBox, SfMaps, SfNumericTextBox, SfPicker, SfRangeSlider, SfRating, SfSegmentedControl, Snackbar,
				SnackbarLayout, Spinner, StateListDrawable, StateListDrawableItem, SwitchCompat, TabItem, TabLayout,
				TextAppearance, TextInputLayout, ThemeEnforcement, Toolbar, View, ViewBackgroundHelper, ViewStubCompat;
		}
	}
}
