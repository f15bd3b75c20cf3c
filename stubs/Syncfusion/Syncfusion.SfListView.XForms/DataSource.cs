// Stand-in for Syncfusion's DataSource (package Syncfusion.DataSource.Portable), as SfListView.DataSource:
// a filter predicate applied to the list's rows on RefreshFilter().
using System;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        readonly Action refresh;
        internal DataSource(Action refresh) => this.refresh = refresh;

        public Predicate<object> Filter { get; set; }
        public void RefreshFilter() => refresh();
    }
}

namespace Syncfusion.DataSource.Extensions
{
    // The namespace is only imported by the app; nothing in it is called.
    public static class DataSourceExtensions { }
}
