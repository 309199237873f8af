/*
 * SQLite table row for one notification registration, holding its type, identifier and tags, plus
 * a timestamp, keyed by an auto-incremented Id.
 */
using System;
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    public class AzureNotificationRegistration
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string RegistrationType { get; set; }
        public string RegistrationId { get; set; }
        public string RegistrationTags { get; set; }
        public DateTime LastNotificationTimestamp { get; set; }
    }
}
