/*
 * A Xamarin.Forms grouped list: an ObservableCollection of T that carries a group key and a
 * background color. Both are fixed at construction, when the given items are copied in their
 * original order. IsEmpty is recomputed on each read.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Pelrevio.MyPasswordApp.Models
{
    class ListGrouping<K, T> : ObservableCollection<T>
    {
        public K Key { get; private set; }
        public Color BackgroundColor { get; private set; }
        public bool IsEmpty => this.Items.Count == 0;

        public ListGrouping(K key, IEnumerable<T> groupItems, Color backgroundColor)
        {
            Key = key;
            BackgroundColor = backgroundColor;

            foreach (var item in groupItems)
            {
                // Items are added through the inner Items list, so no CollectionChanged event
                // fires while the group is filled; a null groupItems throws.
                this.Items.Add(item);
            }
        }

    }
}
