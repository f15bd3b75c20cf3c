// Stand-in for Syncfusion's SfListView (package Syncfusion.SfListView.XForms): shows one real Forms
// view per shown item, built from ItemTemplate (View or ViewCell) with the item as BindingContext;
// follows collection changes, taps, right swipes (swipe template view under the row) and filtering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.ListView.XForms
{
    public enum AutoFitMode { Height, DynamicHeight }
    public enum SelectionMode { None, Multiple }
    public enum Orientation { Vertical }

    public class ItemTappedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class SwipeStartedEventArgs : EventArgs
    {
        public object ItemData { get; internal set; }
    }

    public class SwipeEndedEventArgs : EventArgs
    {
        public int ItemIndex { get; internal set; }
    }

    public class LayoutBase
    {
        // Every row is already in the tree and on screen; there is nothing to scroll.
        public void ScrollToRowIndex(int rowIndex, bool disableAnimation) { }
    }

    public class SfListView : ContentView
    {
        readonly StackLayout rows = new StackLayout();
        List<object> shown = new List<object>();
        object itemsSource;
        DataTemplate itemTemplate;
        View swipeView;

        public SfListView()
        {
            Content = rows;
            DataSource = new Syncfusion.DataSource.DataSource(Refresh);
        }

        public object ItemsSource
        {
            get => itemsSource;
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= ItemsChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged now) now.CollectionChanged += ItemsChanged;
                Refresh();
            }
        }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Refresh(); } }
        public DataTemplate RightSwipeTemplate { get; set; }
        /// <summary>
        /// AutoFitMode and ItemSize are stored but never used, so rows take their natural size in
        /// the StackLayout, whereas Syncfusion sizes rows by ItemSize or fits them to their
        /// content.
        /// </summary>
        public AutoFitMode AutoFitMode { get; set; }
        public double ItemSize { get; set; }
        public Thickness ItemSpacing { get; set; }
        public SelectionMode SelectionMode { get; set; }
        public Orientation Orientation { get; set; }
        public bool AllowSwiping { get; set; }
        /// <summary>
        /// SelectedItem is a plain property here: it raises no change notice and cannot be a
        /// binding target, unlike Syncfusion's bindable SelectedItem.
        /// </summary>
        public object SelectedItem { get; set; }
        public LayoutBase LayoutManager { get; } = new LayoutBase();
        public Syncfusion.DataSource.DataSource DataSource { get; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;

        void ItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void Refresh()
        {
            swipeView = null;
            rows.Children.Clear();
            shown = (itemsSource as IEnumerable ?? new object[0]).Cast<object>().Where(i => DataSource.Filter == null || DataSource.Filter(i)).ToList();
            if (itemTemplate != null)
                foreach (var item in shown) rows.Children.Add(Build(itemTemplate, item));
        }

        static View Build(DataTemplate template, object item)
        {
            var content = template.CreateContent();
            var view = content is ViewCell cell ? cell.View : (View)content;
            view.BindingContext = item;
            return view;
        }

        public void ResetSwipe(bool animate)
        {
            if (swipeView != null) rows.Children.Remove(swipeView);
            swipeView = null;
        }

        public void DeviceTapRow(int index)
        {
            var item = shown[index];
            if (SelectionMode != SelectionMode.None) SelectedItem = item;
            ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });
        }

        public void DeviceSwipeRow(int index)
        {
            if (!AllowSwiping) return;
            var item = shown[index];
            ResetSwipe(false);
            SwipeStarted?.Invoke(this, new SwipeStartedEventArgs { ItemData = item });
            if (RightSwipeTemplate != null && itemTemplate != null)
                rows.Children.Insert(index + 1, swipeView = Build(RightSwipeTemplate, item));
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemIndex = index });
        }
    }
}
