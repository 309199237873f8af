/*
 * Edits one stored or new flight profile through bindable properties that mirror every change
 * straight into the wrapped Profile. Saving and deleting keep a single current profile, with the
 * profile of Id 1 acting as the fallback. Each setter writes its field, copies the value into
 * _profile and raises a change notice, but only when the value actually differs. The constructor
 * either builds a fresh all-enabled profile or adopts the passed one and fills the fields from it.
 * CanSaveProfile should be read before ValidationErrors, because only that getter fills it.
 * SaveProfileAsync first repairs the current flag on other profiles, then updates or inserts this
 * one.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class FlightProfileDetailsPageViewModel: ViewModelBase
    {
        /// <summary>
        /// Shared with the caller when a profile is passed in, so every change made through the
        /// setters also changes the caller's object before any save.
        /// </summary>
        private readonly Profile _profile;

        #region Properties
        private string _name;
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Unchanged values skip both the copy into _profile and the notice; this pattern
                // repeats in every setter below.
                if (_name != value)
                {
                    _name = value;
                    _profile.Name = _name;
                    OnPropertyChanged();
                }
            }
        }

        private bool _hi3;
        public bool HI3
        {
            get { return _hi3; }
            set
            {
                if (_hi3 != value)
                {
                    _hi3 = value;
                    _profile.HI3 = _hi3;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _hi117;
        public bool HI117
        {
            get { return _hi117; }
            set
            {
                if (_hi117 != value)
                {
                    _hi117 = value;
                    _profile.HI117 = _hi117;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _flightPlan;
        public bool FlightPlan
        {
            get { return _flightPlan; }
            set
            {
                if (_flightPlan != value)
                {
                    _flightPlan = value;
                    _profile.FlightPlan = _flightPlan;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _tps;
        public bool TPS
        {
            get { return _tps; }
            set
            {
                if (_tps != value)
                {
                    _tps = value;
                    _profile.TPS = _tps;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _mel;
        public bool MEL
        {
            get { return _mel; }
            set
            {
                if (_mel != value)
                {
                    _mel = value;
                    _profile.MEL = _mel;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _weatherArrival;
        public bool WeatherArrival
        {
            get { return _weatherArrival; }
            set
            {
                if (_weatherArrival != value)
                {
                    _weatherArrival = value;
                    _profile.WeatherArrival = _weatherArrival;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _weatherDeparture;
        public bool WeatherDeparture
        {
            get { return _weatherDeparture; }
            set
            {
                if (_weatherDeparture != value)
                {
                    _weatherDeparture = value;
                    _profile.WeatherDeparture = _weatherDeparture;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _forecastArrival;
        public bool ForecastArrival
        {
            get { return _forecastArrival; }
            set
            {
                if (_forecastArrival != value)
                {
                    _forecastArrival = value;
                    _profile.ForecastArrival = _forecastArrival;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _forecastDeparture;
        public bool ForecastDeparture
        {
            get { return _forecastDeparture; }
            set
            {
                if (_forecastDeparture != value)
                {
                    _forecastDeparture = value;
                    _profile.ForecastDeparture = _forecastDeparture;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _volcanicAsh;
        public bool VolcanicAsh
        {
            get { return _volcanicAsh; }
            set
            {
                if (_volcanicAsh != value) {
                    _volcanicAsh = value;
                    _profile.VolcanicAsh = _volcanicAsh;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _crewInfo;
        public bool CrewInfo
        {
            get { return _crewInfo; }
            set
            {
                if (_crewInfo != value)
                {
                    _crewInfo = value;
                    _profile.CrewInfo = _crewInfo;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _standbyListLoad;
        public bool StandbyListLoad
        {
            get { return _standbyListLoad; }
            set
            {
                if (_standbyListLoad != value)
                {
                    _standbyListLoad = value;
                    _profile.StandbyListLoad = _standbyListLoad;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _standbyListAll;
        public bool StandbyListAll
        {
            get { return _standbyListAll; }
            set
            {
                if (_standbyListAll != value)
                {
                    _standbyListAll = value;
                    _profile.StandbyListAll = _standbyListAll;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _standbyListSpecial;
        public bool StandbyListSpecial
        {
            get { return _standbyListSpecial; }
            set
            {
                if (_standbyListSpecial != value)
                {
                    _standbyListSpecial = value;
                    _profile.StandbyListSpecial = _standbyListSpecial;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _standbyListArmed;
        public bool StandbyListArmed
        {
            get { return _standbyListArmed; }
            set
            {
                if (_standbyListArmed != value)
                {
                    _standbyListArmed = value;
                    _profile.StandbyListArmed = _standbyListArmed;
                    OnPropertyChanged();
                }
                
            }
        }

        private bool _hotel;
        public bool Hotel
        {
            get { return _hotel; }
            set
            {
                if (_hotel != value)
                {
                    _hotel = value;
                    _profile.Hotel = _hotel;
                    OnPropertyChanged();
                }
                
            }
        }

        /// <summary>
        /// Only changes the flag on this profile; moving the flag off other profiles happens in
        /// SaveProfileAsync.
        /// </summary>
        private bool _setCurrentProfile;
        public bool SetCurrentProfile
        {
            get { return _setCurrentProfile; }
            set
            {
                if (_setCurrentProfile != value)
                {
                    _setCurrentProfile = value;
                    _profile.SetCurrentProfile = _setCurrentProfile;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Has no change notice and is filled only as a side effect of reading CanSaveProfile.
        /// </summary>
        public string ValidationErrors { get; private set; }

        public bool CanSaveProfile
        {
            get
            {
                // Cleared on every read, so stale messages never remain after the name is fixed.
                ValidationErrors = string.Empty;

                if (string.IsNullOrEmpty(Name))
                {
                    ValidationErrors = "Please give your profile a name.";
                }

                // Only an empty or null name fails; a name of just spaces passes, e.g. "  " gives
                // true and leaves ValidationErrors empty.
                return string.IsNullOrEmpty(ValidationErrors);
            }
           
        }
        #endregion

        public FlightProfileDetailsPageViewModel(Profile passedProfile)
        {
            // Null means a new profile: Id is left at its default, so SaveProfileAsync later takes
            // the insert path.
            if (passedProfile == null)
            {
                _profile = new Profile()
                {
                    Name = string.Empty,
                    HI3 = true,
                    HI117 = true,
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
                    SetCurrentProfile = false
                };
                // The backing fields start as null or false, so these assignments pass the change
                // checks and write the same defaults into _profile again and raise notices. The
                // false assignment for SetCurrentProfile below matches the field and does nothing.
                Name = string.Empty;
                HI3 = true;
                HI117 = true;
                FlightPlan = true;
                TPS = true;
                MEL = true;
                WeatherArrival = true;
                WeatherDeparture = true;
                ForecastArrival = true;
                ForecastDeparture = true;
                VolcanicAsh = true;
                CrewInfo = true;
                StandbyListLoad = true;
                StandbyListAll = true;
                StandbyListSpecial = true;
                StandbyListArmed = true;
                Hotel = true;
                SetCurrentProfile = false;
            }
            else
            {
                // Fields are copied from the passed profile through the setters; each value that
                // differs from the field default is written back unchanged into the same object.
                _profile = passedProfile;
                Name = passedProfile.Name;
                HI3 = passedProfile.HI3;
                HI117 = passedProfile.HI117;
                FlightPlan = passedProfile.FlightPlan;
                TPS = passedProfile.TPS;
                MEL = passedProfile.MEL;
                WeatherArrival = passedProfile.WeatherArrival;
                WeatherDeparture = passedProfile.WeatherDeparture;
                ForecastArrival = passedProfile.ForecastArrival;
                ForecastDeparture = passedProfile.ForecastDeparture;
                VolcanicAsh = passedProfile.VolcanicAsh;
                CrewInfo = passedProfile.CrewInfo;
                StandbyListLoad = passedProfile.StandbyListLoad;
                StandbyListAll = passedProfile.StandbyListAll;
                StandbyListSpecial = passedProfile.StandbyListSpecial;
                StandbyListArmed = passedProfile.StandbyListArmed;
                Hotel = passedProfile.Hotel;
                SetCurrentProfile = passedProfile.SetCurrentProfile;
            }
        }

        public async Task SaveProfileAsync()
        {
            // Looks up whichever stored profile carries the current flag; null means none does,
            // and then only this profile's own save follows.
            var currentProfile = await App.ProfileRepo.GetAsync(x => x.SetCurrentProfile == true);
            if (currentProfile != null)
            {
                // Example: editing profile 5 with the flag on while profile 3 is current clears
                // profile 3's flag, and then profile 5 is saved with it set.
                if (SetCurrentProfile)
                {
                    //another profile is current set currentprofile false
                    if (currentProfile.Id != _profile.Id)
                    {
                        currentProfile.SetCurrentProfile = false;
                        await App.ProfileRepo.ExecuteSafeAsync(async () =>
                        {
                            return await App.ProfileRepo.UpdateAsync(currentProfile);
                        });
                    }
                }
                else
                {
                    //this profile is current but is set to not current so put default profile to current
                    if (currentProfile.Id == _profile.Id)
                    {
                        // This assumes the profile with Id 1 exists, because the result is used
                        // without a null check. If Id 1 is the profile being edited, it stays
                        // current.
                        var defaultProfile = _profile.Id == 1 ? _profile : await App.ProfileRepo.GetAsync(1);
                        defaultProfile.SetCurrentProfile = true;
                        await App.ProfileRepo.ExecuteSafeAsync(async () =>
                        {
                            return await App.ProfileRepo.UpdateAsync(defaultProfile);
                        });
                    }
                }
            }

            // A positive Id means the profile is already stored, so it is updated; a new profile
            // from the null-argument constructor is inserted instead.
            if (_profile.Id > 0)
            {
                await App.ProfileRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.ProfileRepo.UpdateAsync(_profile);
                });
            }
            else
            {
                await App.ProfileRepo.ExecuteSafeAsync(async () =>
                {
                    return await App.ProfileRepo.InsertAsync(_profile);
                });
            }
        }

        /// <summary>
        /// Removes this profile from the repository, except for the profile of Id 1, which is kept.
        /// </summary>
        public async Task DeleteProfileAsync()
        {
            //Default Profile cannot be deleted
            if (_profile.Id == 1)
            {
                return;
            }
            
            //If this profile is set, default is set to current
            if (_profile.SetCurrentProfile)
            {
                // When profile 1 is missing, the current flag is not moved and the deleted profile
                // leaves no current profile.
                var currentProfile = await App.ProfileRepo.GetAsync(1);
                if (currentProfile != null)
                {
                    currentProfile.SetCurrentProfile = true;
                    await App.ProfileRepo.ExecuteSafeAsync(async () =>
                    {
                        return await App.ProfileRepo.UpdateAsync(currentProfile);
                    });
                }
            }

            // _profile.SetCurrentProfile reflects unsaved toggles made through this view model,
            // since every setter mirrors into it, so an unsaved toggle decides whether profile 1
            // is made current here.
            await App.ProfileRepo.DeleteAsync(_profile);
        }
    }
}
