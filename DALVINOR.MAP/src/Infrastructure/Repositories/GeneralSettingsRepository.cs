using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class GeneralSettingsRepository : SingletonRepository<GeneralSettings>
    {
        /// <summary>
        /// Retrieves an instance of an GeneralSettingsRepository assumes that the Init method has been called.
        /// </summary>
        public static ISingletonRepository<GeneralSettings> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of GeneralSettingsRepository
        /// </summary>
        public static void Init()
        {
            Instance = new GeneralSettingsRepository();
        }
    }
}
