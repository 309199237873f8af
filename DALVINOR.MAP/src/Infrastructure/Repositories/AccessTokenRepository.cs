using SQLite;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    /// <summary>
    /// Stored TokenInfo records in SQLite through the generic repository.
    /// </summary>
    public class AccessTokenRepository : GenericRepository<TokenInfo>
    {
        public AccessTokenRepository() : base() { }

        /// <summary>
        /// Retrieves an instance of an AccessTokenRepository assumes that the Init method has been called.
        /// </summary>
        /// <value>
        /// The instance of AccessTokenRepository
        /// </value>
        public static IGenericRepository<TokenInfo> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of AccessTokenRepository
        /// </summary>
        public static void Init()
        {
            Instance = new AccessTokenRepository();
        }
    }
}
