/*
 * One member's subscription to a category and subcategory. It is serialized through DataContract
 * and stored in SQLite keyed by SubscriptionsId. Only [DataMember] properties take part in
 * DataContract serialization. ImageSourceString, IsCached, IsExpired and CacheExpirationDate stay
 * out of it.
 */
using SQLite;
using System;
using System.Runtime.Serialization;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    [DataContract]
    public class SubscriptionsDto
    {
        [PrimaryKey]
        [DataMember]
        public int SubscriptionsId { get; set; }
        [DataMember]
        public string memberId { get; set; }
        [DataMember]
        public int CategoryId { get; set; }
        [DataMember]
        public string Category { get; set; }
        [DataMember]
        public string CategoryIcon { get; set; }
        [DataMember]
        public string CategoryColor { get; set; }
        [DataMember]
        public bool CategoryIsVisible { get; set; }
        [DataMember]
        public int CategoryOrderBy { get; set; }
        [DataMember]
        public int SubCategoryId { get; set; }
        [DataMember]
        public string SubCategory { get; set; }
        [DataMember]
        public string SubCategoryIcon { get; set; }
        [DataMember]
        public string SubCategoryColor { get; set; }
        [DataMember]
        public bool SubCategoryIsVisible { get; set; }
        [DataMember]
        public int SubCategoryOrderBy { get; set; }
        [DataMember]
        public bool OptIn { get; set; }
        [DataMember]
        public DateTime OptInDateTime { get; set; }

        public string ImageSourceString { get; set; } = string.Empty;

        public bool IsCached { get; set; } = true;

        /// <summary>
        /// Compared against DateTime.Now on every read. With the default expiry, it turns true
        /// seven days after the object was created.
        /// </summary>
        public bool IsExpired { get => CacheExpirationDate < DateTime.Now; }

        /// <summary>
        /// Set when the object is constructed. A value assigned afterwards, including one read back
        /// from the table, replaces it.
        /// </summary>
        public DateTime CacheExpirationDate { get; set; } = DateTime.Now.AddDays(7);

        /// <summary>
        /// Returns a new MemberSubscription on each call, built from this object.
        /// </summary>
        public MemberSubscription ConvertToMemberSubscription()
        {
            return new MemberSubscription(this);
        }
    }
}
