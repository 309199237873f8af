/*
 * Pairs a start and end date with trip-info refresh settings; GetDefault supplies a one-entry
 * fallback list.
 */
using System;
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models
{
    public class DynamicProperty
    {
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public bool EnableTripInfoRefresh { get; set; }

        public int MinimumTripInfoRefreshMinute { get; set; }


        public DynamicProperty() { }
        public static List<DynamicProperty> GetDefault()
        {
            return new List<DynamicProperty>()
            {
                new DynamicProperty()
                {
                    // The default range runs from DateTime.MinValue to one year after GetDefault
                    // is called, so each call yields a later EndDate; refresh is on with a
                    // 120-minute minimum.
                    StartDate = DateTime.MinValue,
                    EndDate = DateTime.UtcNow.AddYears(1),
                    EnableTripInfoRefresh = true,
                    MinimumTripInfoRefreshMinute = 120
                }
            };
        }
    }
}
