using System;

namespace DALVINOR.MAP.Common
{
    /// <summary>
    /// A refused token request, reported to App Center.
    /// </summary>
    public class AuthorizationException : Exception
    {
        public AuthorizationException(string message) : base(message)
        {
        }
    }
}
