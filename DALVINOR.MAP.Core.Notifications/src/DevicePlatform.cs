/*
 * Names push platforms for registrations; Apns, numbered zero, is the default value.
 */
namespace DALVINOR.MAP.Core.Notifications
{
    public enum DevicePlatform
    {
        Apns,
        Fcm,
        Gcm
    }
}
