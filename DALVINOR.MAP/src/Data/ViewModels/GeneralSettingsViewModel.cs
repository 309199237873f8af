/*
 * Backs a settings screen that loads notification toggles and general app options from two
 * singleton repositories, edits them through bindable properties and saves them back.
 * GetGeneralSettingsAsync fills each property and copies it into a matching public Original field.
 * Those copies are the rollback point that failure paths restore, which raises property changes so
 * bound controls flip back. SaveSettingsAsync runs SaveNotificationSettingsAsync, which reads
 * stored hub registrations and the employee number, sets up location, registers emergency,
 * control, remote and user in turn, then registers or unregisters broadcast before writing the
 * toggles locally. It then runs SaveGeneralSettingsAsync, which writes only when a value differs
 * from its Original copy. ResetIconOrderAsync stands apart: it rewrites the click-count table with
 * two fixed rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Core;
using DALVINOR.MAP.Core.Notifications;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using GeolocatorLocator = Plugin.Geolocator.CrossGeolocator;
using GeolocatorLocatorAbstractions = Plugin.Geolocator.Abstractions;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Each setting exists twice: a bound property and an Original snapshot. Loading must come
    /// before saving, because until GetGeneralSettingsAsync runs every Original field holds its
    /// default (false or 0) and comparisons and rollbacks would use those defaults.
    /// </summary>
    public class GeneralSettingsViewModel : ViewModelBase
    {
        #region Defaults values

        /// <summary>
        /// Read by SaveGeneralSettingsAsync to force a write even when nothing differs.
        /// GetGeneralSettingsAsync sets it to false after loading, and nothing in this class sets
        /// it to true.
        /// </summary>
        bool _noGeneralSettings;

        #endregion

        #region Services and Repo embedding

        /// <summary>
        /// Used by SaveNotificationSettingsAsync for every hub register and unregister call. Each
        /// call returns an error string, or null on success.
        /// </summary>
        private readonly INotificationServices _notificationServices;
        /// <summary>
        /// Source and destination of the four notification toggles, and also the place the push
        /// handle is read from during a save.
        /// </summary>
        private readonly ISingletonRepository<NotificationSettings> _notificationSettingsRepo;
        /// <summary>
        /// Source and destination of the sort icon, fingerprint, hotel survey and remind-later
        /// values.
        /// </summary>
        private readonly ISingletonRepository<GeneralSettings> _generalSettingsRepo;

        #endregion

        #region Setting Values & Original Backup Values

        /// <summary>
        /// Each Original field pairs with the property below it and holds the value last loaded or
        /// last saved successfully. Failure paths assign it back to the property to undo the user's
        /// edit. These are plain public fields, so writing them raises no change notification.
        /// </summary>
        public bool OriginalLocationNotificationsSettingValue;
        private bool _locationNotificationsSetting;

        public bool OriginalWebcastNotificationsSettingValue;
        private bool _webcastNotificationsSetting;

        public bool OriginalBroadcastNotificationsSettingValue;
        private bool _broadcastNotificationsSetting;

        public bool OriginalShowBroadcastNotificationOutOfAppSettingValue;
        private bool _showBroadcastNotificationOutOfAppSetting;

        /// <summary>
        /// The sort icon, fingerprint, hotel survey and remind-later pairs below belong to the
        /// general settings record. The four pairs above belong to the notification settings
        /// record.
        /// </summary>
        public bool OriginalSortIconSettingValue;
        private bool _sortIconSetting;

        public bool OriginalFingerprintAuthSettingValue;
        private bool _fingerprintAuthSetting;

        public bool OriginalEnableHotelSurveySettingValue;
        private bool _enableHotelSurveySetting;

        /// <summary>
        /// Remind-later minutes are kept as any int. No range check is applied here, in the setter
        /// or on load.
        /// </summary>
        public int OriginalSurveyRemindLaterMinutesSettingValue;
        private int _surveyRemindLaterMinutesSetting;

        /// <summary>
        /// Every setting property uses the same pattern: the setter stores the value and raises
        /// OnPropertyChanged only when it differs. Restoring an Original value that already equals
        /// the current one therefore notifies nobody.
        /// </summary>
        public bool LocationNotificationsSetting
        {
            get => _locationNotificationsSetting;
            set
            {
                if (_locationNotificationsSetting != value)
                {
                    _locationNotificationsSetting = value;
                    OnPropertyChanged("LocationNotificationsSetting");
                }
            }
        }

        /// <summary>
        /// Sent as the webcast flag on the broadcast registration, so it only reaches the hub when
        /// broadcast is on.
        /// </summary>
        public bool WebcastNotificationsSetting
        {
            get => _webcastNotificationsSetting;
            set
            {
                if (_webcastNotificationsSetting != value)
                {
                    _webcastNotificationsSetting = value;
                    OnPropertyChanged("WebcastNotificationsSetting");
                }
            }
        }

        /// <summary>
        /// When false, the stored broadcast registration is unregistered instead of registered
        /// during a save.
        /// </summary>
        public bool BroadcastNotificationsSetting
        {
            get => _broadcastNotificationsSetting;
            set
            {
                if (_broadcastNotificationsSetting != value)
                {
                    _broadcastNotificationsSetting = value;
                    OnPropertyChanged("BroadcastNotificationsSetting");
                }
            }
        }

        /// <summary>
        /// Chooses the broadcast template: the out-of-app template when true, the in-app-only
        /// template when false.
        /// </summary>
        public bool ShowBroadcastNotificationOutOfAppSetting
        {
            get => _showBroadcastNotificationOutOfAppSetting;
            set
            {
                if (_showBroadcastNotificationOutOfAppSetting != value)
                {
                    _showBroadcastNotificationOutOfAppSetting = value;
                    OnPropertyChanged("ShowBroadcastNotificationOutOfAppSetting");
                }
            }
        }

        public bool SortIconSetting
        {
            get => _sortIconSetting;
            set
            {
                if (_sortIconSetting != value)
                {
                    _sortIconSetting = value;
                    OnPropertyChanged("SortIconSetting");
                }
            }
        }

        /// <summary>
        /// Saved only through SaveGeneralSettingsAsync. No hub registration uses it.
        /// </summary>
        public bool FingerprintAuthSetting
        {
            get => _fingerprintAuthSetting;
            set
            {
                if (_fingerprintAuthSetting != value)
                {
                    _fingerprintAuthSetting = value;
                    OnPropertyChanged("FingerprintAuthSetting");
                }
            }
        }

        /// <summary>
        /// Stored with the general settings but also sent as the remote registration's hotel-survey
        /// flag. That is why notification failures roll it back together with the notification
        /// toggles.
        /// </summary>
        public bool EnableHotelSurveySetting
        {
            get => _enableHotelSurveySetting;
            set
            {
                if (_enableHotelSurveySetting != value)
                {
                    _enableHotelSurveySetting = value;
                    OnPropertyChanged("EnableHotelSurveySetting");
                }
            }
        }

        public int SurveyRemindLaterMinutesSetting
        {
            get => _surveyRemindLaterMinutesSetting;
            set
            {
                if (_surveyRemindLaterMinutesSetting != value)
                {
                    _surveyRemindLaterMinutesSetting = value;
                    OnPropertyChanged("SurveyRemindLaterMinutesSetting");
                }
            }
        }

        #endregion

        /// <summary>
        /// Default wiring: a new NotificationServices plus the shared repository instances.
        /// </summary>
        public GeneralSettingsViewModel() : this(new NotificationServices(), NotificationSettingsRepository.Instance, GeneralSettingsRepository.Instance)
        {
        }

        /// <summary>
        /// Injection point. The three arguments are stored as given, with no null checks, and every
        /// save and load path uses them.
        /// </summary>
        public GeneralSettingsViewModel(INotificationServices notificationServices, ISingletonRepository<NotificationSettings> notificationSettingsRepo, ISingletonRepository<GeneralSettings> generalSettingsRepo)
        {
            _notificationServices = notificationServices;
            _notificationSettingsRepo = notificationSettingsRepo;
            _generalSettingsRepo = generalSettingsRepo;
        }

        #region Base methods

        /// <summary>
        /// Call this function before viewing settings, it will read current settings data from database and assign it to the values in this view model
        /// </summary>
        public async Task GetGeneralSettingsAsync()
        {
            // Both results are dereferenced below without a null check, so each repository must
            // return an object.
            var notificationSettings = await _notificationSettingsRepo.GetAsync();
            var generalSettings = await _generalSettingsRepo.GetAsync();

            // Each pair first sets the property, raising a change only if it differs, then copies
            // the property into its Original field. Later edits are compared against, and rolled
            // back to, that copy.
            LocationNotificationsSetting = notificationSettings.LocationNotificationsEnabled;
            OriginalLocationNotificationsSettingValue = LocationNotificationsSetting;

            WebcastNotificationsSetting = notificationSettings.WebcastNotificationsEnabled;
            OriginalWebcastNotificationsSettingValue = WebcastNotificationsSetting;

            BroadcastNotificationsSetting = notificationSettings.BroadcastNotificationsEnabled;
            OriginalBroadcastNotificationsSettingValue = BroadcastNotificationsSetting;

            ShowBroadcastNotificationOutOfAppSetting = notificationSettings.ShowBroadcastNotificationsOutsideApp;
            OriginalShowBroadcastNotificationOutOfAppSettingValue = ShowBroadcastNotificationOutOfAppSetting;

            SortIconSetting = generalSettings.SortIcon;
            OriginalSortIconSettingValue = SortIconSetting;

            FingerprintAuthSetting = generalSettings.EnableFingerprintAuthentication;
            OriginalFingerprintAuthSettingValue = FingerprintAuthSetting;

            EnableHotelSurveySetting = generalSettings.EnableHotelTransportSurveys;
            OriginalEnableHotelSurveySettingValue = EnableHotelSurveySetting;

            SurveyRemindLaterMinutesSetting = generalSettings.HotelSurveyRemindLaterMinutes;
            OriginalSurveyRemindLaterMinutesSettingValue = SurveyRemindLaterMinutesSetting;

            // Marks that stored general settings were loaded, so SaveGeneralSettingsAsync writes
            // only on a real change.
            _noGeneralSettings = false;
        }

        /// <summary>
        /// Updates and Registers the User with Notification Settings. Used at app startup.
        /// </summary>
        /// <returns>True if succeeds, False if failed</returns>
        public async Task<bool> UpdateNotificationRegistrationsAsync()
        {
            // Reloading first resets every toggle and Original copy to the stored values, so the
            // save re-registers what is already stored. General settings are read but not written
            // on this path.
            await GetGeneralSettingsAsync();
            return await SaveNotificationSettingsAsync();
        }

        /// <summary>
        /// Saved General Settings and Notification Settings
        /// </summary>
        /// <returns>True if all succeed, False if any fail</returns>
        public async Task<bool> SaveSettingsAsync()
        {
            // Notification settings are saved first, and a false result does not stop the general
            // save. If that method failed, it has already restored EnableHotelSurveySetting to its
            // Original value, so the general save sees no hotel-survey change and does not write
            // one.
            var notificationResult = await SaveNotificationSettingsAsync();
            var generalResult = false;

            // Only exceptions from the general save are caught here. Repository exceptions thrown
            // by SaveNotificationSettingsAsync outside its own try block reach the caller of this
            // method.
            try
            {
                generalResult = await SaveGeneralSettingsAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The alert is queued on the main thread, so this method continues and returns
                // without waiting for it to be dismissed.
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", ex.GetInnerExceptionsForDebugOrQa("An exception was created while attempting to save the new General Settings.", "Try again and contact the IT Help Desk if the problem persists."), "OK"); });
                // Only the four general settings are rolled back here. Notification toggles keep
                // whatever the first save left them at.
                SortIconSetting = OriginalSortIconSettingValue;
                FingerprintAuthSetting = OriginalFingerprintAuthSettingValue;
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                SurveyRemindLaterMinutesSetting = OriginalSurveyRemindLaterMinutesSettingValue;
            }

            // Example: notifications saved (true) but the general save threw (false) gives false,
            // and the caller cannot tell which part failed.
            return notificationResult && generalResult;
        }

        /// <summary>
        /// Static and independent of any view-model state. It works only on the app-wide
        /// click-count repository.
        /// </summary>
        public static async Task ResetIconOrderAsync()
        {
            // Clearing first means the two inserts below are the only rows left, whatever counts
            // existed before.
            await App.ClickCountRepo.DeleteAllAsync();

            // Each row is inserted through ExecuteSafeAsync with a fixed page type name and a
            // fixed count. The two inserts run one after the other, not in parallel.
            await App.ClickCountRepo.ExecuteSafeAsync(async () =>
            {
                return await App.ClickCountRepo.InsertAsync(new ClickCount
                {
                    Type = "DALVINOR.MAP.Pages.OperationalReportPage",
                    Count = 888888
                });
            });

            await App.ClickCountRepo.ExecuteSafeAsync(async () =>
            {
                return await App.ClickCountRepo.InsertAsync(new ClickCount
                {
                    Type = "DALVINOR.MAP.Pages.Section6Page",
                    Count = 999999
                });
            });
        }

        #endregion

        #region Save Functions

        /// <summary>
        /// Saves the DALVINOR Notification Settings to the phone
        /// </summary>
        /// <returns>True if all succeed, False if any fail</returns>
        private async Task<bool> SaveNotificationSettingsAsync()
        {
            //Set defaults for geopositional request
            var startListening = false;
            // Listener defaults. They change only inside the location branch, and listening starts
            // at the very end only if startListening has become true.
            var allowsBackgroundUpdates = false;
            var pausesLocationUpdatesAutomatically = true;

            // Ids and tags stay null when no stored registration of that type exists. Null is then
            // what goes into the registration models below.
            String broadcastRegistrationId = null;
            String emergencyRegistrationId = null;
            String controlRegistrationId = null;
            String remoteRegistrationId = null;
            String userRegistrationId = null;

            String[] emergencyRegTags = null;
            String[] broadcastRegTags = null;
            String[] remoteRegTags = null;
            String[] controlRegTags = null;
            String[] userRegTags = null;

            // Holds the ids to unregister when broadcast is turned off. Only the broadcast id is
            // ever added.
            var registrationIdList = new List<string>();

            // retrieve Azure notification hub registration ids
            var broadcastReg = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "Broadcast");

            // Each lookup matches on a RegistrationType string, so these literals must equal the
            // RegistrationType values kept in the registration repository.
            var emergencyReg = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "Emergency");
            var controlReg = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "Control");
            var remoteReg = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "Remote");
            var userReg = await App.AzureNotificationRegistrationRepo.GetAsync(reg => reg.RegistrationType == "User");

            // Stored tags are one string joined by comma and space. For example, "a, b" splits to
            // ["a", "b"], while "a,b" stays a single tag "a,b", and empty pieces are dropped.
            if (broadcastReg != null)
            {
                broadcastRegistrationId = broadcastReg.RegistrationId;

                if (!String.IsNullOrEmpty(broadcastReg.RegistrationTags))
                {
                    broadcastRegTags = broadcastReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            if (emergencyReg != null)
            {
                emergencyRegistrationId = emergencyReg.RegistrationId;

                if (!String.IsNullOrEmpty(emergencyReg.RegistrationTags))
                {
                    emergencyRegTags = emergencyReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            if (controlReg != null)
            {
                controlRegistrationId = controlReg.RegistrationId;

                if (!String.IsNullOrEmpty(controlReg.RegistrationTags))
                {
                    controlRegTags = controlReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            if (remoteReg != null)
            {
                remoteRegistrationId = remoteReg.RegistrationId;

                if (!String.IsNullOrEmpty(remoteReg.RegistrationTags))
                {
                    remoteRegTags = remoteReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            if (userReg != null)
            {
                userRegistrationId = userReg.RegistrationId;

                if (!String.IsNullOrEmpty(userReg.RegistrationTags))
                {
                    userRegTags = userReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                }
            }

            // A null or empty broadcast id is skipped, so the unregister list can be empty.
            if (!String.IsNullOrEmpty(broadcastRegistrationId))
            {
                registrationIdList.Add(broadcastRegistrationId);
            }

            // retrieve employee id from account
            var account = await App.GenericAccountRepo.GetAsync(App.AccountId);
            // The account is dereferenced without a null check, so App.AccountId must name an
            // existing account.
            var employeeId = account.EmployeeNumber;

            // validate employee id, revert notification settings if employee id null
            if (String.IsNullOrEmpty(employeeId))
            {
                // DisplayAlert with two buttons returns true for the first one. Choosing "To
                // Account Settings" posts a TabbedPageSwitch message carrying "AccountSettings".
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var userChose = await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Unable to retrieve your Employee Id from the local database. Please try verifying your account details.", "To Account Settings", "OK");
                    if (userChose)
                    {
                        MessagingCenter.Send<GeneralSettingsViewModel, string>(this, "TabbedPageSwitch", "AccountSettings");
                    }
                });

                // This rollback restores the five notification-related toggles, hotel survey
                // included because it rides on the remote registration. It then returns false
                // before any hub call has been made.
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                return false;
            }

            // retrieve pns handle
            var pushNotificationPnsHandle = (await _notificationSettingsRepo.GetAsync()).NotificationAppHandle;

            // initialize notification hub registration models
            var broadcastRegistration = new NotificationDeviceRegistration
            {
                RegistrationId = broadcastRegistrationId,
                Platform = ConstantNotifications.NotificationPlatform,
                Handle = pushNotificationPnsHandle,
                EmployeeId = employeeId,
                NotificationType = "Broadcast",
                Template = _showBroadcastNotificationOutOfAppSetting ? ConstantNotifications.BroadcastOutOfAppNotificationTemplate : ConstantNotifications.BroadcastInAppOnlyNotificationTemplate,
                WebcastNotifications = _webcastNotificationsSetting,
                Tags = broadcastRegTags
            };

            // geoposition request start
            var locator = GeolocatorLocator.Current;

            // Location branch: a running listener is stopped, permission and device state are
            // checked, a position is fetched if none is cached, and the position handler is
            // subscribed. Listening itself waits until after the local save.
            if (_locationNotificationsSetting)
            {
                // request location permissions before continuing
                if (locator.IsListening)
                {
                    // Stopping first lets the new DesiredAccuracy and the final
                    // StartListeningAsync take effect on a fresh listener.
                    await locator.StopListeningAsync();
                }

                // If another permission check is already running, the save returns false straight
                // away. Unlike the paths below, it leaves the toggles as the user set them.
                if (NetworkHelper.PermissionCheckInProgress)
                {
                    return false;
                }

                // Requests always-on location permission. A refusal rolls back the toggles and
                // removes the position handler so no subscription is left behind.
                if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.LocationAlways>())
                {
                    EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                    LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                    WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                    BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                    ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;
                    
                    locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;

                    return false;
                }
                
                // setup geoposition subscription
                if (!locator.IsGeolocationAvailable || (App.IsAndroid && !locator.IsGeolocationEnabled))
                {
                    // The enabled check applies only on Android. On other platforms only
                    // geolocation availability is tested.
                    Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Please verify that your device's location services are enabled and that the DALVINOR Mobile app has permission to collect location information. Contact the IT Help Desk if the problem persists.", "OK"); });
                    EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                    LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                    WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                    BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                    ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;
                    
                    locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;

                    return false;
                }

                // A position already held in App.GeolocationData is reused. A new one is requested
                // only when it is null, bounded by GeoLocatorRequestTimeout.
                if (App.GeolocationData == null)
                {
                    try
                    {
                        //get lat & lon
                        App.GeolocationData = await locator.GetPositionAsync(Constants.GeoLocatorRequestTimeout);
                    }
                    catch (GeolocatorLocatorAbstractions.GeolocationException geoEx)
                    {
                        // The error kind only chooses the message. After the switch, every
                        // geolocation failure rolls back, unsubscribes and returns false in the
                        // same way.
                        Crashes.TrackError(geoEx);
                        switch (geoEx.Error)
                        {
                            case GeolocatorLocatorAbstractions.GeolocationError.PositionUnavailable:
                                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Your location cannot be determined at this time.", "OK"); });
                                break;
                            case GeolocatorLocatorAbstractions.GeolocationError.Unauthorized:
                                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Please grant the app Location permissions to use GPS services.", "OK"); });
                                break;
                            default:
                                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", geoEx.GetInnerExceptionsForDebugOrQa($"An unknown Geolocation error has occurred.\n", "Contact the IT Help Desk if the problem persists."), "OK"); });
                                break;
                        }
                        EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                        LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                        WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                        BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                        ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                        locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;

                        return false;
                    }
                    catch (TaskCanceledException tce)
                    {
                        // Here a TaskCanceledException is taken as the position request timing
                        // out.
                        Crashes.TrackError(tce);

                        Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", $"Retrieving your current location timed out. Please verify that your device's location services are enabled and that the DALVINOR Mobile app has permission to collect location information. Contact the IT Help Desk if the problem persists.", "OK"); });

                        EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                        LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                        WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                        BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                        ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                        locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;

                        return false;
                    }
                    catch (Exception ex)
                    {
                        // This general catch must stay after the two specific ones, because C#
                        // rejects a catch clause that an earlier clause already covers.
                        Crashes.TrackError(ex);
                        Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", ex.GetInnerExceptionsForDebugOrQa($"An unknown error has occurred.\n", "Contact the IT Help Desk if the problem persists."), "OK"); });
                        EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                        LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                        WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                        BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                        ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                        locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;
                        return false;
                    }
                }

                //run the other notification registrations at 4-5 miles range
                allowsBackgroundUpdates = false;
                // Accuracy for the listener started at the end of the method. Background updates
                // stay off and automatic pausing stays on.
                locator.DesiredAccuracy = 1609d;
                pausesLocationUpdatesAutomatically = true;

                //use positionchanged handler to update the appdata
                locator.PositionChanged += ServiceHelpers.Geolocator_PositionChanged;
                //run 4-5 mile notifications
                startListening = true;
            }
            else //User selected Location Notifications disabled
            {
                //stop listening as user selected no geo notifications
                if (locator.IsListening)
                {
                    // Turning location off stops the listener, removes the handler and clears the
                    // cached position, which makes enableGeoNotifications below false.
                    await locator.StopListeningAsync();
                }

                //clear handler and appdata
                locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;

                //set the lat & lon to the Clear state
                App.GeolocationData = null;
            }

            // With a position present, each location-aware registration sends latitude and
            // longitude. Without one, both are sent as null.
            var enableGeoNotifications = App.GeolocationData != null;

            // register devices
            var errorString = await _notificationServices.RegisterOrUpdateNotificationInstallAsync(new[]
            {
                new NotificationDeviceRegistration
                {
                    // Each registration gets its own CancellationTokenSource, so RequestTimeout
                    // applies per request rather than to the whole sequence.
                    RegistrationId = emergencyRegistrationId,
                    Platform = ConstantNotifications.NotificationPlatform,
                    Handle = pushNotificationPnsHandle,
                    EmployeeId = employeeId,
                    NotificationType = "Emergency",
                    Template = ConstantNotifications.EmergencyNotificationTemplate,
                    Longitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Longitude,
                    Latitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Latitude,
                    Tags = emergencyRegTags
                }
            }, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            // A non-null string is an error message. The sequence stops at the first error, shows
            // it, rolls back and returns false, and registrations sent before it stay as the hub
            // now holds them.
            if (errorString != null)
            {
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", errorString, "OK"); });
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                return false;
            }

            errorString = await _notificationServices.RegisterOrUpdateNotificationInstallAsync(new[]
            {
                new NotificationDeviceRegistration
                {
                    // Same shape as emergency, using the control template and the stored control
                    // id and tags.
                    RegistrationId = controlRegistrationId,
                    Platform = ConstantNotifications.NotificationPlatform,
                    Handle = pushNotificationPnsHandle,
                    EmployeeId = employeeId,
                    NotificationType = "Control",
                    Template = ConstantNotifications.ControlNotificationTemplate,
                    Longitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Longitude,
                    Latitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Latitude,
                    Tags = controlRegTags
                }
            }, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            if (errorString != null)
            {
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", errorString, "OK"); });
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                return false;
            }

            errorString = await _notificationServices.RegisterOrUpdateNotificationInstallAsync(new[]
            {
                new NotificationDeviceRegistration
                {
                    // Remote is the only registration that carries the hotel-survey flag, taken
                    // from the current toggle rather than the saved one.
                    RegistrationId = remoteRegistrationId,
                    Platform = ConstantNotifications.NotificationPlatform,
                    Handle = pushNotificationPnsHandle,
                    EmployeeId = employeeId,
                    NotificationType = "Remote",
                    Template = ConstantNotifications.RemoteNotificationTemplate,
                    Longitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Longitude,
                    Latitude = !enableGeoNotifications ? (double?) null : App.GeolocationData.Latitude,
                    HotelSurveyNotifications = _enableHotelSurveySetting,
                    Tags = remoteRegTags
                }
            }, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            if (errorString != null)
            {
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", errorString, "OK"); });
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                return false;
            }

            errorString = await _notificationServices.RegisterOrUpdateNotificationInstallAsync(new[]
            {
                new NotificationDeviceRegistration
                {
                    // The user registration never carries coordinates or the hotel-survey flag.
                    // Its type string is the name of NotificationKind.User.
                    RegistrationId = userRegistrationId,
                    Platform = ConstantNotifications.NotificationPlatform,
                    Handle = pushNotificationPnsHandle,
                    EmployeeId = employeeId,
                    NotificationType = Core.Notifications.NotificationKind.User.ToString(),
                    Template = ConstantNotifications.UserNotificationTemplate,
                    HotelSurveyNotifications = false,
                    Longitude = null,
                    Latitude = null,
                    Tags = userRegTags
                }
            }, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

            if (errorString != null)
            {
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", errorString, "OK"); });
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                return false;
            }

            // Broadcast is handled last. When off, the collected ids are unregistered; when on,
            // the model built before the location step is registered.
            if (!_broadcastNotificationsSetting)
            {
                // The callback receives the ids the hub did not find and deletes those rows from
                // the local registration table. A non-null result counts as failure and rolls
                // back.
                var unregisteredResult = await _notificationServices.UnregisterNotificationInstallAsync(registrationIdList,
                    async regIdsNotFound => await App.AzureNotificationRegistrationRepo.AsQueryable().Where(x => regIdsNotFound.Contains(x.RegistrationId)).DeleteAsync(), new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                if (unregisteredResult != null)
                {
                    EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                    LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                    WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                    BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                    ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                    return false;
                }
            }
            else
            {
                // The model built earlier still matches the current toggles, because the only
                // paths that change them also return before reaching this line.
                var error = await _notificationServices.RegisterOrUpdateNotificationInstallAsync(new[] { broadcastRegistration }, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);

                if (error != null)
                {
                    Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", error, "OK"); });
                    EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                    LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                    WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                    BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                    ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;

                    return false;
                }
            }

            try
            {
                // The toggles are written locally only after every hub call has succeeded.
                await _notificationSettingsRepo.UpdateAsync(s =>
                {
                    s.LocationNotificationsEnabled = _locationNotificationsSetting;
                    s.WebcastNotificationsEnabled = _webcastNotificationsSetting;
                    s.BroadcastNotificationsEnabled = _broadcastNotificationsSetting;
                    s.ShowBroadcastNotificationsOutsideApp = _showBroadcastNotificationOutOfAppSetting;
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // At this point the hub already holds the new registrations, while the local
                // toggles are restored to their Original values.
                Device.BeginInvokeOnMainThread(async () => { await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", ex.GetInnerExceptionsForDebugOrQa($"New Push Notification Settings were successfully registered for but an exception was created while attempting to save the new Notification Settings locally.", "Try again and contact the IT Help Desk if the problem persists."), "OK"); });
                EnableHotelSurveySetting = OriginalEnableHotelSurveySettingValue;
                LocationNotificationsSetting = OriginalLocationNotificationsSettingValue;
                BroadcastNotificationsSetting = OriginalBroadcastNotificationsSettingValue;
                ShowBroadcastNotificationOutOfAppSetting = OriginalShowBroadcastNotificationOutOfAppSettingValue;
                WebcastNotificationsSetting = OriginalWebcastNotificationsSettingValue;
                return false;
            }

            //update original values to reflect current settings
            OriginalLocationNotificationsSettingValue = _locationNotificationsSetting;
            // The Original copies advance only after the local write succeeds. The hotel-survey
            // copy is left for SaveGeneralSettingsAsync to move.
            OriginalWebcastNotificationsSettingValue = _webcastNotificationsSetting;
            OriginalBroadcastNotificationsSettingValue = _broadcastNotificationsSetting;
            OriginalShowBroadcastNotificationOutOfAppSettingValue = _showBroadcastNotificationOutOfAppSetting;

            //run the other notification registrations at 4-5 miles range
            if (startListening) //After local notification settings are saved
            {
                // Started last so that a failed save does not start a listener. The arguments are
                // the configured interval, a minimum distance of 8045, no heading, and the
                // listener settings set in the location branch.
                await GeolocatorLocator.Current.StartListeningAsync(Constants.GeoLocatorInterval, 8045d, false, new GeolocatorLocatorAbstractions.ListenerSettings
                {
                    AllowBackgroundUpdates = allowsBackgroundUpdates, //Don't want background notifications yet.
                    PauseLocationUpdatesAutomatically = pausesLocationUpdatesAutomatically
                });
            }

            //return positive result to caller
            return true;
        }

        /// <summary>
        /// Returns true whenever it finishes. A repository exception reaches SaveSettingsAsync,
        /// which reports it and rolls back the general settings.
        /// </summary>
        private async Task<bool> SaveGeneralSettingsAsync()
        {
            //Save General Settings to the DB if changes were made or none existed before
            if (_noGeneralSettings || OriginalSortIconSettingValue != _sortIconSetting || OriginalEnableHotelSurveySettingValue != _enableHotelSurveySetting || OriginalSurveyRemindLaterMinutesSettingValue != _surveyRemindLaterMinutesSetting || OriginalFingerprintAuthSettingValue != _fingerprintAuthSetting)
            {
                // Example: SortIcon was loaded as true and the user turns it off. The Original
                // value true differs from false, so all four values are written and their
                // Originals move to the new values. If nothing differs after a load, nothing is
                // written.
                await _generalSettingsRepo.UpdateAsync(s =>
                {
                    s.SortIcon = _sortIconSetting;
                    s.EnableFingerprintAuthentication = _fingerprintAuthSetting;
                    s.EnableHotelTransportSurveys = _enableHotelSurveySetting;
                    s.HotelSurveyRemindLaterMinutes = _surveyRemindLaterMinutesSetting;
                });

                //update original values to reflect current settings
                OriginalSortIconSettingValue = _sortIconSetting;
                OriginalFingerprintAuthSettingValue = _fingerprintAuthSetting;
                OriginalEnableHotelSurveySettingValue = _enableHotelSurveySetting;
                OriginalSurveyRemindLaterMinutesSettingValue = _surveyRemindLaterMinutesSetting;
            }

            return true;
        }

        #endregion
    }
}
