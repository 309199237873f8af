using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    /// <summary>
    /// Notification factory interface to interpret native notifications to our notification model.
    /// </summary>
    public interface INotificationFactory<TNative>
    {
        /// <summary>
        /// Creates an instance asynchronously.
        /// </summary>
        /// <returns>The async.</returns>
        /// <param name="nativeMessage">Native message.</param>
        BaseNotification CreateAsync(TNative nativeMessage);

        /// <summary>
        /// Create the specified native message.
        /// </summary>
        /// <returns>The create.</returns>
        /// <param name="nativeMessage">Native message.</param>
        Task<BaseNotification> Create(TNative nativeMessage);

        /// <summary>
        /// Creates a local platform notification.
        /// </summary>
        /// <param name="notification">Notification.</param>
        void CreateLocalNotification(BaseNotification notification);

        /// <summary>
        /// Creates a local test notification on the platform.
        /// </summary>
        void CreateLocalTestNotification();
    }
}
