/*
 * Adds a creation time to the inherited subscription fields.
 */
using System;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationSubcategoryDto : SubscriptionsDto
    {
        public DateTime Created { get; set; }
    }
}
