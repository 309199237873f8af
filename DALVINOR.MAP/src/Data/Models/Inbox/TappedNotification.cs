/*
 * Records which notification the user tapped and which app pages have already handled it.
 */
using DALVINOR.MAP.Helpers;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class TappedNotification
    {
        /// <summary>
        /// A single shared instance with id 0 and an empty page list.
        /// </summary>
        public static readonly TappedNotification Empty = new TappedNotification();

        public enum ApplicationPage
        {
            None,
            Dashboard,
            NotificationsInbox,
            NotificationDetails,
            OnApplicationResume
        }

        public long NotificationId { get; set; }
        public List<ApplicationPage> ProcessingPagesList { get; } = new List<ApplicationPage>();

        /// <summary>
        /// True once the given page has been added to ProcessingPagesList.
        /// </summary>
        public bool IsProcessedBy(ApplicationPage processingPage) => ProcessingPagesList.Contains(processingPage);

        /// <summary>
        /// Counts as empty when null, or when the id is below 1 and no page has processed it. For
        /// example, id 0 with Dashboard already in the list is not empty.
        /// </summary>
        public static bool IsNullOrEmpty(TappedNotification value) => value == null || (value.NotificationId < 1 && value.ProcessingPagesList.IsNullOrEmpty());
    }
}
