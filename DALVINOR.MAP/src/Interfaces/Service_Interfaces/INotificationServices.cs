using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    /// <summary>
    /// Push registration with the notification hub; every call takes a cancellation token.
    /// </summary>
    public interface INotificationServices
    {
        /// <summary>
        /// Registers the device for push notification with client configured tags.
        /// </summary>
        /// <returns>The or update notification install async.</returns>
        /// <param name="registrations">Registrations.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<string> RegisterOrUpdateNotificationInstallAsync(IEnumerable<NotificationDeviceRegistration> registrations, CancellationToken cancellationToken);

        /// <summary>
        /// Unregisters the notification install async on the notification hub.
        /// </summary>
        /// <returns>The notification install async.</returns>
        /// <param name="registrationIds">Registration identifiers.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        Task<string> UnregisterNotificationInstallAsync(IEnumerable<string> registrationIds, Action<IEnumerable<string>> regIdNotFoundDelegate, CancellationToken cancellationToken);

        /// <summary>
        /// Same as the string-id overload but takes registration objects; regIdNotFoundDelegate
        /// receives the ids that were not found.
        /// </summary>
        Task<string> UnregisterNotificationInstallAsync(IEnumerable<AzureNotificationRegistration> registrations, Action<IEnumerable<string>> regIdNotFoundDelegate, CancellationToken cancellationToken);
    }
}
