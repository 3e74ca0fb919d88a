// Stand-in for Syncfusion's DataSource (the SfListView's filtering view of its ItemsSource): DisplayItems
// holds the source items that pass Filter, in source order, and follows the source collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace Syncfusion.ListView.XForms
{
    public class DataSource
    {
        IEnumerable source;
        Predicate<object> filter;

        public Predicate<object> Filter
        {
            get => filter;
            set
            {
                filter = value;
                RefreshFilter();
            }
        }

        /// <summary>
        /// Holds only the filtered source items, with no sorting or grouping, unlike Syncfusion's
        /// DataSource with its descriptors.
        /// </summary>
        public IReadOnlyList<object> DisplayItems { get; private set; } = Array.Empty<object>();

        public void RefreshFilter()
        {
            DisplayItems = source == null
                ? Array.Empty<object>()
                : source.Cast<object>().Where(item => filter == null || filter(item)).ToList();
        }

        internal void SetSource(IEnumerable items)
        {
            if (source is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= OnSourceCollectionChanged;

            source = items;

            if (source is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += OnSourceCollectionChanged;

            RefreshFilter();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => RefreshFilter();
    }
}
