using System;

namespace DALVINOR.MAP.Common
{
    /// <summary>
    /// The clock that token expiry is measured against; replaceable so expiry can be tried
    /// without waiting.
    /// </summary>
    public static class SystemTime
    {
        public static Func<DateTime> Now { get; set; } = () => DateTime.Now;
    }
}
