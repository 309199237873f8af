/*
 * Declares creating platform HTTP message handlers, with or without a supplied cookie container.
 */
using System.Net;
using System.Net.Http;

namespace DALVINOR.MAP.Interfaces.Service_Interfaces
{
    public interface INativeHttpMessageHandlerFactory
    {
        HttpMessageHandler CreateNativeHandler(CookieContainer cookieContainer);

        HttpMessageHandler CreateNativeHandler();
    }
}
