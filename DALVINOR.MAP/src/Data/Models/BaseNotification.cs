using System;
using SQLite;

namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// A notification shown to the member; DateSent is held in UTC.
    /// </summary>
    public class BaseNotification
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string NotificationType { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string SenderName { get; set; }
        public DateTime DateSent { get; set; }
        public bool New { get; set; }
    }
}
