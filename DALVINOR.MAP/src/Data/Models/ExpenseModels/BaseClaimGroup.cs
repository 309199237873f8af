/*
 * Common shape for domiciles, committees and departments: an Id and Name pair tagged with its
 * source. GroupId and IsSelected never go to JSON, and IsSelected is not a SQLite column either.
 */
using DALVINOR.MAP.Framework;
using Newtonsoft.Json;
using SQLite;

namespace DALVINOR.MAP.Data.Models.ExpenseModels
{
    public class BaseClaimGroup
    {
        [JsonIgnore]
        public string Id { get; set; }

        public string Name { get; set; }

        [JsonIgnore]
        public int GroupId { get; set; }

        [JsonIgnore, SQLite.Ignore]
        public bool IsSelected { get; set; }

        public ClaimGroupSource Type { get; set; }
    }
}
