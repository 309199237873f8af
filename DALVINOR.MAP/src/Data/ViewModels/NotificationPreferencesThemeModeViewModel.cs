/*
 * Keeps the app's light, dark or automatic theme in step with two check boxes and a mode command.
 * Each change is applied to Application.Current.UserAppTheme and saved through the notification
 * preferences repository. IsDarkModeSelected leads: its setter rewrites both check box fields,
 * raises their change events, applies the theme and saves. The other setters act by assigning
 * IsDarkModeSelected, so one tap can apply and save the theme more than once.
 */
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Pages;
using System;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationPreferencesThemeModeViewModel : ObservableObject
    {
        private NotificationPreferences _preferences;

        private bool _isDarkModeSelected;
        private bool _isAutomaticMode;

        private bool _darkModeCheckBoxChecked;
        private bool _lightModeCheckBoxChecked;


        //------------------------------------------------
        //Constructor - set values for selected
        //------------------------------------------------
        public NotificationPreferencesThemeModeViewModel()
        {
            // Stored preferences are read only here; later changes are written by
            // UpdatNotificationPreferences, not read back.
            _preferences = App.NotificationPreferencesRepo.Get();

            // Unspecified means automatic mode, where the IsAutomaticMode setter picks dark or
            // light from the system's RequestedTheme. Any other stored value, for example Dark,
            // leaves automatic off and is applied and saved again.
            if (_preferences.AppTheme == OSAppTheme.Unspecified)
            {
                IsAutomaticMode = true;
            }
            else
            {
                IsDarkModeSelected = _preferences.AppTheme == OSAppTheme.Dark;
            }
        }

        //------------------------------------------------
        //Properties
        //------------------------------------------------
        public bool DarkModeCheckBoxChecked
        {
            get => _darkModeCheckBoxChecked;
            set
            {
                _darkModeCheckBoxChecked = value;

                if (value)
                {
                    _lightModeCheckBoxChecked = false;
                    // Checking dark while light is active first leaves automatic mode, which
                    // applies and saves Light, then selects dark. If dark is already active, only
                    // change events are raised so the view redraws both boxes.
                    if (!IsDarkModeSelected)
                    {
                        IsAutomaticMode = false;
                        IsDarkModeSelected = true;
                    }
                    else
                    {
                        OnPropertyChanged(nameof(LightModeCheckBoxChecked));
                        OnPropertyChanged(nameof(DarkModeCheckBoxChecked));
                    }
                }
                else
                {
                    //Checks to make sure one of the check boxes is selected always
                    if (!LightModeCheckBoxChecked)
                    {
                        // Unchecking the only checked box never switches mode. It sets back the
                        // box that matches IsDarkModeSelected, so unchecking dark while dark is
                        // active returns it to true.
                        if (IsDarkModeSelected)
                        {
                            DarkModeCheckBoxChecked = true;
                        }
                        else
                        {
                            LightModeCheckBoxChecked = true;
                        }
                    }
                }
            }
        }

        public bool LightModeCheckBoxChecked
        {
            get => _lightModeCheckBoxChecked;
            set
            {
                _lightModeCheckBoxChecked = value;

                if (value)
                {
                    _darkModeCheckBoxChecked = false;

                    if (IsDarkModeSelected)
                    {
                        IsAutomaticMode = false;
                        IsDarkModeSelected = false;
                    }
                    else
                    {
                        OnPropertyChanged(nameof(DarkModeCheckBoxChecked));
                        OnPropertyChanged(nameof(LightModeCheckBoxChecked));
                    }
                }
                else
                {
                    //Checks to make sure one of the check boxes is selected always
                    if (!DarkModeCheckBoxChecked)
                    {
                        if (IsDarkModeSelected)
                        {
                            DarkModeCheckBoxChecked = true;
                        }
                        else
                        {
                            LightModeCheckBoxChecked = true;
                        }
                    }
                }
            }
        }

        public bool IsDarkModeSelected
        {
            get => _isDarkModeSelected;
            set
            {
                // The lines after SetProperty run even when the value is unchanged, so every
                // assignment reapplies and saves the theme.
                SetProperty(ref _isDarkModeSelected, value);

                _darkModeCheckBoxChecked = value;
                _lightModeCheckBoxChecked = !value;
                OnPropertyChanged(nameof(DarkModeCheckBoxChecked));
                OnPropertyChanged(nameof(LightModeCheckBoxChecked));

                // In automatic mode the app theme stays Unspecified whatever value is assigned.
                Application.Current.UserAppTheme = IsAutomaticMode ? OSAppTheme.Unspecified : (IsDarkModeSelected ? OSAppTheme.Dark : OSAppTheme.Light);

                UpdatNotificationPreferences();
            }
        }

        public bool IsAutomaticMode
        {
            get => _isAutomaticMode;
            set
            {
                SetProperty(ref _isAutomaticMode, value);

                // Turning automatic on follows the system theme, and saving happens inside
                // IsDarkModeSelected. Turning it off fixes the theme to the current choice and
                // saves it here.
                if (IsAutomaticMode)
                {
                    Application.Current.UserAppTheme = OSAppTheme.Unspecified;
                    IsDarkModeSelected = Application.Current.RequestedTheme == OSAppTheme.Dark;
                }
                else
                {
                    Application.Current.UserAppTheme = IsDarkModeSelected ? OSAppTheme.Dark : OSAppTheme.Light;
                    UpdatNotificationPreferences();
                }
            }
        }

        /// <summary>
        /// Saves Application.Current.UserAppTheme rather than this view model's fields, so callers
        /// must set the app theme first. Callers don't wait for the save.
        /// </summary>
        private async void UpdatNotificationPreferences()
        {
            await App.NotificationPreferencesRepo.UpdateAsync(Preferences =>
            {
                Preferences.AppTheme = Application.Current.UserAppTheme;
            });
        }

        //------------------------------------------------
        //Commands
        //------------------------------------------------
        public Command ModeSelectedCommand => new Command(mode =>
        {
            // Only a string parameter is handled: "DarkMode" means dark and any other string means
            // light.
            if (mode is string modeString)
            {
                //True = "darkmode" selected or false = "lightmode" selected
                var tempMode = modeString == "DarkMode" ? true : false;
                // Automatic mode is left only when the tapped mode differs from the current one.
                // For example, with automatic on and a dark system, "DarkMode" keeps Unspecified,
                // while "LightMode" turns automatic off and saves Light.
                if (tempMode != IsDarkModeSelected)
                {
                    IsAutomaticMode = false;
                }
                IsDarkModeSelected = tempMode;
            }
        });

    }
}
