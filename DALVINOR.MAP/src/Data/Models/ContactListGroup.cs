using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// One named group of contact entries, read from JSON.
    /// </summary>
    public class ContactListGroup
    {
        /// <value>The name of the contact group.</value>
        public string GroupName { get; set; }

        /// <summary>
        /// Stays null unless it is set or present in the JSON.
        /// </summary>
        public List<ContactListItem> ContactGroup { get; set; }
    }
}
