/*
 * JSON shape of a claim group, where "GroupID" and "HQDesg" are the wire names for GroupId and
 * HqDesg.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class BaseClaimGroupDto
    {
        [JsonProperty("GroupID")]
        public int GroupId { get; set; }

        public string Category { get; set; }

        [JsonProperty("HQDesg")]
        public string HqDesg { get; set; }

        public string Node { get; set; }

        public int UnitSortType { get; set; }
    }
}
