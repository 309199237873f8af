/*
 * Groups an employee number, device type, app version and OS version with a sequence of tracking
 * events into one analytics record.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models
{
    public class AnalyticsData
    {
        public string EmployeeNumber { get; set; }
        public string DeviceType { get; set; }
        public string AppVersion { get; set; }
        public string OsVersion { get; set; }
        public IEnumerable<TrackingEvent> Events { get; set; }
    }
}
