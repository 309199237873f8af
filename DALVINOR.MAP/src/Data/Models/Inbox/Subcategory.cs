/*
 * Holds the name, icon, color and visibility shown for one subcategory. The second constructor
 * copies these four values from a MemberSubscription and throws NullReferenceException if it is
 * null. The empty constructor leaves them all unset.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class Subcategory
    {
        public Subcategory() { }

        public Subcategory(MemberSubscription x)
        {
            SubCategory = x.SubCategory;
            SubCategoryIcon = x.SubCategoryIcon;
            SubCategoryColor = x.SubCategoryColor;
            SubCategoryIsVisible = x.SubCategoryIsVisible;
        }

        public string SubCategory { get; set; }
        public string SubCategoryIcon { get; set; }
        public string SubCategoryColor { get; set; }
        public bool SubCategoryIsVisible { get; set; }

    }
}
