/*
 * Body of an inbox sync request: the maximum and last-updated message ids, a quantity and optional
 * notification flag names.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class InboxSyncRequest
    {
        /// <summary>
        /// On value-type properties, Required accepts any value, including the 0 that the messages
        /// allow.
        /// </summary>
        [Required(ErrorMessage = "Maximum Message Id is required.  Can be 0 if not known.")]
        public long MaxMessageId { get; set; }

        [Required(ErrorMessage = "Latest Message Id is required (LastUpdated).  Can be 0 if not known.")]
        public long LastUpdatedMessageId { get; set; }

        [Required(ErrorMessage = "Quantity is required.")]
        public int Quantity { get; set; }
        
        public List<string> NotificationFlags { get; set; }
    }
}
