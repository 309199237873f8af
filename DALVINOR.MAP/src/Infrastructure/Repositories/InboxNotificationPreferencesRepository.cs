using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models.Inbox;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class InboxNotificationPreferencesRepository : SingletonRepository<NotificationPreferences>
    {
        /// <summary>
        /// Retrieves an instance of an InboxNotificationPreferencesRepository assumes that the Init method has been called.
        /// </summary>
        public static ISingletonRepository<NotificationPreferences> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of InboxNotificationPreferencesRepository
        /// </summary>
        public static void Init()
        {
            Instance = new InboxNotificationPreferencesRepository();
        }

        /// <summary>
        /// The badge counts unseen messages (App.OnStart enforces it) and follows the server's
        /// counts until a local change puts it out of sync.
        /// </summary>
        protected override NotificationPreferences NewRow() =>
            new NotificationPreferences { MessageCountType = (int)BadgeCountOption.Unseen, AreNotifsInSync = true };
    }
}
