/*
 * Pairs a key with a list of items as one observable collection, for grouped lists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RalraVan.Cobranzas
{
    public class Group<TKey, TItem> : ObservableCollection<TItem>
    {
        public TKey Key { get; private set; }

        public Group(TKey key, IEnumerable<TItem> items)
        {
            Key = key;
            // Filling the inner Items list directly raises no change notifications while the group
            // is built.
            foreach (var item in items)
                this.Items.Add(item);
        }
    }
}
