// Stand-in for Syncfusion's SfDataGrid (package Syncfusion.SfDataGrid.XForms): holds its columns and
// items and shows a header row and one row of cells per item (cell style bound to the row's item).
using System.Collections;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfDataGrid.XForms
{
    public enum ColumnSizer { Star }

    public class GridColumn : BindableObject
    {
        public string MappingName { get; set; }
        public DataTemplate HeaderTemplate { get; set; }
        public Style CellStyle { get; set; }
    }

    public class GridTextColumn : GridColumn { }

    public class Columns : ObservableCollection<GridColumn> { }

    public class GridCell : ContentView { }

    public class SfDataGrid : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfDataGrid), null, propertyChanged: (b, o, n) => ((SfDataGrid)b).Show());
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public ColumnSizer ColumnSizer { get; set; }
        /// <summary>
        /// AutoGenerateColumns is stored but never read, so only the Columns collection becomes
        /// header and cells, whereas Syncfusion's grid adds a column for each public property of
        /// the items when it is true.
        /// </summary>
        public bool AutoGenerateColumns { get; set; }
        public Columns Columns { get; } = new Columns();

        public SfDataGrid() => Columns.CollectionChanged += (s, e) => Show();

        void Show()
        {
            var rows = new StackLayout();
            var header = new StackLayout { Orientation = StackOrientation.Horizontal };
            foreach (var c in Columns)
                header.Children.Add(c.HeaderTemplate?.CreateContent() as View ?? new Label { Text = c.MappingName });
            rows.Children.Add(header);
            foreach (var item in ItemsSource as IEnumerable ?? new object[0])
            {
                var row = new StackLayout { Orientation = StackOrientation.Horizontal };
                foreach (var c in Columns)
                {
                    var text = new Label();
                    text.SetBinding(Label.TextProperty, c.MappingName);
                    row.Children.Add(new GridCell { Style = c.CellStyle, BindingContext = item, Content = text });
                }
                rows.Children.Add(row);
            }
            Content = rows;
        }
    }
}
