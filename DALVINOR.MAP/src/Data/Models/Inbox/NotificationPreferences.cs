/*
 * Stores the user's inbox display and cache settings as one SQLite row with an auto-incremented
 * key. These include theme, font scaling, cached badge counts for notifications and hotels, a sync
 * flag and a cache size limit.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationPreferences
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MessageCountType { get; set; }
        public OSAppTheme AppTheme { get; set; }
        public double FontSizeFactor { get; set; }
        public DateTime LockdownStartTime { get; set; }
        public int CachedNotificationBadgeCount { get; set; }
        public int CachedHotelBadgeCount { get; set; }
        public bool AreNotifsInSync { get; set; }
        public int MaxMessageCacheSize { get; set; }
    }
}
