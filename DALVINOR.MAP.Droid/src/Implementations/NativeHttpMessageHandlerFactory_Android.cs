/*
 * Supplies Android-native HTTP handlers to shared code, with cookies turned on only when a cookie
 * container is given and with redirects never followed automatically.
 */
using System.Net;
using System.Net.Http;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Xamarin.Android.Net;
using Xamarin.Forms;

[assembly: Dependency(typeof(NativeHttpMessageHandlerFactory_Android))]
namespace DALVINOR.MAP.Droid.Implementations
{
    public class NativeHttpMessageHandlerFactory_Android : INativeHttpMessageHandlerFactory
    {
        public HttpMessageHandler CreateNativeHandler(CookieContainer cookieContainer)
        {
            // With AllowAutoRedirect false, 3xx responses come back to the caller rather than
            // being followed.
            return new AndroidClientHandler
            {
                CookieContainer = cookieContainer,
                UseCookies = cookieContainer != null,
                AllowAutoRedirect = false
            };
        }

        public HttpMessageHandler CreateNativeHandler()
        {
            // Passing null gives a handler with UseCookies false.
            return CreateNativeHandler(null);
        }
    }
}
