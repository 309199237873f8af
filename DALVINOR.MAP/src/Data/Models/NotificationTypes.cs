/*
 * Declares notification kinds, where each upper-case name is an alias that shares the value of its
 * mixed-case counterpart.
 */
namespace DALVINOR.MAP.Data.Models
{
    /// <summary>
    /// Emergency is the default value.
    /// </summary>
    public enum NotificationTypes
    {
        Emergency,
        Broadcast,
        Remote,
        Other,
        User,
        EMERGENCY = Emergency,
        BROADCAST = Broadcast,
        REMOTE = Remote,
        OTHER = Other,
        USER = User,
        /// <summary>
        /// Numbering resumes after User (4), so Alarm is 5 and clashes with no alias.
        /// </summary>
        Alarm,
        RemoteNotification,
        SurveyNotification,
        InboxRefreshNotification,
        InboxNotification
    }
}
