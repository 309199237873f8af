/*
 * Trip-info result: a status code and message, one nullable string for each request flag under the
 * same sixteen names, and a list of layovers. The field order differs from the request's, so match
 * items by name, not by position.
 */
using System.Collections.Generic;

namespace DALVINOR.MAP.Data.Models.TripInfo
{
    public class TripInfoResponse
    {
      public int StatusCode { get; set; }
      public string? StatusMessage { get; set; }

      public string? HI3 { get; set; }
      public string? HI117 { get; set; }
      public string? FlightPlan { get; set; }
      public string? TPS { get; set; }
      public string? MEL { get; set; }
      public string? WeatherArrival { get; set; }
      public string? WeatherDeparture { get; set; }
      public string? ForecastArrival { get; set; }
      public string? ForecastDeparture { get; set; }
      public string? VolcanicAsh { get; set; }
      public string? CrewInfo { get; set; }
      public string? StandbyListLoad { get; set; }
      public string? StandbyListAll { get; set; }
      public string? StandbyListSpecial { get; set; }
      public string? StandbyListArmed { get; set; }
      public string? Hotel { get; set; }
      /// <summary>
      /// This list is nullable; each entry holds one layover's hotel and departure details.
      /// </summary>
      public List<TripInfoHotelTransSurveyResponse>? Layovers { get; set; }
    }
}
