/*
 * Observable collection that also carries a long and a short name, so one group of items can bring
 * its own header text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DALVINOR.MAP.Data.Models
{
    public class ListViewGroupedItems<T> : ObservableCollection<T>
    {
        public string LongName { get; set; }
        public string ShortName { get; set; }

        public ListViewGroupedItems() : base() { }
        /// <summary>
        /// Copies the given items in; later changes to the source sequence are not reflected.
        /// </summary>
        public ListViewGroupedItems(IEnumerable<T> items) : base(items) { }
    }
}
