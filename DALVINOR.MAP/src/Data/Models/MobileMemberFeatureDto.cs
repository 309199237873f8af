/*
 * One member-feature record: creation time, whether a message was sent, and a nullable send time.
 */
using System;

namespace DALVINOR.MAP.Data.Models
{
    public class MobileMemberFeatureDto
    {
        public string? MemberId { get; set; }

        public string? FeatureID { get; set; }

        public DateTime Created { get; set; }

        public bool MessageSent { get; set; }

        public DateTime? MessageSentDatetime { get; set; }
    }
}
