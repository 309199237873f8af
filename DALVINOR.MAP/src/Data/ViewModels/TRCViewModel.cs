/*
 * Holds the text for each trip-information panel and fills it from one of two sources: the newest
 * locally stored flight history, or a trip-info request to the flight service. GetTripInfoAsync
 * builds the profile to query and calls the service with a timeout. It then sends the response to
 * FillSingleTripInfoPanel when a panel type is given, or to FillAllTripInfoPanels otherwise. After
 * an error status or an exception it fills the panels with a message instead of data. Crew,
 * weather and hotel text is rewritten so that phone numbers become tel: links. CurrentProfile is
 * cached across calls once loaded, and ReceivedHi5 drives the HI3/HI5 panel title.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.TripInfo;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using FlightService = DALVINOR.MAP.Infrastructure.Services.FlightService;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Instances share one flight service client through a static field, but each keeps its own
    /// panel text, title and CurrentProfile.
    /// </summary>
    internal class TRCViewModel
    {
        /// <summary>
        /// Static, so every instance shares it; it is created on the first GetTripInfoAsync call
        /// and reused from then on.
        /// </summary>
        private static IFlightServices _flightServices;
        private bool _receivedHi5;

        /// <summary>
        /// The getter turns null into an empty string, so readers of the title never see null.
        /// </summary>
        private string _hi3PanelTitleText;

        /// <summary>
        /// True only while GetTripInfoAsync runs; its finally block resets it after a success, an
        /// error status or an exception.
        /// </summary>
        public bool TripInfoRefreshInProgress { get; private set; }

        /// <summary>
        /// Setting this also rewrites the panel title: true gives "HI5" and false gives "HI3".
        /// </summary>
        public bool ReceivedHi5
        {
            get { return _receivedHi5; }
            set
            {
                _receivedHi5 = value;
                Hi3PanelTitleText = value ? "HI5" : "HI3";
            }
        }

        public string Hi3PanelTitleText
        {
            get
            {
                return _hi3PanelTitleText ?? string.Empty;
            }
            set
            {
                if (_hi3PanelTitleText != value)
                {
                    _hi3PanelTitleText = value;
                }
            }
        }

        /// <summary>
        /// Panel texts are plain auto-properties with no change notification; the constructor sets
        /// them to empty strings and the load methods below overwrite them.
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
        public Profile CurrentProfile { get; set; }

        /// <summary>
        /// Loads nothing itself: it only publishes a RenderMessage with Command "RefreshPage" under
        /// the "RefreshTripInfo" key and leaves the refresh to MessagingCenter subscribers.
        /// </summary>
        public ICommand RefreshFlightDataCommand { get; }

        public TRCViewModel()
        {
            // Matches the "HI3/HI5" case label in FillSingleTripInfoPanel; it is replaced by "HI3"
            // or "HI5" as soon as ReceivedHi5 is set.
            Hi3PanelTitleText = "HI3/HI5";
            HI3 = string.Empty;
            HI117 = string.Empty;
            FlightPlan = string.Empty;
            TPS = string.Empty;
            MEL = string.Empty;
            WeatherArrival = string.Empty;
            WeatherDeparture = string.Empty;
            ForecastArrival = string.Empty;
            ForecastDeparture = string.Empty;
            VolcanicAsh = string.Empty;
            CrewInfo = string.Empty;
            StandbyListLoad = string.Empty;
            StandbyListAll = string.Empty;
            StandbyListSpecial = string.Empty;
            StandbyListArmed = string.Empty;
            Hotel = string.Empty;
            RefreshFlightDataCommand = new Command(() =>
            {
                MessagingCenter.Send(new RenderMessage { Command = "RefreshPage" }, "RefreshTripInfo");
            });
        }

        /// <summary>
        /// When history exists, fills every panel from one stored FlightData and returns true; with
        /// an empty history it returns false and leaves the panels unchanged. Null fields become
        /// empty strings, and no tel: links are added on this path.
        /// </summary>
        public async Task<bool> CheckMyFlightHistoryAsync()
        {
            var flightHistoryList = await App.FlightDataRepo.AllAsync();

            //load last history item into TRC
            if (flightHistoryList.Count > 0)
            {
                //list should be loaded with latest being the last item in the list, 
                //need to reverse
                flightHistoryList.Reverse();
                // After the in-place reversal, the first item is the one that was last in the
                // repository's order.
                var flight = flightHistoryList.First();

                //fill TRC with most recent flight history
                HI3 = flight.HI3 ?? string.Empty;
                HI117 = flight.HI117 ?? string.Empty;
                FlightPlan = flight.FlightPlan ?? string.Empty;
                TPS = flight.TPS ?? string.Empty;
                MEL = flight.MEL ?? string.Empty;
                WeatherArrival = flight.WeatherArrival ?? string.Empty;
                WeatherDeparture = flight.WeatherDeparture ?? string.Empty;
                ForecastArrival = flight.ForecastArrival ?? string.Empty;
                ForecastDeparture = flight.ForecastDeparture ?? string.Empty;
                VolcanicAsh = flight.VolcanicAsh ?? string.Empty;
                CrewInfo = flight.CrewInfo ?? string.Empty;
                StandbyListLoad = flight.StandbyListLoad ?? string.Empty;
                StandbyListAll = flight.StandbyListAll ?? string.Empty;
                StandbyListSpecial = flight.StandbyListSpecial ?? string.Empty;
                StandbyListArmed = flight.StandbyListArmed ?? string.Empty;
                Hotel = flight.Hotel ?? string.Empty;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets TripInfo from the Service and either populates a single TripInfo Panel if the type is 
        /// specified or all TripInfo Panels if the type is null or empty.
        /// </summary>
        public async Task<bool> GetTripInfoAsync(string pageName, RenderMessage message, string type = null)
        {
            // Creates the shared client only when no earlier call on any instance has done so.
            _flightServices = _flightServices ?? new FlightService();
            TripInfoRefreshInProgress = true;

            try
            {
                // With no type, the cached or freshly loaded current profile is sent as it is;
                // with a type, it is wrapped in a new Profile together with that type. Either way,
                // RefreshCurrentProfileAsync runs only while CurrentProfile is still null.
                var profile = string.IsNullOrEmpty(type)
                    ?
                    CurrentProfile ?? await RefreshCurrentProfileAsync()
                    :
                    new Profile(type, CurrentProfile ?? await RefreshCurrentProfileAsync());

                // The token source cancels after ConstantNetworkSettings.RequestTimeout; any
                // exception this call throws goes to the catch block below.
                var tripInfoRepsonse = await _flightServices.GetTripInfoAsync(profile, message, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                // Status 30 gives the title "HI5"; every other code, including the error codes
                // checked next, gives "HI3".
                ReceivedHi5 = tripInfoRepsonse.StatusCode == 30;

                // Codes 20 and 40 still fill the panels, but with the response's StatusMessage as
                // the fallback, so fields the response left null show that message; the method
                // then returns false.
                if (tripInfoRepsonse.StatusCode == 20
                    ||
                    tripInfoRepsonse.StatusCode == 40)
                {
                    // TripInfo not loaded, This is an Error
                    if (!string.IsNullOrEmpty(type))
                    {
                        // Single Update
                        FillSingleTripInfoPanel(type, tripInfoRepsonse, tripInfoRepsonse.StatusMessage);
                    }
                    else
                    {
                        // All Updates
                        FillAllTripInfoPanels(tripInfoRepsonse, tripInfoRepsonse.StatusMessage);
                    }

                    return false;
                }

                // On success the fallback is an empty string, so a field the response left null is
                // cleared rather than keeping its old text. Example: with type null and only
                // FlightPlan set, every other panel becomes empty.
                if (!string.IsNullOrEmpty(type))
                {
                    // Single Update
                    FillSingleTripInfoPanel(type, tripInfoRepsonse, string.Empty);
                }
                else
                {
                    // All Updates
                    FillAllTripInfoPanels(tripInfoRepsonse, string.Empty);
                }

                return true;
            }
            catch (Exception e)
            {
                // Exceptions from the profile load, the service call and the panel filling all end
                // here and produce a false result.
                Crashes.TrackError(e);

                ReceivedHi5 = false;

                // type must match a case in FillSingleTripInfoPanel: an unknown type throws in the
                // try block, is tracked above, throws again from the fill below, and leaves this
                // method after the finally block.
                if (!string.IsNullOrEmpty(type))
                {
                    // Single Update
                    var tripInfoResponse = new TripInfoResponse
                    {
                        HI3 = string.Empty,
                        HI117 = string.Empty,
                        FlightPlan = string.Empty,
                        TPS = string.Empty,
                        MEL = string.Empty,
                        WeatherArrival = string.Empty,
                        WeatherDeparture = string.Empty,
                        ForecastArrival = string.Empty,
                        ForecastDeparture = string.Empty,
                        VolcanicAsh = string.Empty,
                        CrewInfo = string.Empty,
                        StandbyListLoad = string.Empty,
                        StandbyListAll = string.Empty,
                        StandbyListSpecial = string.Empty,
                        StandbyListArmed = string.Empty,
                        Hotel = string.Empty,
                        StatusCode = 20,
                        StatusMessage = e.GetInnerExceptionsForDebugOrQa($"An unknown error has occurred while attempting to collect new data for the {type} panel.", "Try again and contact the IT Help Desk if the problem persists.")
                    };

                    // The panel is filled from an empty response, so every field of it falls back
                    // to the status message built above.
                    FillSingleTripInfoPanel(type, new TripInfoResponse(), tripInfoResponse.StatusMessage);
                }
                else
                {
                    // All Updates
                    FillAllTripInfoPanels(new TripInfoResponse(), "An unknown error has occurred while attempting to collect new data.");
                }

                // The panels show the error text, and the busy flag is cleared by finally.
                return false;
            }
            finally
            {
                TripInfoRefreshInProgress = false;
            }
        }

        /// <summary>
        /// Fills only the panel or panels of one type name; any other name throws
        /// ArgumentOutOfRangeException. A field falls back to statusMessage when the response value
        /// is null. For crew, weather and hotel text it also falls back when the value is empty.
        /// </summary>
        public void FillSingleTripInfoPanel(string type, TripInfoResponse response, string statusMessage)
        {
            switch (type)
            {
                // Fills both the HI3 and the HI117 text, matching the combined title set in the
                // constructor.
                case "HI3/HI5":
                    HI3 = response.HI3 ?? statusMessage;
                    HI117 = response.HI117 ?? statusMessage;
                    break;
                case "Flight Plan":
                    FlightPlan = response.FlightPlan ?? statusMessage;
                    break;
                case "Crew Info":
                    // IsNullOrEmpty is used here rather than ??, so empty crew text also shows
                    // statusMessage.
                    if (string.IsNullOrEmpty(response.CrewInfo))
                    {
                        CrewInfo = statusMessage;
                    }
                    else
                    {
                        try
                        {
                            // Replaces each phone-like run with a tel: link whose target and text
                            // are the whole match, group 1. The plus, the leading three or four
                            // digits, the parentheses, the space and the hyphen are optional. So
                            // "555 555-0100" becomes <a href='tel:555 555-0100'>555 555-0100</a>,
                            // while a seven-digit "555-0100" stays plain text.
                            CrewInfo = System.Text.RegularExpressions.Regex.Replace(response.CrewInfo,
                                @"(\+?\(?([0-9]{3,4})?\)?\(?([0-9]{3})\)?[ ]?([0-9]{3})[-]?([0-9]{4}))",
                                @"<a href='tel:$1'>$1</a>",
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                                Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            // On a regex timeout the error is tracked and CrewInfo keeps its
                            // previous value, because the assignment never ran.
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
                    if (string.IsNullOrEmpty(response.WeatherArrival))
                    {
                        WeatherArrival = statusMessage;
                    }
                    else
                    {
                        try
                        {
                            // The weather pattern needs both hyphens: "555-555-0100" becomes a
                            // link, while "5555550100" and "(555) 555-0100" stay plain text.
                            WeatherArrival = System.Text.RegularExpressions.Regex.Replace(response.WeatherArrival,
                                @"(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))",
                                @"<a href='tel:$1'>$1</a>",
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                                Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            // On a timeout WeatherArrival keeps its previous value.
                            Crashes.TrackError(e);
                        }
                    }

                    // Departure is checked separately, so arrival can show data while departure
                    // shows the status message.
                    if (string.IsNullOrEmpty(response.WeatherDeparture))
                    {
                        WeatherDeparture = statusMessage;
                    }
                    else
                    {
                        try
                        {
                            WeatherDeparture = System.Text.RegularExpressions.Regex.Replace(response.WeatherDeparture,
                                @"(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))",
                                @"<a href='tel:$1'>$1</a>",
                                System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                                Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            // On a timeout WeatherDeparture keeps its previous value.
                            Crashes.TrackError(e);
                        }
                    }

                    // Forecast and volcanic ash text gets no links and falls back only on null,
                    // not on empty.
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
                    if (string.IsNullOrEmpty(response.Hotel))
                    {
                        Hotel = statusMessage;
                    }
                    else
                    {
                        try
                        {
                            // Hyphens are optional for hotel numbers: "555-555-0100" and
                            // "5555550100" both become links, but "(555) 555-0100" does not.
                            Hotel = System.Text.RegularExpressions.Regex.Replace(response.Hotel,
                            @"(([0-9]{3})[-]?([0-9]{3})[-]?([0-9]{4}))",
                            @"<a href='tel:$1'>$1</a>",
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                            Constants.RegexTimeout);
                        }
                        catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                        {
                            // On a timeout Hotel keeps its previous value.
                            Crashes.TrackError(e);
                        }
                    }

                    break;
                // Reached for any label not listed, including one that differs only in letter case
                // or spacing, because string switch matching is exact.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), "In TripInfoViewModel.FillSignleTripInfoPanel() - The string 'type' argument passed into this method, is not contained in the list of switch cases.");
            }
        }

        /// <summary>
        /// Loads the profile whose SetCurrentProfile is true, stores it in CurrentProfile and
        /// returns it. If GetAsync yields null, CurrentProfile stays null and the next
        /// GetTripInfoAsync call queries again.
        /// </summary>
        public async Task<Profile> RefreshCurrentProfileAsync()
        {
            return CurrentProfile = await App.ProfileRepo.GetAsync(x => x.SetCurrentProfile);
        }

        /// <summary>
        /// Covers every case of FillSingleTripInfoPanel in one pass, with the same fallback and
        /// link rules; it is used for full refreshes and for the generic exception message.
        /// </summary>
        private void FillAllTripInfoPanels(TripInfoResponse tripInfoRepsonse, string statusMessage)
        {
            // Turns a null message into an empty string, so no panel ends up null when the
            // response field is also null.
            if (statusMessage == null) statusMessage = string.Empty;

            HI3 = tripInfoRepsonse.HI3 ?? statusMessage;
            HI117 = tripInfoRepsonse.HI117 ?? statusMessage;
            FlightPlan = tripInfoRepsonse.FlightPlan ?? statusMessage;
            TPS = tripInfoRepsonse.TPS ?? statusMessage;
            MEL = tripInfoRepsonse.MEL ?? statusMessage;

            if (string.IsNullOrEmpty(tripInfoRepsonse.WeatherArrival))
            {
                WeatherArrival = statusMessage;
            }
            else
            {
                try
                {
                    // Uses the same strict hyphenated pattern as the single-panel Weather case, so
                    // both paths link the same numbers.
                    WeatherArrival = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.WeatherArrival,
                        @"(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))",
                        @"<a href='tel:$1'>$1</a>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                        Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    // On a timeout WeatherArrival keeps its previous value.
                    Crashes.TrackError(e);
                }
            }

            if (string.IsNullOrEmpty(tripInfoRepsonse.WeatherDeparture))
            {
                WeatherDeparture = statusMessage;
            }
            else
            {
                try
                {
                    WeatherDeparture = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.WeatherDeparture,
                        @"(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))",
                        @"<a href='tel:$1'>$1</a>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                        Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    // On a timeout WeatherDeparture keeps its previous value.
                    Crashes.TrackError(e);
                }
            }

            ForecastArrival = tripInfoRepsonse.ForecastArrival ?? statusMessage;
            ForecastDeparture = tripInfoRepsonse.ForecastDeparture ?? statusMessage;
            VolcanicAsh = tripInfoRepsonse.VolcanicAsh ?? statusMessage;

            if (string.IsNullOrEmpty(tripInfoRepsonse.CrewInfo))
            {
                CrewInfo = statusMessage;
            }
            else
            {
                try
                {
                    // Uses the same pattern as the single-panel crew case: optional prefix parts,
                    // and at least ten digits.
                    CrewInfo = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.CrewInfo,
                        @"(\+?\(?([0-9]{3,4})?\)?\(?([0-9]{3})\)?[ ]?([0-9]{3})[-]?([0-9]{4}))",
                        @"<a href='tel:$1'>$1</a>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                        Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    // On a timeout CrewInfo keeps its previous value.
                    Crashes.TrackError(e);
                }
            }

            StandbyListLoad = tripInfoRepsonse.StandbyListLoad ?? statusMessage;
            StandbyListAll = tripInfoRepsonse.StandbyListAll ?? statusMessage;
            StandbyListSpecial = tripInfoRepsonse.StandbyListSpecial ?? statusMessage;
            StandbyListArmed = tripInfoRepsonse.StandbyListArmed ?? statusMessage;

            if (string.IsNullOrEmpty(tripInfoRepsonse.Hotel))
            {
                Hotel = statusMessage;
            }
            else
            {
                try
                {
                    // Uses the same optional-hyphen pattern as the single-panel Hotel case.
                    Hotel = System.Text.RegularExpressions.Regex.Replace(tripInfoRepsonse.Hotel,
                        @"(([0-9]{3})[-]?([0-9]{3})[-]?([0-9]{4}))",
                        @"<a href='tel:$1'>$1</a>",
                        System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline,
                        Constants.RegexTimeout);
                }
                catch (System.Text.RegularExpressions.RegexMatchTimeoutException e)
                {
                    // On a timeout Hotel keeps its previous value.
                    Crashes.TrackError(e);
                }
            }
        }
    }
}
