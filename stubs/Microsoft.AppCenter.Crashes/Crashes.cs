// Stand-in for Microsoft.AppCenter.Crashes' Crashes class: a tracked error is written to the device's log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            AppCenter.Log($"TrackError: {exception?.GetType().Name}: {exception?.Message}{props}");
        }
    }
}
