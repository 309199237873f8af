// Stand-in for Android.Gms.Common: the stand-in phone has Google Play services.
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => false;

        public string GetErrorString(int errorCode) => "UNKNOWN_ERROR_CODE";
    }
}
