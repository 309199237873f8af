/*
 * Reads two named cookies from a CookieContainer, always for the single address
 * Constants.DalvinorCookieUri, and copies a CookieCollection into a plain array. Both named
 * lookups go through the private overloads, which differ only in whether that fixed address is
 * supplied.
 */
using System.Net;

namespace System.Net
{
    internal static class CookieExtensions
    {
        internal static Cookie GetCrowdCookie(this CookieContainer collection)
        {
            return collection.GetCookie("Crowd.cookie");
        }

        internal static Cookie GetDnnCookie(this CookieContainer collection)
        {
            return collection.GetCookie(".APADNNID");
        }

        private static Cookie GetCookie(this CookieContainer collection, string cookieName)
        {
            return GetCookie(collection, DALVINOR.MAP.Constants.DalvinorCookieUri, cookieName);
        }

        private static Cookie GetCookie(this CookieContainer collection, Uri uri, string cookieName)
        {
            // The CookieCollection name indexer returns null when no cookie of that name is stored
            // for the address, so callers may receive null.
            return collection.GetCookies(uri)[cookieName];
        }


        internal static Cookie[] ToArray(this CookieCollection cookieCollection)
        {
            var cookies = new Cookie[cookieCollection.Count];
            // With zero cookies, the empty array is returned without copying.
            if (cookieCollection.Count > 0)
            {
                cookieCollection.CopyTo(cookies, 0);
            }
            return cookies;
        }
    }
}
