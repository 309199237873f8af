/*
 * Handles a remote notification, given an app-not-open flag and a delegate that creates a native
 * local notification.
 */
using DALVINOR.MAP.Data.Models;
using System;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Handlers
{
    public interface IRemoteNotificationHandler
    {
        Task HandleAsync(bool appNotOpen, RemoteNotification remoteNotification, Action<RemoteNotification> nativeCreateLocalNotificationDelegate);
    }
}
