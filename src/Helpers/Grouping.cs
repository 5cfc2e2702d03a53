/*
 * A keyed, observable group that can collapse and expand. Collapsing copies its items into a
 * private cache and empties the list; expanding adds them back from the cache. Each change raises
 * a collection Reset and an IsExpand property change, so bound lists redraw the group.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace alraBex.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }

        List<T> itemsCache = new List<T>();

        public bool IsExpand
        {
            // Expanded means the group holds any item, so an empty group always reads as
            // collapsed.
            get => Items.Any(); set
            {
                if (IsExpand == value)
                {
                    return;
                }

                if (value)
                {
                    foreach (T p in itemsCache)
                    {
                        this.Items.Add(p);
                    }

                    // Items is edited directly, which raises no per-item events, so a single Reset
                    // tells the view to reload.
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                else
                {
                    // The cache is filled once, on the first collapse, and kept afterwards; every
                    // later expand adds from that same cache.
                    if (!itemsCache.Any())
                    {
                        itemsCache.AddRange(this.Items);
                    }

                    this.Items.Clear();
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                OnPropertyChanged(new PropertyChangedEventArgs("IsExpand"));
            }
        }

        public Grouping(K key, IEnumerable<T> items, string groupDisplayText)
        {
            Key = key;
            DisplayText = groupDisplayText;
            foreach (var item in items)
                this.Items.Add(item);
        }

        public string DisplayText { get; set; }
    }
}
