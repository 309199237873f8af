/*
 * Bindable entry in a subscription settings list. It stands either for a whole category (IsParent
 * true) or for one subcategory within it. The display text, secondary text and icon are computed
 * on each read from IsParent and the subcategory fields. When the subcategory is empty they fall
 * back to the category values or to "All". Only OptIn raises change notifications. The
 * MemberSubscription constructor copies category, subcategory and opt-in data, leaving the string
 * ids, IsParent, image and SubcategoryList at their defaults.
 */
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class SubscriptionDisplay : ObservableObject
    {
        public int SubscriptionsId { get; set; }

        /// <summary>
        /// A parent shows its Category. A child with a null or empty SubCategory shows "All";
        /// otherwise it shows its SubCategory.
        /// </summary>
        public string DisplayText
        {
            get
            {
                if (IsParent == false)
                {
                    if (!string.IsNullOrEmpty(SubCategory))
                    {
                        return SubCategory;
                    }
                    else
                    {
                        return "All";
                    }
                }
                else
                {
                    return Category;
                }
            }
        }

        /// <summary>
        /// Same child rule as DisplayText, but a parent shows "All Subcategories" instead of its
        /// category name.
        /// </summary>
        public string DisplaySecText
        {
            get
            {
                if (IsParent == false)
                {
                    if (!string.IsNullOrEmpty(SubCategory))
                    {
                        return SubCategory;
                    }
                    else
                    {
                        return "All";
                    }
                }
                else
                {
                    return "All Subcategories";
                }
            }
        }

        /// <summary>
        /// A child with no icon of its own inherits its category's icon.
        /// </summary>
        public string DisplayIcon
        {
            get
            {
                if (IsParent == false)
                {
                    if (!string.IsNullOrEmpty(SubCategoryIcon))
                    {
                        return SubCategoryIcon;
                    }
                    else
                    {
                        return CategoryIcon;
                    }
                }
                else
                {
                    return CategoryIcon;
                }
            }
        }
        /// <summary>
        /// CategoryId and SubCategoryId are strings here, unlike the int ids in SubscriptionsDto,
        /// and the constructor does not fill them.
        /// </summary>
        public string CategoryId { get; set; }
        public string Category { get; set; }
        public string CategoryIcon { get; set; }

        public bool CategoryIsVisible { get; set; }
        public int CategoryOrderBy { get; set; }
        public string SubCategoryId { get; set; }
        public string SubCategory { get; set; }
        public string SubCategoryIcon { get; set; }
        public bool SubCategoryIsVisible { get; set; }
        public int SubCategoryOrderBy { get; set; }
        
        private bool _optIn;
        /// <summary>
        /// SetProperty raises PropertyChanged only when the value changes. This is the only
        /// property here that notifies.
        /// </summary>
        public bool OptIn
        {
            get => _optIn;
            set => SetProperty(ref _optIn, value);
        }

        /// <summary>
        /// Nullable here, while SubscriptionsDto holds a non-nullable DateTime.
        /// </summary>
        public DateTime? OptInDateTime { get; set; }

        /// <summary>
        /// Drives all three display getters. It raises no change notification, so changing it after
        /// binding does not refresh them.
        /// </summary>
        public bool IsParent { get; set; }
        public bool IsTouched { get; set; }

        public ImageSource ImageSource { get; set; }

        public bool IsDefaultIcon { get; set; }

        /// <summary>
        /// Neither constructor creates this list, so it is null until assigned.
        /// </summary>
        public List<SubscriptionDisplay> SubcategoryList { get; set; }
        /// <summary>
        /// Throws NullReferenceException when msub is null.
        /// </summary>
        public SubscriptionDisplay(MemberSubscription msub)
        {
            SubscriptionsId = msub.SubscriptionsId;
            //Category stuff
            Category = msub.Category;
            CategoryIcon = msub.CategoryIcon;
            CategoryIsVisible = msub.CategoryIsVisible;
            CategoryOrderBy = msub.CategoryOrderBy;

            //Subcategory stuff
            SubCategory = msub.SubCategory;
            SubCategoryIcon = msub.SubCategoryIcon;
            SubCategoryIsVisible = msub.SubCategoryIsVisible;
            SubCategoryOrderBy = msub.SubCategoryOrderBy;

            //subscription status
            OptIn = msub.OptIn;
            OptInDateTime = msub.OptInDateTime;
        }

        public SubscriptionDisplay() { }
    }
}
