using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Interfaces.Renderer_Interfaces
{
    /// <summary>
    /// Web helper is used to provide cookies and cookie operations for our web view component.
    /// </summary>
    public interface IWebHelper
    {
        /// <summary>
        /// Deletes all cookies.
        /// </summary>
        void DeleteAllCookies();

        /// <summary>
        /// Sets specific set of cookies async.
        /// </summary>
        /// <returns>The cookie async.</returns>
        /// <param name="url">URL.</param>
        /// <param name="cookies">Cookies.</param>
        Task SetCookieAsync(Uri url, IEnumerable<Cookie> cookies);
    }
}
