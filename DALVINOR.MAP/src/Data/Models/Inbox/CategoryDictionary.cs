using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    /// <summary>
    /// Groups a category with its subcategories, which are looked up by name.
    /// </summary>
    public class CategoryDictionary
    {
        ///<summary>
        /// Notification categories and icon values
        ///</summary>
        public NotificationCategoryDto CategoryDto { get; set; }

        ///<summary>
        /// Notification subcategories with possibility of different icons
        ///</summary>
        public Dictionary<string, NotificationSubcategoryDto> SubcategoryDictionary { get; set; }
    }
}
