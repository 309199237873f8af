/*
 * Keeps an observable list of flight profiles and the one marked as current, loading both from
 * App.ProfileRepo. In storage, a profile is current when its SetCurrentProfile flag is true, and
 * CurrentProfile mirrors that profile in memory. GetFlightProfilesAsync seeds and stores an
 * all-enabled default profile when the repository returns none. SaveAsCurrentProfileAsync moves
 * the flag from the stored current profile to the chosen one. The two refresh methods reload the
 * list or the current profile separately.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DALVINOR.MAP.Data.Models;
using System.Linq;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class FlightProfileListViewModel : ViewModelBase
    {
        ObservableCollection<Profile> _flightProfiles;
        /// <summary>
        /// Replacing the collection raises change events so that bindings pick up the new instance
        /// rather than watching the old one.
        /// </summary>
        public ObservableCollection<Profile> FlightProfiles
        {
            get
            {
                // Created on first read, so callers such as the Add in GetFlightProfilesAsync can
                // use the list before anything has been assigned.
                if (_flightProfiles is null)
                    _flightProfiles = new ObservableCollection<Profile>();

                return _flightProfiles;
            }
            set
            {
                if (_flightProfiles != value)
                {
                    _flightProfiles = value;
                    OnPropertyChanged(nameof(FlightProfiles));
                    OnPropertyChanged(nameof(CurrentProfileName));
                }
            }
        }

        Profile _currentProfile;
        public Profile CurrentProfile
        {
            get { return _currentProfile; }
            set
            {
                if (_currentProfile != value)
                {
                    _currentProfile = value;
                    OnPropertyChanged(nameof(CurrentProfile));
                    OnPropertyChanged(nameof(CurrentProfileName));
                }
            }
        }
        /// <summary>
        /// Gives bindings an empty string rather than null while no profile is current.
        /// </summary>
        public string CurrentProfileName => _currentProfile?.Name ?? string.Empty;

        public FlightProfileListViewModel()
        {

        }

        public async Task GetFlightProfilesAsync()
        {
            var profiles = await App.ProfileRepo.AllAsync();
            // On a first run the repository holds no profiles, so a default is built with every
            // option on and already flagged as current.
            if (profiles.IsNullOrEmpty())
            {
                Profile profile = new Profile
                {
                    Name = "Default Profile",
                    HI3 = true,
                    FlightPlan = true,
                    TPS = true,
                    MEL = true,
                    WeatherArrival = true,
                    WeatherDeparture = true,
                    ForecastArrival = true,
                    ForecastDeparture = true,
                    VolcanicAsh = true,
                    CrewInfo = true,
                    StandbyListLoad = true,
                    StandbyListAll = true,
                    StandbyListSpecial = true,
                    StandbyListArmed = true,
                    Hotel = true,
                    SetCurrentProfile = true,
                };

                // The default is shown in memory before the insert, so the label and list fill
                // without waiting on storage.
                CurrentProfile = profile;
                FlightProfiles.Add(profile);

                await App.ProfileRepo.ExecuteSafeAsync(async () =>
                {
                    var retVal = await App.ProfileRepo.InsertAsync(profile);
                    return retVal;
                }, nameof(GetFlightProfilesAsync));
            }
            else
            {
                var list = await App.ProfileRepo.AllAsync();
                FlightProfiles = new ObservableCollection<Profile>(list);

                // Reads the current profile from the stored flag rather than keeping the previous
                // in-memory value, so the label follows storage.
                var current = await App.ProfileRepo.GetAsync(profile => profile.SetCurrentProfile);
                CurrentProfile = current;
            }
        }

        public async Task SaveAsCurrentProfileAsync(Profile profileToSave)
        {
            // The old flag is cleared before the new one is set; if profileToSave is that same
            // stored profile, the second update leaves its flag true.
            Profile currentProfile = await App.ProfileRepo.GetAsync(x => x.SetCurrentProfile);
            if (currentProfile != null)
            {
                currentProfile.SetCurrentProfile = false;
                await App.ProfileRepo.ExecuteSafeAsync(async () =>
                {
                    var retVal2 = await App.ProfileRepo.UpdateAsync(currentProfile);
                    return retVal2;
                }, nameof(SaveAsCurrentProfileAsync));
            }

            profileToSave.SetCurrentProfile = true;
            await App.ProfileRepo.ExecuteSafeAsync(async () =>
            {
                var retVal2 = await App.ProfileRepo.UpdateAsync(profileToSave);
                return retVal2;
            }, nameof(SaveAsCurrentProfileAsync));

            // Set only after both updates, so the bound label changes once the flag is moved.
            CurrentProfile = profileToSave;
        }

        public async Task RefreshProfileListAsync()
        {
            // Builds a new collection instead of changing the old one, and relies on the
            // FlightProfiles setter to notify bindings.
            var list = await App.ProfileRepo.AllAsync();
            FlightProfiles = new ObservableCollection<Profile>(list);
        }

        public async Task RefreshCurrentProfileLabelAsync()
        {
            var current = await App.ProfileRepo.GetAsync(profile => profile.SetCurrentProfile);
            CurrentProfile = current;
        }

    }
}
