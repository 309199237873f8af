// Stand-in for Microsoft.AppCenter.Analytics' Analytics class: a tracked event is written to the device's log.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
            AppCenter.Log($"TrackEvent: {name}{props}");
        }
    }
}
