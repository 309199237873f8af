using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Data.Models.Inbox;

namespace DALVINOR.MAP.Infrastructure.Repositories
{
    public class InboxSubscriptionRepository : GenericRepository<MemberSubscriptionsDto>
    {
        /// <summary>
        /// Retrieves an instance of an InboxSubscriptionRepository assumes that the Init method has been called.
        /// </summary>
        public static IGenericRepository<MemberSubscriptionsDto> Instance { get; set; }

        /// <summary>
        /// Singleton Initialization method for instance of InboxSubscriptionRepository
        /// </summary>
        public static void Init()
        {
            Instance = new InboxSubscriptionRepository();
        }
    }
}
