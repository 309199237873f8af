/*
 * Names one storage action through the Request enum; DeletedCount is a public field that starts at
 * 0.
 */
namespace DALVINOR.MAP.Data.Models.Inbox
{
    public class NotificationManageStorageRequest
    {
        public enum Request
        {
            None,
            ClearLocalCache,
            RestoreDeleted,
            PurgeDeleted,
            DownloadAll
        }
        public Request ManageStorageRequest { get; set; }
        public int DeletedCount = 0;
    }
}
