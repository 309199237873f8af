using System.Threading.Tasks;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class NotificationSettingsRepository : SingletonRepository<NotificationSettings>
    {
        /// <summary>
        /// Retrieves an instance of an NotificationSettingsRepository assumes that the Init method has been called.
        /// </summary>
        public static ISingletonRepository<NotificationSettings> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of NotificationSettingsRepository
        /// </summary>
        public static void Init()
        {
            Instance = new NotificationSettingsRepository();
        }

        /// <summary>
        /// The row is made again but keeps the device's push handle: Firebase sends it only when
        /// it changes, and the next registration needs it.
        /// </summary>
        public override async Task ResetAsync()
        {
            var handle = (await GetAsync().ConfigureAwait(false)).NotificationAppHandle;
            await base.ResetAsync().ConfigureAwait(false);
            await UpdateAsync(settings => settings.NotificationAppHandle = handle).ConfigureAwait(false);
        }
    }
}
