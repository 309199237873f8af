/*
 * One entry in a profile's roles list. Only the IDs, RoleName and the two booleans have concrete
 * types. Every other field is typed object, so any JSON value, null included, is accepted without
 * conversion to a fixed type.
 */
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models.DalvinorServicesUserInfo
{
    [JsonObject("Role")]
    public class DalvinorServicesProfileRole
    {
        /// <summary>
        /// Each JSON key ending in ID is mapped explicitly onto a property ending in Id: here and
        /// on RoleId, UserId, PortalId, RoleGroupId and the two audit user fields.
        /// </summary>
        [JsonProperty("UserRoleID")]
        public int UserRoleId { get; set; }

        [JsonProperty("RoleID")]
        public int RoleId { get; set; }

        public string RoleName { get; set; }

        [JsonProperty("UserID")]
        public int UserId { get; set; }

        public object Username { get; set; }
        public object Description { get; set; }
        public object DisplayName { get; set; }
        [JsonProperty("PortalID")]
        public object PortalId { get; set; }
        public object Email { get; set; }
        public object ServiceFee { get; set; }
        public object BillingFrequency { get; set; }
        public object TrialPeriod { get; set; }
        public object TrialFrequency { get; set; }
        public object BillingPeriod { get; set; }
        public object TrialFee { get; set; }
        public bool IsPublic { get; set; }
        public bool AutoAssignment { get; set; }
        [JsonProperty("RoleGroupID")]
        public object RoleGroupId { get; set; }
        /// <summary>
        /// The RSVP key is mapped onto RsvpCode.
        /// </summary>
        [JsonProperty("RSVPCode")]
        public object RsvpCode { get; set; }
        public object IconFile { get; set; }
        public object EffectiveDate { get; set; }
        public object ExpiryDate { get; set; }
        public object IsTrialUsed { get; set; }
        [JsonProperty("CreatedByUserID")]
        public object CreatedByUserId { get; set; }
        public object CreatedOnDate { get; set; }
        [JsonProperty("LastModifiedByUserID")]
        public object LastModifiedByUserId { get; set; }
        public object LastModifiedOnDate { get; set; }
    }
}
