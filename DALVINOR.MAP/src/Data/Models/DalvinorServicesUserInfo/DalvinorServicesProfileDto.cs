/*
 * User profile as deserialized from the services API: a list of addresses, a list of roles, and
 * flat name, contact, location and job fields.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.DalvinorServicesUserInfo
{
    public class DalvinorServicesProfileDto
    {
        /// <summary>
        /// There is no JsonProperty here, so the key is matched by property name, which Json.NET
        /// does without regard to case by default.
        /// </summary>
        public List<DalvinorServicesProfileAddress> Addresses { get; set; }


        [JsonProperty("roles")]
        public List<DalvinorServicesProfileRole> Roles { get; set; }

        /// <summary>
        /// The JSON key is spelled with an upper-case ID and is mapped explicitly onto UserId.
        /// </summary>
        [JsonProperty("UserID")]
        public int UserId { get; set; }

        public string UserName { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Suffix { get; set; }
        public string NickName { get; set; }
        /// <summary>
        /// Holds the primary address as a single string, alongside the separate street, unit, city,
        /// region and postal code fields.
        /// </summary>
        public string FullPrimaryAddressString { get; set; }
        public string Street { get; set; }
        public string Unit { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string Email1 { get; set; }
        public string Cell { get; set; }
        public string Equipment { get; set; }
        public string Position { get; set; }
        public string Base { get; set; }
        public string Seniority { get; set; }


        /// <summary>
        /// Maps the all-capitals status key onto DalvinorStatus.
        /// </summary>
        [JsonProperty("DALVINORStatus")]
        public string DalvinorStatus { get; set; }
        public string Division { get; set; }
        public string BidStatus { get; set; }
    }
}
