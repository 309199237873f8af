using Newtonsoft.Json;
using System.Collections.Generic;

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// 
    /// </summary>
    public class UserProfile
    {
        #region Expense Properties

        /// <summary>
        /// Adresses of the user.
        /// </summary>
        public List<ExpenseProfileAddress> Addresses { get; set; }

        /// <summary>
        /// Roles of the user.
        /// </summary>
        [JsonProperty("roles")]
        public List<ExpenseProfileRole> Roles { get; set; }

        /// <summary>
        /// 
        /// </summary>
        [JsonProperty("UserID")]
        public int UserId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// User First Name
        /// </summary>
        public string FirstName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string MiddleName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string LastName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Suffix { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string NickName { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string FullPrimaryAddressString { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Telephone { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Email1 { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Cell { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Equipment { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Base { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Seniority { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string DalvinorStatus { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string Division { get; set; }

        /// <summary>
        /// 
        /// </summary>
        public string BidStatus { get; set; }

        #endregion
    }
}
