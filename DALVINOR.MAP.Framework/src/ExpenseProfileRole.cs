using Newtonsoft.Json;

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    ///
    /// </summary>
    [JsonObject("Role")]
    public class ExpenseProfileRole
    {
        /// <summary>
        ///
        /// </summary>
        public string RoleName { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("RoleID")]
        public int RoleId { get; set; }

        #region DNN Properties

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("UserRoleID")]
        public int UserRoleId { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("UserID")]
        public int UserId { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("PortalID")]
        public object PortalId { get; set; }


        /// <summary>
        ///
        /// </summary>
        public object Username { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object Description { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object DisplayName { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object Email { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object ServiceFee { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object BillingFrequency { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object TrialPeriod { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object TrialFrequency { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object BillingPeriod { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object TrialFee { get; set; }

        /// <summary>
        ///
        /// </summary>
        public bool IsPublic { get; set; }

        /// <summary>
        ///
        /// </summary>
        public bool AutoAssignment { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("RoleGroupID")]
        public object RoleGroupId { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("RSVPCode")]
        public object RsvpCode { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object IconFile { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object EffectiveDate { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object ExpiryDate { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object IsTrialUsed { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("CreatedByUserID")]
        public object CreatedByUserId { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object CreatedOnDate { get; set; }

        /// <summary>
        ///
        /// </summary>
        [JsonProperty("LastModifiedByUserID")]
        public object LastModifiedByUserId { get; set; }

        /// <summary>
        ///
        /// </summary>
        public object LastModifiedOnDate { get; set; }
        #endregion
    }
}
