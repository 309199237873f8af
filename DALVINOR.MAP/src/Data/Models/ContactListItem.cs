/*
 * Contact record read from JSON, holding sort keys, a group, a category, several email fields and
 * five numbered phone slots.
 */
using Newtonsoft.Json;

namespace DALVINOR.MAP.Data.Models
{
    public class ContactListItem
    {

        public int Sort { get; set; }

        /// <summary>
        /// Written to JSON under the key "GroupID" instead of the property name.
        /// </summary>
        [JsonProperty(PropertyName = "GroupID")]
        public int GroupId { get; set; }

        public string Category { get; set; }

        public string Phone { get; set; }

        public string Email { get; set; }

        public int Node { get; set; }

        public int SortOrder { get; set; }
        public string EmpNo { get; set; }
        public string Email1 { get; set; }
        public string Email2 { get; set; }
        public string Email3 { get; set; }

        /// <summary>
        /// Each numbered phone field pairs with its matching Ttl field, from Phn1 to Phn5.
        /// </summary>
        public string Phn1 { get; set; }
        public string Phn1Ttl { get; set; }

        public string Phn2 { get; set; }
        public string Phn2Ttl { get; set; }
        public string Phn3 { get; set; }
        public string Phn3Ttl { get; set; }
        public string Phn4 { get; set; }
        public string Phn4Ttl { get; set; }
        public string Phn5 { get; set; }
        public string Phn5Ttl { get; set; }
        public string OfficialEmail { get; set; }
        public string Title { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Left out of JSON in both directions, so it stays false after deserialization until the
        /// app sets it.
        /// </summary>
        [JsonIgnore]
        public bool Display { get; set; }
    }
}
