/*
 * Holds one app-wide INotificationManager that Init sets and that must not be null. Instance stays
 * null until Init runs, so callers need Init to run first.
 */
using System;
using DALVINOR.MAP.Interfaces.Service_Interfaces;

namespace DALVINOR.MAP.Infrastructure
{
    public abstract class NotificationFactoryBase
    {
        protected NotificationFactoryBase()
        {
        }
    }
    
    public static class NotificationManager
    {
        public static INotificationManager Instance { get; private set; }

        public static void Init(INotificationManager instance)
        {
            Instance = instance ?? throw new ArgumentNullException(nameof(instance));
        }
    }
}
