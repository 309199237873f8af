/*
 * Profile row stored locally with SQLite; its auto-increment Id is excluded from JSON, so only the
 * name and address fields are serialized.
 */
using Newtonsoft.Json;
using SQLite;

namespace DALVINOR.MAP.Data.Models.DalvinorServicesUserInfo
{
    public class DalvinorServicesProfile
    {
        [JsonIgnore, PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        public string FirstName { get; set; }
        public string MiddleInitial { get; set; }
        public string LastName { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public bool NewAddress { get; set; }
    }
}
