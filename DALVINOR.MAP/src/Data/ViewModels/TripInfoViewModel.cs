/*
 * Holds the text shown in a set of trip information panels and fills it either from the last
 * stored trip or from a flight service request. GetTripInfoAsync resolves a Profile, calls the
 * service, then routes the response through FillAllTripInfoPanels or FillSingleTripInfoPanel,
 * which fall back to a status message for missing sections and turn phone numbers into tel: links.
 * GetProfileValues then builds each panel's display text from those strings, using
 * CurrentProfile's flags to choose sections. That is why CurrentProfile must be set first, by the
 * caller or by RefreshCurrentProfileAsync. GetProfileValues and FillSingleTripInfoPanel accept the
 * same eight panel keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.TripInfo;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using static System.String;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class TripInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on the first GetTripInfoAsync call and, being static, shared by every instance
        /// afterwards.
        /// </summary>
        private static IFlightServices _flightServices;
        private bool _receivedHi5;
        private string _hi3PanelTitleText;

        public TripInfoViewModel()
        {
            // This is only the starting title; the ReceivedHi5 setter replaces it with "HI5" or
            // "HI3" after the first fetch. Every panel string starts empty, so panels read as
            // blank before any data arrives.
            Hi3PanelTitleText = "HI3/HI5";
            HI3 = Empty;
            HI117 = Empty;
            FlightPlan = Empty;
            TPS = Empty;
            MEL = Empty;
            WeatherArrival = Empty;
            WeatherDeparture = Empty;
            ForecastArrival = Empty;
            ForecastDeparture = Empty;
            VolcanicAsh = Empty;
            CrewInfo = Empty;
            StandbyListLoad = Empty;
            StandbyListAll = Empty;
            StandbyListSpecial = Empty;
            StandbyListArmed = Empty;
            Hotel = Empty;
            // The command only broadcasts a RenderMessage with Command "RefreshPage" on the
            // "RefreshTripInfo" channel; whatever subscribes to that channel performs the refresh.
            RefreshFlightDataCommand = new Command(
                () => { MessagingCenter.Send(new RenderMessage { Command = "RefreshPage" }, "RefreshTripInfo"); });
        }
        
        /// <summary>
        /// True for the whole run of GetTripInfoAsync and reset in its finally block; it raises no
        /// property change, so bindings only see it when they read it.
        /// </summary>
        public bool TripInfoRefreshInProgress { get; private set; }
        /// <summary>
        /// Also drives the panel title: true gives "HI5", false gives "HI3". GetTripInfoAsync sets
        /// it from the response status code, and to false on any exception.
        /// </summary>
        public bool ReceivedHi5
        {
            get => _receivedHi5;
            set
            {
                _receivedHi5 = value;
                Hi3PanelTitleText = value ? "HI5" : "HI3";
            }
        }
        /// <summary>
        /// Change notification fires only when the value actually differs, and the getter turns a
        /// null backing field into an empty string.
        /// </summary>
        public string Hi3PanelTitleText
        {
            get => _hi3PanelTitleText ?? Empty;
            set
            {
                if (_hi3PanelTitleText != value)
                {
                    _hi3PanelTitleText = value;
                    OnPropertyChanged("Hi3PanelTitleText");
                }
            }
        }
        /// <summary>
        /// The panel strings below are plain auto-properties that raise no change notification, so
        /// views must re-read them after a fetch.
        /// </summary>
        public string HI3 { get; set; }
        public string HI117 { get; set; }
        public string FlightPlan { get; set; }
        public string TPS { get; set; }
        public string MEL { get; set; }
        public string WeatherArrival { get; set; }
        public string WeatherDeparture { get; set; }
        public string ForecastArrival { get; set; }
        public string ForecastDeparture { get; set; }
        public string VolcanicAsh { get; set; }
        public string CrewInfo { get; set; }
        public string StandbyListLoad { get; set; }
        public string StandbyListAll { get; set; }
        public string StandbyListSpecial { get; set; }
        public string StandbyListArmed { get; set; }
        public string Hotel { get; set; }
        
        /// <summary>
        /// Supplies the per-section flags read by GetProfileValues, which dereferences it for the
        /// HI3/HI5, Weather and Passenger Load/Info keys, so it must be non-null for those.
        /// </summary>
        public Profile CurrentProfile { get; set; }
        public ICommand RefreshFlightDataCommand { get; }

        /// <summary>
        /// Fills the panels from locally stored trip data. With no rows it returns false and leaves
        /// every property unchanged. Otherwise it copies each section of the chosen trip, turning
        /// null into an empty string, and returns true. Unlike the fetch path, no phone-number
        /// links are added here.
        /// </summary>
        public async Task<bool> CheckMyFlightHistoryAsync()
        {
            var trips = await App.FlightDataRepo.AllAsync();
            if (trips.Count > 0)
            {
                // The entry reached after reversing is the one treated as the most recent trip.
                trips.Reverse();
                var mostRecentTrip = trips.First();

                HI3 = mostRecentTrip.HI3 ?? Empty;
                HI117 = mostRecentTrip.HI117 ?? Empty;
                FlightPlan = mostRecentTrip.FlightPlan ?? Empty;
                TPS = mostRecentTrip.TPS ?? Empty;
                MEL = mostRecentTrip.MEL ?? Empty;
                WeatherArrival = mostRecentTrip.WeatherArrival ?? Empty;
                WeatherDeparture = mostRecentTrip.WeatherDeparture ?? Empty;
                ForecastArrival = mostRecentTrip.ForecastArrival ?? Empty;
                ForecastDeparture = mostRecentTrip.ForecastDeparture ?? Empty;
                VolcanicAsh = mostRecentTrip.VolcanicAsh ?? Empty;
                CrewInfo = mostRecentTrip.CrewInfo ?? Empty;
                StandbyListLoad = mostRecentTrip.StandbyListLoad ?? Empty;
                StandbyListAll = mostRecentTrip.StandbyListAll ?? Empty;
                StandbyListSpecial = mostRecentTrip.StandbyListSpecial ?? Empty;
                StandbyListArmed = mostRecentTrip.StandbyListArmed ?? Empty;
                Hotel = mostRecentTrip.Hotel ?? Empty;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches trip data and fills the panels. A null or empty type refreshes every panel using
        /// CurrentProfile, loaded from the repository if not yet set. A panel key such as "Weather"
        /// builds a Profile from that key and the current profile and refreshes only that panel.
        /// Returns true only on the path that reaches the tracking step; status codes 20 and 40 and
        /// any caught exception return false.
        /// </summary>
        public async Task<bool> GetTripInfoAsync(string pageName, RenderMessage message, string type = null)
        {
            _flightServices = _flightServices ?? new FlightService();
            TripInfoRefreshInProgress = true;
            try
            {
                var currentProfile = string.IsNullOrEmpty(type) ? CurrentProfile ?? await RefreshCurrentProfileAsync():
                                                                  new Profile(type, CurrentProfile ?? await RefreshCurrentProfileAsync());
                // The token cancels the request after ConstantNetworkSettings.RequestTimeout; if
                // the service honors it, the resulting exception is handled by the catch block.
                var response = await _flightServices.GetTripInfoAsync(currentProfile, message, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
                // Only status code 30 sets the title to HI5; every other code, including 20 and
                // 40, sets it to HI3.
                ReceivedHi5 = response.StatusCode == 30;
                // Codes 20 and 40 still fill the panels, but missing sections show the service's
                // StatusMessage instead of staying blank, and no tracking events are recorded.
                if (response.StatusCode == 20 || response.StatusCode == 40)
                {
                    if (!string.IsNullOrEmpty(type))
                    {
                        FillSingleTripInfoPanel(type, response, response.StatusMessage);
                    }
                    else
                    {
                        FillAllTripInfoPanels(response, response.StatusMessage);
                    }
                    return false;
                }
                // For any other code the fallback is empty, so missing sections simply become
                // blank text.
                if (!string.IsNullOrEmpty(type))
                {
                    FillSingleTripInfoPanel(type, response, Empty);
                }
                else
                {
                    FillAllTripInfoPanels(response, Empty);
                }

                // Events come from the profile actually sent, so a single-panel request reports
                // the flags of the Profile built from type.
                var events = GetChangedSwitchList(currentProfile);
                if (events.Count > 0)
                {
                    // This await sits inside the try, so a failure while saving events still falls
                    // into the catch and overwrites the panels just filled with the error text.
                    await TrackingEventHelper.SaveTrackingEventsAsync(pageName, events);
                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                ReceivedHi5 = false;
                // For a single panel every section of the constructed response is null, so each
                // field of that panel receives the third argument below. FillSingleTripInfoPanel
                // does not read StatusMessage.
                if (!string.IsNullOrEmpty(type))
                {
                    var result = new TripInfoResponse
                    {
                        HI3 = null, HI117 = null, FlightPlan = null, TPS = null, MEL = null,
                        WeatherArrival = null, WeatherDeparture = null, ForecastArrival = null,
                        ForecastDeparture = null, VolcanicAsh = null, CrewInfo = null, StandbyListLoad = null,
                        StandbyListAll = null, StandbyListSpecial = null, StandbyListArmed = null, Hotel = null,
                        StatusCode = 20,
                        StatusMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex,
                                            "An unknown error has occurred while attempting to collect new data for the " + type + " panel.",
                                            "Try again and contact the IT Help Desk if the problem persists."),
                    };
                    // If type is not a known panel key, this call throws
                    // ArgumentOutOfRangeException from inside the catch, so the exception reaches
                    // the caller after the finally block clears TripInfoRefreshInProgress.
                    FillSingleTripInfoPanel(type, result, "An unknown error has occurred while attempting to collect new data.");
                }
                else
                {
                    // All panels are refreshed with the generic message as the fallback for
                    // whatever sections the new response leaves null or empty.
                    FillAllTripInfoPanels(new TripInfoResponse(), "An unknown error has occurred while attempting to collect new data.");
                }
                return false;
            }
            finally
            {
                // Runs on success, on a caught failure and when an exception escapes the catch.
                TripInfoRefreshInProgress = false;
            }
        }

        /// <summary>
        /// Builds the text displayed for one panel key. Single-section keys return their string, or
        /// empty when it is null. HI3/HI5, Weather and Passenger Load/Info join only the sections
        /// whose CurrentProfile flag is on, separated by a blank line. Unknown keys throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetProfileValues(string type)
        {
            switch (type)
            {
                case "HI3/HI5":
                    // HI117 is appended after a blank line only when its flag is on and it has
                    // text. For example, HI3 "A" and HI117 "B" give A, a blank line, B; with the
                    // flag off the result is just A.
                    return Format("{0}{1}",
                                   IsNullOrEmpty(HI3) ? Empty : HI3,
                                   CurrentProfile.HI117 && !IsNullOrEmpty(HI117) ? "\n\n" + HI117 : Empty);
                case "Flight Plan":
                    return FlightPlan ?? Empty;
                case "TPS":
                    return TPS ?? Empty;
                case "MEL":
                    return MEL ?? Empty;
                case "Hotel":
                    return Hotel ?? Empty;
                case "Crew Info":
                    return CrewInfo ?? Empty;
                case "Weather":
                    // Sections are added in a fixed order: departure weather, arrival weather,
                    // departure forecast, arrival forecast, volcanic ash. The separator is
                    // inserted only when text has already accumulated. With departure "D" and
                    // arrival "A" both on, the result is D, a blank line, A; with departure off it
                    // is just A. An enabled but empty section that follows existing text leaves a
                    // trailing blank line.
                    var weather = Empty;
                    if (CurrentProfile.WeatherDeparture)
                        weather = WeatherDeparture;
                    if (CurrentProfile.WeatherArrival)
                        weather = Format("{0}" + WeatherArrival, IsNullOrEmpty(weather) ? Empty : weather + "\n\n");
                    if (CurrentProfile.ForecastDeparture)
                        weather = Format("{0}" + ForecastDeparture, IsNullOrEmpty(weather) ? Empty : weather + "\n\n");
                    if (CurrentProfile.ForecastArrival)
                        weather = Format("{0}" + ForecastArrival, IsNullOrEmpty(weather) ? Empty : weather + "\n\n");
                    if (CurrentProfile.VolcanicAsh)
                        weather = Format("{0}" + VolcanicAsh, IsNullOrEmpty(weather) ? Empty : weather + "\n\n");
                    return weather;
                case "Passenger Load/Info":
                    // Same accumulation as Weather, in the order load, all, special, armed.
                    var list = Empty;
                    if (CurrentProfile.StandbyListLoad)
                        list = StandbyListLoad;
                    if (CurrentProfile.StandbyListAll)
                        list = Format("{0}" + StandbyListAll, IsNullOrEmpty(list) ? Empty : list + "\n\n");
                    if (CurrentProfile.StandbyListSpecial)
                        list = Format("{0}" + StandbyListSpecial, IsNullOrEmpty(list) ? Empty : list + "\n\n");
                    if (CurrentProfile.StandbyListArmed)
                        list = Format("{0}" + StandbyListArmed, IsNullOrEmpty(list) ? Empty : list + "\n\n");
                    return list;
                default:
                    throw new ArgumentOutOfRangeException("type", "In TripInfoViewModel.GetProfileValues() - The string 'type' argument passed into the Profile model, is not contained in the list of properties.");
            }
        }
        /// <summary>
        /// Writes the response into the properties of one panel, using statusMessage wherever a
        /// section is missing. Plain sections fall back only on null, so an empty string from the
        /// response is kept. Crew Info, both weather observations and Hotel fall back on null or
        /// empty, and otherwise get their phone numbers wrapped in tel: anchors. statusMessage is
        /// not coalesced here, so a null message can leave properties null.
        /// </summary>
        public void FillSingleTripInfoPanel(string type, TripInfoResponse response, string statusMessage)
        {
            switch (type)
            {
                case "HI3/HI5":
                    HI3 = response.HI3 ?? statusMessage;
                    HI117 = response.HI117 ?? statusMessage;
                    break;
                case "Flight Plan":
                    FlightPlan = response.FlightPlan ?? statusMessage;
                    break;
                case "Crew Info":
                    if (IsNullOrEmpty(response.CrewInfo))
                        CrewInfo = statusMessage;
                    else
                    {
                        try
                        {
                            // Matches an optional plus sign and an optional 3 or 4 digit prefix in
                            // optional parentheses, then 3, 3 and 4 digits with an optional space
                            // and dash. The whole match becomes both link target and link text, so
                            // "(555) 123-4567" becomes an anchor to tel:(555) 123-4567 showing the
                            // same text.
                            CrewInfo = System.Text.RegularExpressions.Regex.Replace(response.CrewInfo, "(\\+?\\(?([0-9]{3,4})?\\)?\\(?([0-9]{3})\\)?[ ]?([0-9]{3})[-]?([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            // On a timeout the error is recorded and CrewInfo keeps whatever value
                            // it had before this call.
                            Crashes.TrackError(e);
                        }
                    }
                    break;
                case "TPS":
                    TPS = response.TPS ?? statusMessage;
                    break;
                case "MEL":
                    MEL = response.MEL ?? statusMessage;
                    break;
                case "Weather":
                    if (IsNullOrEmpty(response.WeatherArrival))
                        WeatherArrival = statusMessage;
                    else
                    {
                        try
                        {
                            // This pattern requires both dashes, so 555-123-4567 becomes a link
                            // but 5551234567 stays plain text.
                            WeatherArrival = System.Text.RegularExpressions.Regex.Replace(response.WeatherArrival, "(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    if (IsNullOrEmpty(response.WeatherDeparture))
                        WeatherDeparture = statusMessage;
                    else
                    {
                        try
                        {
                            WeatherDeparture = System.Text.RegularExpressions.Regex.Replace(response.WeatherDeparture, "(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    // Forecasts and volcanic ash get no link processing.
                    ForecastArrival = response.ForecastArrival ?? statusMessage;
                    ForecastDeparture = response.ForecastDeparture ?? statusMessage;
                    VolcanicAsh = response.VolcanicAsh ?? statusMessage;
                    break;
                case "Passenger Load/Info":
                    StandbyListLoad = response.StandbyListLoad ?? statusMessage;
                    StandbyListAll = response.StandbyListAll ?? statusMessage;
                    StandbyListSpecial = response.StandbyListSpecial ?? statusMessage;
                    StandbyListArmed = response.StandbyListArmed ?? statusMessage;
                    break;
                case "Hotel":
                    if (IsNullOrEmpty(response.Hotel))
                        Hotel = statusMessage;
                    else
                    {
                        try
                        {
                            // Here the dashes are optional, so both 555-123-4567 and 5551234567
                            // are linked, as is any run of ten digits.
                            Hotel = System.Text.RegularExpressions.Regex.Replace(response.Hotel, "(([0-9]{3})[-]?([0-9]{3})[-]?([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            Crashes.TrackError(e);
                        }
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type", "In TripInfoViewModel.FillSignleTripInfoPanel() - The string 'type' argument passed into this method, is not contained in the list of switch cases.");
            }
        }
        /// <summary>
        /// Loads the profile whose SetCurrentProfile flag is true, caches it in CurrentProfile and
        /// returns it; each call queries the repository again.
        /// </summary>
        public async Task<Profile> RefreshCurrentProfileAsync()
        {
            var profile = await App.ProfileRepo.GetAsync(x => x.SetCurrentProfile);
            return CurrentProfile = profile;
        }
        /// <summary>
        /// Applies the same per-section rules as FillSingleTripInfoPanel to every panel at once. A
        /// null statusMessage is first turned into an empty string, so the fallbacks here never
        /// assign null.
        /// </summary>
        private void FillAllTripInfoPanels(TripInfoResponse tripInfoRepsonse, string statusMessage)
        {
            statusMessage = statusMessage ?? Empty;
            HI3 = tripInfoRepsonse.HI3 ?? statusMessage;
            HI117 = tripInfoRepsonse.HI117 ?? statusMessage;
            FlightPlan = tripInfoRepsonse.FlightPlan ?? statusMessage;
            TPS = tripInfoRepsonse.TPS ?? statusMessage;
            MEL = tripInfoRepsonse.MEL ?? statusMessage;
            if (IsNullOrEmpty(tripInfoRepsonse.WeatherArrival))
                WeatherArrival = statusMessage;
            else
            {
                try
                {
                    // As in the single-panel method, a regex timeout is recorded and leaves the
                    // property's previous value in place.
                    WeatherArrival = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.WeatherArrival, "(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    Crashes.TrackError(e);
                }
            }

            if (IsNullOrEmpty(tripInfoRepsonse.WeatherDeparture))
                WeatherDeparture = statusMessage;
            else
            {
                try
                {
                    WeatherDeparture = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.WeatherDeparture, "(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    Crashes.TrackError(e);
                }
            }

            ForecastArrival = tripInfoRepsonse.ForecastArrival ?? statusMessage;
            ForecastDeparture = tripInfoRepsonse.ForecastDeparture ?? statusMessage;
            VolcanicAsh = tripInfoRepsonse.VolcanicAsh ?? statusMessage;
            if (IsNullOrEmpty(tripInfoRepsonse.CrewInfo))
                CrewInfo = statusMessage;
            else
            {
                try
                {
                    CrewInfo = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.CrewInfo, "(\\+?\\(?([0-9]{3,4})?\\)?\\(?([0-9]{3})\\)?[ ]?([0-9]{3})[-]?([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    Crashes.TrackError(e);
                }
            }

            StandbyListLoad = tripInfoRepsonse.StandbyListLoad ?? statusMessage;
            StandbyListAll = tripInfoRepsonse.StandbyListAll ?? statusMessage;
            StandbyListSpecial = tripInfoRepsonse.StandbyListSpecial ?? statusMessage;
            StandbyListArmed = tripInfoRepsonse.StandbyListArmed ?? statusMessage;
            if (IsNullOrEmpty(tripInfoRepsonse.Hotel))
                Hotel = statusMessage;
            else
            {
                try
                {
                    Hotel = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.Hotel, "(([0-9]{3})[-]?([0-9]{3})[-]?([0-9]{4}))", "<a href='tel:$1'>$1</a>", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline, Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    Crashes.TrackError(e);
                }
            }
        }

        /// <summary>
        /// Adds one event for each profile flag that is on, mapping HI117 to Switch_1 through Hotel
        /// to Switch_15 in the order checked; HI3 has no switch. Entries are added only for true
        /// flags, so every entry's second element is SwitchOn. For example, only TPS and Hotel on
        /// gives [Switch_3, SwitchOn] and [Switch_15, SwitchOn]. All off gives an empty list, which
        /// GetTripInfoAsync does not save.
        /// </summary>
        private static List<string[]> GetChangedSwitchList(Profile currentProfile)
        {
            var events = new List<string[]>();
            if (currentProfile.HI117)
                events.Add(new[] { "Switch_1", currentProfile.HI117 ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.FlightPlan)
                events.Add(new[] { "Switch_2", currentProfile.FlightPlan ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.TPS)
                events.Add(new[] { "Switch_3", currentProfile.TPS ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.MEL)
                events.Add(new[] { "Switch_4", currentProfile.MEL ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.WeatherArrival)
                events.Add(new[] { "Switch_5", currentProfile.WeatherArrival ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.WeatherDeparture)
                events.Add(new[] { "Switch_6", currentProfile.WeatherDeparture ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.ForecastArrival)
                events.Add(new[] { "Switch_7", currentProfile.ForecastArrival ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.ForecastDeparture)
                events.Add(new[] { "Switch_8", currentProfile.ForecastDeparture ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.VolcanicAsh)
                events.Add(new[] { "Switch_9", currentProfile.VolcanicAsh ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.CrewInfo)
                events.Add(new[] { "Switch_10", currentProfile.CrewInfo ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.StandbyListLoad)
                events.Add(new[] { "Switch_11", currentProfile.StandbyListLoad ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.StandbyListAll)
                events.Add(new[] { "Switch_12", currentProfile.StandbyListAll ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.StandbyListSpecial)
                events.Add(new[] { "Switch_13", currentProfile.StandbyListSpecial ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.StandbyListArmed)
                events.Add(new[] { "Switch_14", currentProfile.StandbyListArmed ? "SwitchOn" : "SwitchOff" });
            if (currentProfile.Hotel)
                events.Add(new[] { "Switch_15", currentProfile.Hotel ? "SwitchOn" : "SwitchOff" });

            return events;
        }
    }
}
