/*
 * Bindable view of one member subscription, built by copying a SubscriptionsDto and extended with
 * UI state. Only OptIn raises PropertyChanged, through the toolkit's ObservableObject, so bound
 * views update when it is toggled; the rest are plain auto-properties.
 */
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class MemberSubscription : ObservableObject
    {
        /// <summary>
        /// Copies the sixteen matching values from the dto; IsTouched, IsParent, ImageSource,
        /// ImageSourceString and IsDefaultIcon keep their defaults. A null sub throws
        /// NullReferenceException.
        /// </summary>
        public MemberSubscription(SubscriptionsDto sub)
        {
            SubscriptionsId = sub.SubscriptionsId;
            memberId        = sub.memberId;
            Category        = sub.Category       ;
            CategoryId      = sub.CategoryId     ;
            CategoryIcon    = sub.CategoryIcon   ;
            CategoryColor   = sub.CategoryColor  ;
            CategoryIsVisible  = sub.CategoryIsVisible ;
            CategoryOrderBy    = sub.CategoryOrderBy   ;
            SubCategoryId      = sub.SubCategoryId     ;
            SubCategory        = sub.SubCategory       ;
            SubCategoryIcon    = sub.SubCategoryIcon   ;
            SubCategoryColor   = sub.SubCategoryColor  ;
            SubCategoryIsVisible = sub.SubCategoryIsVisible;
            SubCategoryOrderBy   = sub.SubCategoryOrderBy  ;
            OptIn                = sub.OptIn               ;
            OptInDateTime        = sub.OptInDateTime       ;
        }

        /// <summary>
        /// Primary key of the SQLite table, so each SubscriptionsId maps to at most one stored row.
        /// </summary>
        [SQLite.PrimaryKey]
        public int SubscriptionsId { get; set; }
        public int CategoryId { get; set; }
        public string memberId { get; set; }
        public string Category { get; set; }
        public string CategoryColor { get; set; }
        public string CategoryIcon { get; set; }
        public bool CategoryIsVisible { get; set; }
        public int CategoryOrderBy { get; set; }
        public int SubCategoryId { get; set; }
        public string SubCategory { get; set; }
        public string SubCategoryIcon { get; set; }
        public string SubCategoryColor { get; set; }
        public bool SubCategoryIsVisible { get; set; }
        public int SubCategoryOrderBy { get; set; }
        private bool _optIn;
        /// <summary>
        /// SetProperty stores the value and raises PropertyChanged only when it differs from the
        /// current one; OptInDateTime is not touched here.
        /// </summary>
        public bool OptIn {
            get => _optIn;
            set
            {
                SetProperty(ref _optIn, value);
            }
        }
        public DateTime OptInDateTime { get; set; }
        /// <summary>
        /// These start as false and are not filled from the dto.
        /// </summary>
        public bool IsTouched {get;set;} = false;
        public bool IsParent  {get;set;} = false;
        public ImageSource ImageSource { get; set; }
        public string ImageSourceString { get; set; }
        public bool IsDefaultIcon { get; set; }
    }
}
