// Stand-in for Microsoft.AppCenter's AppCenter class: nothing is sent anywhere; calls are written to the
// device's log (standard error, so the device's text screen on standard output stays clean).
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static string UserId { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            Log($"Start: {string.Join(", ", services.Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
            Log($"SetUserId: {userId}");
        }

        public static void Log(string message)
        {
            Console.Error.WriteLine($"[AppCenter] {message}");
        }
    }
}
