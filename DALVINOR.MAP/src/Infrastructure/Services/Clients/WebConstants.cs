namespace DALVINOR.MAP.Common.Constants
{
    public static class WebConstants
    {
        public static string RegistrationServicesUrl => DALVINOR.MAP.Constants.SecureProtocol + DALVINOR.MAP.Constants.NotificationRegistrationUrl;
    }
}
