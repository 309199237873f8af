using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// Observable list that also carries a long and short title for grouped display.
    /// </summary>
    public class BaseListGroup<T> : ObservableCollection<T>
    {
        /// <value>Long name property.</value>
        public string LongName { get; set; }

        /// <value>Short name property.</value>
        public string ShortName { get; set; }

        /// <summary>
        /// Parameterless constructor leaves both names null and the list empty.
        /// </summary>
        public BaseListGroup()
        {
        }

        /// <summary>Constructs a title record.</summary>
        /// <param name="items">The title items</param>
        /// <param name="longNameTitle">The long name to appear above the title list</param>
        /// <param name="detailShortName">The short name to appear to the right of the title, if desired</param>
        public BaseListGroup(IEnumerable<T> items, string longNameTitle, string detailShortName = null)
            : base(items)
        {
            this.LongName = longNameTitle;
            this.ShortName = detailShortName;
        }
    }
}
