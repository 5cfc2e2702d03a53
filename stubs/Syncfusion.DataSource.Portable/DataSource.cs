// Stand-in for Syncfusion DataSource (Syncfusion.DataSource.Portable, package not served here): own code, not the vendor's.
// Holds the filter of a list view; RefreshFilter tells the owning view to re-apply it.
using System;

namespace Syncfusion.DataSource
{
    public class DataSource
    {
        public Predicate<object> Filter { get; set; }

        public event EventHandler FilterRefreshed;

        public bool Passes(object item) => Filter == null || Filter(item);

        public void RefreshFilter() => FilterRefreshed?.Invoke(this, EventArgs.Empty);
    }
}
