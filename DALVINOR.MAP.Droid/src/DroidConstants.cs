namespace DALVINOR.MAP.Droid
{
    /// <summary>
    /// Values shared by the Android implementations.
    /// </summary>
    public static class DroidConstants
    {
        /// <summary>
        /// What a missing saved local notification reads as.
        /// </summary>
        public const string NotificationSettingDefault = "";
    }
}
