/*
 * Static helpers for push-notification registration, hotel transport surveys, document downloads
 * and app-update checks. RegisterForNotificationsAsync reads the per-type registration records
 * stored on the device and unregisters their ids with the notification service. It then registers
 * one installation per notification type. SaveNotificationRegistrationResultsAsync writes the ids
 * that come back into the same records, keyed by type. The survey entry points load stored surveys
 * by status through GetAnsweredHotelSurveysAsync, choose one, and hand it to
 * ShowHotelSurveyPageAsync, which stores it if it is new and pushes the survey page. State is
 * shared through two static in-progress flags and static App properties such as GeolocationData,
 * AccountId and DoesAppNeedUpdate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Core.Notifications;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Pages;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.Azure.NotificationHubs;
using Xamarin.Essentials;
using Xamarin.Forms;
using DALVINOR.MAP.Data.ViewModels;

namespace DALVINOR.MAP.Helpers
{
    /// <summary>
    /// Every member is static. The two flags below are plain bools read and written without
    /// locking, so they only stop a second call that starts after the flag is already set.
    /// </summary>
    public static class ServiceHelpers
    {
        /// <summary>
        /// Set for the length of one RegisterForNotificationsAsync run and cleared in its finally
        /// block. A call made while it is set returns null straight away, which is the same value a
        /// successful registration returns.
        /// </summary>
        private static bool _notifRegistrationIsInProgress = false;
        /// <summary>
        /// Set only while CheckIfAppNeedsUpdate waits on the required-version request. While it is
        /// set, further calls skip the request and report that no update is needed.
        /// </summary>
        private static bool _requiredAppUpdateVersionRequestIsInProgress = false;

        /// <summary>
        /// Resolved once, when the class is first used, from the platform DependencyService. It is
        /// used only by DownloadLinkClickDocumentAsync to check for, delete and write the
        /// downloaded file.
        /// </summary>
        private static readonly IFileHelper _fileHelper = DependencyService.Get<IFileHelper>();
        private static readonly INotificationHelper _notificationHelper = DependencyService.Get<INotificationHelper>();
        private static readonly ILogger _log = Logger.Instance;

        /// <summary>
        /// Returns null when registration succeeds or another run is already in progress; otherwise
        /// it returns a user-facing error message. It collects every stored registration id,
        /// unregisters those ids, and builds a fresh installation for each notification type from
        /// stored tags, timestamps, settings and location. It then registers the installations in
        /// one call. It does not store the new ids; that is done by
        /// SaveNotificationRegistrationResultsAsync.
        /// </summary>
        public static async Task<string> RegisterForNotificationsAsync()
        {
            if (_notifRegistrationIsInProgress)
            {
                return null;
            }

            _notifRegistrationIsInProgress = true;

            // A new service instance is created on every call, so no connection state carries over
            // between runs.
            INotificationServices notificationService = new NotificationServices();

            // Read before the try block. Its EnableHotelTransportSurveys value becomes the
            // HotelSurveyNotifications setting of the Remote installation.
            var generalSettings = await GeneralSettingsRepository.Instance.GetAsync();
            try
            {
                var account = await App.GenericAccountRepo.GetAsync(App.AccountId);
                // The employee number is sent on every installation, so registration is refused
                // when it is null or empty.
                string employeeId = account.EmployeeNumber;
                if (string.IsNullOrEmpty(employeeId))
                {
                    return "Unable to retrieve Employee Id before registering for push notifications. Contact the IT Help Desk if the problem persists.";
                }

                // Holds every previously issued registration id. All of them are unregistered
                // before the new installations are registered, so the service does not keep old
                // and new registrations side by side.
                List<string> registrationIdList = new List<string>();

                string emergencyRegistrationId = null;
                string remoteRegistrationId = null;
                string broadcastRegistrationId = null;

                // Tags are stored as one string joined with ", " and split back here. For example,
                // "a, b" becomes ["a", "b"], the reverse of the join in
                // SaveNotificationTypeRegistrationResultAsync. A null array means the type had no
                // stored tags.
                string[] emergencyRegTags = null;
                string[] broadcastRegTags = null;
                string[] remoteRegTags = null;

                // DateTime.MinValue stands for "no previous notification" when a type has no
                // stored record.
                DateTime emergencyLastNotificationTimestamp = DateTime.MinValue;
                DateTime broadcastLastNotificationTimestamp = DateTime.MinValue;
                DateTime remoteLastNotificationTimestamp = DateTime.MinValue;

                // The same platform code and device handle are sent on every installation; only
                // the type, template, tags and location differ.
                string platformCode = ConstantNotifications.NotificationPlatform;

                var registrations = await App.AzureNotificationRegistrationRepo.AllAsync();

                // Only the first stored record of each type is used if more than one exists.
                var emergencyReg = registrations.FirstOrDefault(reg => reg.RegistrationType == "Emergency");
                var remoteReg = registrations.FirstOrDefault(reg => reg.RegistrationType == "Remote");
                if (emergencyReg != null)
                {
                    emergencyRegistrationId = emergencyReg.RegistrationId;
                    if (!string.IsNullOrEmpty(emergencyReg.RegistrationTags))
                        emergencyRegTags = emergencyReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    emergencyLastNotificationTimestamp = emergencyReg.LastNotificationTimestamp;
                }
                // A record whose id is null or empty is not sent for unregistration.
                if (!string.IsNullOrEmpty(emergencyRegistrationId))
                    registrationIdList.Add(emergencyRegistrationId);

                if (remoteReg != null)
                {
                    remoteRegistrationId = remoteReg.RegistrationId;
                    if (!string.IsNullOrEmpty(remoteReg.RegistrationTags))
                        remoteRegTags = remoteReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    remoteLastNotificationTimestamp = remoteReg.LastNotificationTimestamp;
                }
                if (!string.IsNullOrEmpty(remoteRegistrationId))
                    registrationIdList.Add(remoteRegistrationId);

                string controlRegistrationId = null;
                DateTime controlLastNotificationTimeStamp = DateTime.MinValue;

                // Control registrations carry no tags; only their id and last timestamp are
                // carried over.
                var controlReg = registrations.FirstOrDefault(reg => reg.RegistrationType == "Control");
                if (controlReg != null)
                {
                    controlRegistrationId = controlReg.RegistrationId;
                    controlLastNotificationTimeStamp = controlReg.LastNotificationTimestamp;
                    registrationIdList.Add(controlRegistrationId);
                }

                string userRegistrationId = null;
                DateTime userLastNotificationTimestamp = DateTime.MinValue;
                string[] userRegTags = null;

                // The User record is handled like the others, but its installation later never
                // gets coordinates or hotel-survey notifications.
                var userReg = registrations.FirstOrDefault(reg => reg.RegistrationType == "User");
                if (userReg != null)
                {
                    userRegistrationId = userReg.RegistrationId;
                    userLastNotificationTimestamp = userReg.LastNotificationTimestamp;
                    if (!string.IsNullOrEmpty(userReg.RegistrationTags))
                        userRegTags = userReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                    registrationIdList.Add(userRegistrationId);
                }

                // Get Device Push Notification App Handle
                var settings = await App.NotificationSettingsRepo.GetAsync();
                // The Broadcast record is read only when broadcasts are enabled. When they are
                // disabled, any stored Broadcast id is neither unregistered nor re-registered
                // here.
                if (settings.BroadcastNotificationsEnabled)
                {
                    var broadcastReg = registrations.FirstOrDefault(reg => reg.RegistrationType == "Broadcast");
                    if (broadcastReg != null)
                    {
                        broadcastRegistrationId = broadcastReg.RegistrationId;
                        if (!string.IsNullOrEmpty(broadcastReg.RegistrationTags))
                            broadcastRegTags = broadcastReg.RegistrationTags.Split(new[] { ", " }, StringSplitOptions.RemoveEmptyEntries);
                        broadcastLastNotificationTimestamp = broadcastReg.LastNotificationTimestamp;
                    }
                    if (!string.IsNullOrEmpty(broadcastRegistrationId))
                        registrationIdList.Add(broadcastRegistrationId);
                }

                // Both values are copied onto the Broadcast installation further down: one sets
                // the webcast flag, the other chooses the template.
                bool webcastNotifsEnabled = settings.WebcastNotificationsEnabled;
                bool useBroadcastOutOfAppTemplate = settings.ShowBroadcastNotificationsOutsideApp;

                var pushNotificationPnsHandle = settings.NotificationAppHandle;
                // A missing device handle stops the method before anything is unregistered, so the
                // existing registrations stay in place.
                if (string.IsNullOrEmpty(pushNotificationPnsHandle))
                {
                    return "Unable to register or update the Notification Installation for push notifications due to null or empty Device Handle(s). Contact the IT Help Desk if the problem persists.";
                }

                // A position is available only after Geolocator_PositionChanged has fired. Without
                // one, the Emergency, Remote and Control installations get null coordinates.
                var enableGeoNotifications = App.GeolocationData != null;

                // Delete Notification Registration(s)
                if (registrationIdList.Any())
                {
                    // Ids that the service reports as not found are removed from the local
                    // registration table through the callback, so they are not offered for
                    // unregistration again. The request is cancelled after the configured network
                    // timeout.
                    var deleteRegistrationErrorMessage = await notificationService.UnregisterNotificationInstallAsync(registrationIdList, async (IEnumerable<string> regIdsNotFound) =>
                    {
                        await App.AzureNotificationRegistrationRepo.AsQueryable().Where(x => regIdsNotFound.Contains(x.RegistrationId)).DeleteAsync();
                    }, new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
                }

                // The Emergency, Remote, Control and User installations are always built. A type
                // with no stored record gets a null RegistrationId, so the service receives it as
                // a new registration rather than an update.
                var installations = new List<NotificationDeviceRegistration>
                    {
                        new NotificationDeviceRegistration()
                        {
                            RegistrationId = emergencyRegistrationId,
                            Platform = platformCode,
                            Handle = pushNotificationPnsHandle,
                            EmployeeId = employeeId,
                            NotificationType = "Emergency",
                            Longitude = enableGeoNotifications ? App.GeolocationData.Longitude : (double?)null,
                            Latitude = enableGeoNotifications ? App.GeolocationData.Latitude : (double?)null,
                            Template = ConstantNotifications.EmergencyNotificationTemplate,
                            Tags = emergencyRegTags,
                            LastNotificationTimestamp = emergencyLastNotificationTimestamp
                        },
                        new NotificationDeviceRegistration()
                        {
                            RegistrationId = remoteRegistrationId,
                            Platform = platformCode,
                            Handle = pushNotificationPnsHandle,
                            EmployeeId = employeeId,
                            NotificationType = "Remote",
                            Longitude = enableGeoNotifications ? App.GeolocationData.Longitude : (double?)null,
                            Latitude = enableGeoNotifications ? App.GeolocationData.Latitude : (double?)null,
                            Template = ConstantNotifications.RemoteNotificationTemplate,
                            Tags = remoteRegTags,
                            LastNotificationTimestamp = remoteLastNotificationTimestamp,
                            HotelSurveyNotifications = generalSettings.EnableHotelTransportSurveys
                        },
                        new NotificationDeviceRegistration()
                        {
                            RegistrationId = controlRegistrationId,
                            Platform = platformCode,
                            Handle = pushNotificationPnsHandle,
                            EmployeeId = employeeId,
                            NotificationType = "Control",
                            Longitude = enableGeoNotifications ? App.GeolocationData.Longitude : (double?)null,
                            Latitude = enableGeoNotifications ? App.GeolocationData.Latitude : (double?)null,
                            Template = ConstantNotifications.ControlNotificationTemplate,
                            LastNotificationTimestamp = controlLastNotificationTimeStamp
                        },
                        new NotificationDeviceRegistration()
                        {
                            RegistrationId = userRegistrationId,
                            Platform = platformCode,
                            Handle = pushNotificationPnsHandle,
                            EmployeeId = employeeId,
                            NotificationType = Core.Notifications.NotificationKind.User.ToString(),
                            HotelSurveyNotifications = false,
                            Template = ConstantNotifications.UserNotificationTemplate,
                            Longitude = null,
                            Latitude = null,
                            Tags = userRegTags,
                            LastNotificationTimestamp = userLastNotificationTimestamp
                    }
                };

                // Broadcast is added only when enabled. Its template depends on whether broadcast
                // notifications may appear outside the app.
                if (settings.BroadcastNotificationsEnabled)
                {
                    installations.Add(new NotificationDeviceRegistration()
                    {
                        RegistrationId = broadcastRegistrationId,
                        Platform = platformCode,
                        Handle = pushNotificationPnsHandle,
                        EmployeeId = employeeId,
                        NotificationType = "Broadcast",
                        Template = useBroadcastOutOfAppTemplate ? ConstantNotifications.BroadcastOutOfAppNotificationTemplate : ConstantNotifications.BroadcastInAppOnlyNotificationTemplate,
                        WebcastNotifications = webcastNotifsEnabled,
                        Tags = broadcastRegTags,
                        LastNotificationTimestamp = broadcastLastNotificationTimestamp
                    });
                }

                // Register Notification Install(s)
                var registerErrorMessage = await notificationService.RegisterOrUpdateNotificationInstallAsync(installations.ToArray(), new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
                // Any message from the register call is passed straight to the caller. Null or
                // empty means every installation was accepted.
                if (!string.IsNullOrEmpty(registerErrorMessage))
                {
                    return registerErrorMessage;
                }

                return null;
            }
            catch (Exception ex)
            {
                // Every exception is reported to App Center and turned into a message instead of
                // propagating to the caller.
                Crashes.TrackError(ex);
                return ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "An error was thrown while attempting to register for push notifications.", "Try again and contact the IT Help Desk if the problem persists.");
            }
            finally
            {
                // Runs on every exit inside the try, including the early error returns. It
                // releases the in-progress guard and clears the user-initiated marker.
                _notifRegistrationIsInProgress = false;
                App.UserInitiatedAction = false;
            }
        }

        /// <summary>
        /// Opens the stored remote notification with the given id. A Remote notification tagged
        /// "hotelsurvey" goes to the survey page; any other notification goes to the notification
        /// details page. Navigation is queued on the main thread, so the returned task finishes
        /// before the page is shown.
        /// </summary>
        public static async Task HandleRemoteNotificationParamAsync(int notificationId)
        {
            IGenericRepository<RemoteNotification> remoteRepo = RemoteNotificationRepository.Instance;
            RemoteNotification notification = await remoteRepo.GetAsync(notificationId);
            var remoteNotification = notification;
            if (remoteNotification == null)
            {
                // A missing record is logged and ignored, with no message shown to the user.
                _log.Info(() => $"Notification not found to handle. Id:{notificationId}");
                return;
            }

            if (remoteNotification.NotificationType == "Remote" && remoteNotification.Tags.Contains("hotelsurvey"))
            {
                // The survey data comes from the notification's CustomData JSON and is converted
                // into a survey record. The notification itself is also passed so the survey page
                // receives it.
                var remoteHotelSurvey = RemoteHotelSurvey.FromJson(remoteNotification.CustomData);
                var survey = HotelTransportAnsweredSurvey.From(remoteHotelSurvey);
                Device.BeginInvokeOnMainThread(async () => await ShowHotelSurveyPageAsync(survey, remoteNotification));
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.Navigation.PushAsync(new NotificationDetailsPage(remoteNotification)));
            }
        }

        /// <summary>
        /// Shows the most recent Prefilled survey whose scheduled notification time has been
        /// reached. When showErrors is false, every failure is silent.
        /// </summary>
        public static async Task ShowPrefilledHotelSurveyAsync(bool showErrors)
        {
            List<HotelTransportAnsweredSurvey> prefilledSurveys = await GetAnsweredHotelSurveysAsync(HotelTransportAnsweredSurvey.HotelTransSurveyStatus.Prefilled, showErrors);
            // GetAnsweredHotelSurveysAsync returns null when the table is empty or the query
            // fails, and a possibly empty list otherwise. This single check covers all of those
            // cases.
            if (prefilledSurveys.IsNullOrEmpty())
            {
                if (showErrors)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "No pending surveys. The survey may have already been answered, canceled, or set to remind you later.. Contact the IT Help Desk if the problem persists.", "OK"));
                }
                return;
            }

            try
            {
                // Takes the last qualifying survey in repository order. A survey qualifies when it
                // has a departure time and its scheduled time, truncated with a one-second span,
                // is not later than the current UTC time truncated the same way.
                var survey = prefilledSurveys.LastOrDefault(surv => surv.DepartureDateTime != DateTime.MinValue && surv.ScheduledNotificationTime.Truncate(TimeSpan.FromSeconds(1)) <= DateTime.UtcNow.Truncate(TimeSpan.FromSeconds(1)));
                if (survey == null)
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "A valid pending survey was not found. The survey may have already been answered, canceled, or set to remind you later. Contact the IT Help Desk if the problem persists.", "OK"));
                    }
                    return;
                }

                // The status check in ShowHotelSurveyPageAsync accepts Prefilled surveys, so an
                // error string comes back only if that check rejects this one.
                string error = await ShowHotelSurveyPageAsync(survey);
                if (!string.IsNullOrEmpty(error))
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", error, "OK"));
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                string exceptionMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "There was an exception while attempting to display a new Hotel Transportation Survey.", "Contact the IT Help Desk if the problem persists.");
                // The alert is shown only when the error formatter returned a message.
                if (showErrors && exceptionMessage != null)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", exceptionMessage, "OK"));
                }
            }
        }

        /// <summary>
        /// Unlike the Prefilled and RemindLater variants, this applies no time filter and simply
        /// takes the last New survey. showErrors defaults to false, so callers that omit it get no
        /// alerts.
        /// </summary>
        public static async Task ShowNewHotelSurveyAsync(bool showErrors = false)
        {
            List<HotelTransportAnsweredSurvey> newSurveys = await GetAnsweredHotelSurveysAsync(HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New, showErrors);
            if (newSurveys.IsNullOrEmpty())
            {
                if (showErrors)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "No new surveys. The survey may have already been answered, canceled, or set to remind you later. Contact the IT Help Desk if the problem persists.", "OK"));
                }
                return;
            }

            try
            {
                // The list is already known to be non-empty here, so this is null only if the
                // stored list itself holds a null entry.
                var survey = newSurveys.LastOrDefault();
                if (survey == null)
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "A valid new survey was not found. The survey may have already been answered, canceled, or set to remind you later. Contact the IT Help Desk if the problem persists.", "OK"));
                    }
                    return;
                }

                string error = await ShowHotelSurveyPageAsync(survey);
                if (!string.IsNullOrEmpty(error))
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", error, "OK"));
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                string exceptionMessage = ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "There was an exception while attempting to display a new Hotel Transportation Survey.", "Contact the IT Help Desk if the problem persists.");
                if (showErrors && exceptionMessage != null)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", exceptionMessage, "OK"));
                }
            }
        }

        /// <summary>
        /// Re-shows a survey the user postponed, once the configured reminder interval has passed.
        /// </summary>
        public static async Task ShowRemindLaterHotelSurveyAsync(bool showErrors)
        {
            List<HotelTransportAnsweredSurvey> remindLaterSurveys = await GetAnsweredHotelSurveysAsync(HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater, showErrors);
            if (remindLaterSurveys.IsNullOrEmpty())
            {
                if (showErrors)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "No remind me later surveys. The survey may have already been answered or canceled. Contact the IT Help Desk if the problem persists.", "OK"));
                }
                return;
            }

            try
            {
                var generalSettings = await GeneralSettingsRepository.Instance.GetAsync();
                // The interval is in minutes, comes from general settings, and is read each time
                // this method runs.
                int remindInterval = generalSettings.HotelSurveyRemindLaterMinutes;
                // A survey qualifies when it has a reminder time and at least the interval has
                // passed since then, both times truncated with a one-second span. For example,
                // with a 30-minute interval and a last reminder at 09:00:00, the survey is skipped
                // at 09:29:59 and chosen at 09:30:00. An interval of 0 makes every reminded survey
                // eligible.
                var survey = remindLaterSurveys.LastOrDefault(surv => surv.LastRemindedDateTime != DateTime.MinValue && (DateTime.UtcNow.Truncate(TimeSpan.FromSeconds(1)) - surv.LastRemindedDateTime.Truncate(TimeSpan.FromSeconds(1)) >= TimeSpan.FromMinutes(remindInterval)));
                if (survey == null)
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "A valid remind me later survey was not found. The survey may have already been answered or canceled. Contact the IT Help Desk if the problem persists.", "OK"));
                    }
                    return;
                }

                string error = await ShowHotelSurveyPageAsync(survey);
                if (!string.IsNullOrEmpty(error) && showErrors)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", error, "OK"));
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                if (showErrors)
                {
                    // This variant builds the exception message inline and shows it without the
                    // null check used in the other two show methods.
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "There was an exception while attempting to display a remind me later survey.", "Contact the IT Help Desk if the problem persists."), "OK"));
                }
            }
        }

        /// <summary>
        /// Returns an error only when the incoming survey's status is not Prefilled, New or
        /// RemindLater; otherwise it returns null, whether the page was pushed or skipped. Surveys
        /// are matched by NotificationId. A survey not yet stored is inserted first, and it is not
        /// pushed again if a survey with that id is already being displayed.
        /// </summary>
        public static async Task<string> ShowHotelSurveyPageAsync(HotelTransportAnsweredSurvey survey, RemoteNotification hotelSurveyRemoteNotification = null)
        {
            if (survey.Status != HotelTransportAnsweredSurvey.HotelTransSurveyStatus.Prefilled &&
                survey.Status != HotelTransportAnsweredSurvey.HotelTransSurveyStatus.New &&
                survey.Status != HotelTransportAnsweredSurvey.HotelTransSurveyStatus.RemindLater)
            {
                return "This survey appears to have already been completed. Contact the IT Help Desk if the problem persists.";
            }

            // Looks up an already stored survey with the same NotificationId, so a repeated push
            // notification does not create a second row.
            var existingSurvey = await App.HotelTransAnsweredSurveyRepo.AsQueryable().Where(x => x.NotificationId == survey.NotificationId).FirstOrDefaultAsync();
            if (existingSurvey == null)
            {
                // The insert runs through ExecuteSafeAsync, tagged with this method's name.
                await App.HotelTransAnsweredSurveyRepo.ExecuteSafeAsync(() => App.HotelTransAnsweredSurveyRepo.InsertAsync(survey), "ShowHotelSurveyPageAsync");
                Console.WriteLine($"New Hotel Survey received. NotificationId: {survey.NotificationId}");

                // This check applies only to a newly inserted survey. A survey already stored
                // skips it and is pushed again.
                var sameSurveys = App.CurrentlyDisplayedSurveys.Any(x => x.NotificationId == survey.NotificationId);
                if (sameSurveys)
                {
                    return null;
                }
            }
            else
            {
                Console.WriteLine($"Duplicate Hotel Survey received. NotificationId: {survey.NotificationId}");
            }

            // The stored record takes precedence, so the page shows the saved answers and status.
            // The status check above was applied to the incoming survey, not to this stored one.
            survey = existingSurvey ?? survey;

            // The page-load tracking event records the survey status being shown.
            await TrackingEventHelper.SaveTrackingEventAsync("HotelSurveyPage", Constants.TrackingEvent.Element.HotelSurveyPageLoaded, ElementType.PageLoad, survey.Status.ToString());

            // Pushed modally inside its own NavigationPage so the survey has a navigation bar with
            // the app's colours, separate from the main navigation stack.
            await App.AppNavPage.Navigation.PushModalAsync(new NavigationPage(new HotelSurveyPage(survey, hotelSurveyRemoteNotification))
            {
                BarBackgroundColor = ConstantColors.DalvinorBlueColor,
                BarTextColor = Color.White
            });

            return null;
        }

        /// <summary>
        /// Stores the registration ids that the service returned, one record per notification type.
        /// A null or empty list changes nothing. The current records are loaded once and shared by
        /// all five per-type saves.
        /// </summary>
        public static async Task SaveNotificationRegistrationResultsAsync(List<NotificationDeviceRegistration> registrations)
        {
            if (registrations.IsNotNullOrEmpty())
            {
                var oldRegistrations = await App.AzureNotificationRegistrationRepo.AllAsync();

                await SaveNotificationTypeRegistrationResultAsync(registrations, oldRegistrations, "Emergency");
                await SaveNotificationTypeRegistrationResultAsync(registrations, oldRegistrations, "Broadcast");
                await SaveNotificationTypeRegistrationResultAsync(registrations, oldRegistrations, "Control");
                await SaveNotificationTypeRegistrationResultAsync(registrations, oldRegistrations, "Remote");
                await SaveNotificationTypeRegistrationResultAsync(registrations, oldRegistrations, "User");
            }
        }

        /// <summary>
        /// Uses the first returned registration whose NotificationType matches the type, ignoring
        /// case. Nothing is written unless it has a non-empty RegistrationId, so a type that failed
        /// or was not sent keeps its old record. An existing record of that type is updated in
        /// place; otherwise a new one is inserted.
        /// </summary>
        private static async Task SaveNotificationTypeRegistrationResultAsync(List<NotificationDeviceRegistration> registrations, List<AzureNotificationRegistration> mobileRegistrations, string type)
        {
            var registrationType = registrations.FirstOrDefault(item => item.NotificationType.Equals(type, StringComparison.OrdinalIgnoreCase));
            if (!String.IsNullOrEmpty(registrationType?.RegistrationId))
            {
                // Stored types are matched by exact, case-sensitive comparison, unlike the lookup
                // in the returned list above.
                var regType = mobileRegistrations.FirstOrDefault(reg => reg.RegistrationType == type);
                string joinedTags = null;
                if (registrationType.Tags.IsNotNullOrEmpty())
                {
                    // Joined with ", " so that RegisterForNotificationsAsync can split the string
                    // back into the same array. Null or empty tags are stored as null.
                    joinedTags = string.Join(", ", registrationType.Tags);
                }
                if (regType != null)
                {
                    // Only the id and tags change on update; the stored LastNotificationTimestamp
                    // is kept.
                    regType.RegistrationId = registrationType.RegistrationId;
                    regType.RegistrationTags = joinedTags;
                    await App.AzureNotificationRegistrationRepo.ExecuteSafeAsync(async () => await App.AzureNotificationRegistrationRepo.UpdateAsync(regType), nameof(SaveNotificationTypeRegistrationResultAsync)); // Update existing record
                }
                else
                {
                    // Insert new record
                    await App.AzureNotificationRegistrationRepo.ExecuteSafeAsync(async () => await App.AzureNotificationRegistrationRepo.InsertAsync(new AzureNotificationRegistration()
                    {
                        RegistrationType = type,
                        RegistrationId = registrationType.RegistrationId,
                        RegistrationTags = joinedTags
                    }), nameof(SaveNotificationTypeRegistrationResultAsync));
                }
            }
        }

        /// <summary>
        /// Downloads a document, writes it to local storage, and returns the file record saved to
        /// the database, or null on any failure. The steps are: permission check, start the busy
        /// indicator, fetch with a timeout, validate the response, write the file, stop the
        /// indicator, save the record. Every return after the indicator starts sends "stop" first,
        /// so it is not left running.
        /// </summary>
        public static async Task<BaseFile> DownloadLinkClickDocumentAsync(string downloadUrl, FileType fileType, string pageName)
        {
            // Returns null without prompting while another permission request is still pending.
            if (NetworkHelper.PermissionCheckInProgress)
            {
                return null;
            }

            ServiceResult serviceResult;
            // Storage-write permission is required; refusal returns null. The helper's name
            // indicates it shows its own error message.
            if (!await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>())
            {
                return null;
            }

            // Start and stop messages go to subscribers of "StartStopActivityIndicator" and must
            // be sent in pairs.
            MessagingCenter.Send("start", "StartStopActivityIndicator");

            var fileServices = new FileServices();

            CancellationToken cancellationToken;

            #region Cancel Request

            // The source cancels itself after the configured network timeout, which bounds the
            // GetFileAsync call below.
            var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
            cancellationToken = cts.Token;

            if (cancellationToken.IsCancellationRequested)
            {
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "The document download has been canceled.", "OK"));

                MessagingCenter.Send("stop", "StartStopActivityIndicator");

                return null;
            }

            try
            {
                // Any exception here, including cancellation after the timeout, is reported to App
                // Center and shown as an alert instead of propagating.
                serviceResult = await fileServices.GetFileAsync(ServiceResult.FileEnum.DalvinorFile, cancellationToken, downloadUrl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR",
                    ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, "An error was thrown while attempting to download the document.",
                        "Try again and contact the IT Help Desk if the problem persists."),
                    "OK"));
                
                MessagingCenter.Send("stop", "StartStopActivityIndicator");

                return null;
            }

            #endregion

            #region Response Validation

            // Three checks in order: no result, a failed result whose ValidationErrors text is
            // shown, and a successful result without file bytes.
            if (serviceResult == null)
            {
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "No error was detected while retrieving the document but the response is empty.", "OK"));

                MessagingCenter.Send("stop", "StartStopActivityIndicator");

                return null;
            }

            if (!serviceResult.Result)
            {
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", serviceResult.ValidationErrors, "OK"));

                MessagingCenter.Send("stop", "StartStopActivityIndicator");

                return null;
            }

            if (serviceResult.FileBytes == null)
            {
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "The returned document appears to be empty.", "OK"));

                MessagingCenter.Send("stop", "StartStopActivityIndicator");

                return null;
            }

            #endregion

            // Spaces become underscores in the local file name, so "Site Map.pdf" is written as
            // "Site_Map.pdf".
            string filename = serviceResult.FileName.Replace(' ', '_');

            // Existence is checked on the lower-cased name. If the file exists, it is deleted,
            // then the bytes are written and the written path is excluded from device backup. The
            // stop message and the database save are issued after Exists returns, not from inside
            // its callback.
            _fileHelper.Exists(filename.ToLowerInvariant(), success =>
            {
                if (success)
                {
                    _fileHelper.DeleteFile(filename, null, fileType);
                }

                _fileHelper.WriteAllBytes(filename, serviceResult.FileBytes, filePath =>
                {
                    _fileHelper.SetSkipBackupAttribute(filePath, true);
                });
            });

            MessagingCenter.Send("stop", "StartStopActivityIndicator");

            // Both name arguments use the server's original file name rather than the underscored
            // one. The timestamp uses a 12-hour clock, so the "tt" AM/PM designator is what tells
            // morning from afternoon.
            return await DownloadHelper.SaveFileToDbAsync(serviceResult.FileName, serviceResult.FileName, DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss-tt"), serviceResult.ContentType, fileType);
        }

        /// <summary>
        /// Geolocator event handler that keeps the latest position in App.GeolocationData.
        /// RegisterForNotificationsAsync reads it to attach coordinates.
        /// </summary>
        public static void Geolocator_PositionChanged(object sender, Plugin.Geolocator.Abstractions.PositionEventArgs e)
        {
            App.GeolocationData = e.Position;
        }

        /// <summary>
        /// Returns true only when the server's required version is higher than this build. The flag
        /// is cleared first, so a call that is skipped (offline or already in progress) or that
        /// gets an unsuccessful response reports false.
        /// </summary>
        public static async Task<bool> CheckIfAppNeedsUpdate(CancellationToken cancellationToken)
        {
            App.DoesAppNeedUpdate = false;

            var iNativeHelper = DependencyService.Get<INativeHelper>();

            if (!_requiredAppUpdateVersionRequestIsInProgress && App.IsConnected)
            {
                _requiredAppUpdateVersionRequestIsInProgress = true;

                var apiServices = new DynamicServices();
                var response = await apiServices.GetRequiredAppUpdateVersionAsync(cancellationToken);

                _requiredAppUpdateVersionRequestIsInProgress = false;

                // A StatusCode of 1 is treated as success; any other value leaves the flag false.
                if (response.StatusCode == 1)
                {
                    var versionString = response.Object?.AppVersion;
                    if (!string.IsNullOrEmpty(versionString))
                    {
                        var appVersion = new Version(versionString.Replace('-','.'));
                        var thisVersion = new Version(iNativeHelper.GetBuildNumber().Replace('-', '.'));

                        App.DoesAppNeedUpdate = thisVersion < appVersion;
                    }
                }
            }

            return App.DoesAppNeedUpdate;
        }

        /// <summary>
        /// Clears App.DoesAppNeedUpdate, then fetches release notes for the given build when
        /// connected. When offline it returns an empty ReleaseNotesDto rather than null.
        /// </summary>
        public static async Task<ReleaseNotesDto> GetReleaseNotes(CancellationToken cancellationToken, string appBuild)
        {
            App.DoesAppNeedUpdate = false;

            var releaseNotes = new ReleaseNotesDto();

            var iNativeHelper = DependencyService.Get<INativeHelper>();

            if (App.IsConnected)
            {
                var apiServices = new DynamicServices();
                releaseNotes = await apiServices.GetReleaseNotes(cancellationToken, appBuild);
            }

            return releaseNotes;
        }

        /// <summary>
        /// Returns the RegistrationId of each stored registration record, in repository order.
        /// </summary>
        public static async Task<List<string>> GetRegistrationTag()
        {
            return (await App.AzureNotificationRegistrationRepo.AllAsync()).Select(x => x.RegistrationId).ToList();
        }

        /// <summary>
        /// Checks each stored registration id against the notification hub. On the first id the hub
        /// does not know, it records a tracking event, sends pending tracking events, and triggers
        /// one re-registration through GeneralSettingsViewModel. It then stops checking. The method
        /// is async void, so callers cannot await it or observe its exceptions.
        /// </summary>
        public static async void IsDeviceRegisteredForNotifications()
        {
            var _nativeHelper = DependencyService.Get<INativeHelper>();

            // A hub client is created from a connection string and hub name on each call.
            NotificationHubClient _client = Microsoft.Azure.NotificationHubs.NotificationHubClient
             .CreateClientFromConnectionString("Endpoint=sb://notifications.example/;SharedAccessKeyName=DefaultFullSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>",
              "<NOTIFICATION_HUB_NAME>");
            var tags = await GetRegistrationTag();
            foreach (var tag in tags)
            {
                if (!await _client.RegistrationExistsAsync(tag))
                {
                    //Not registered
                    //Track
                    var act = await App.AccountRepo.GetAsync(App.AccountId);
                    // Any platform other than Android is reported as iOS.
                    var pform = Xamarin.Essentials.DeviceInfo.Platform == Xamarin.Essentials.DevicePlatform.Android ? "Android" : "iOS";
                    // The event text carries the employee number, app build, platform, OS version
                    // and local time, so unregistered devices can be found in tracking data.
                    await TrackingEventHelper.TrackActivityAsync("CRITICAL: Device is not registered for push notifications, EmployeeId: " + act.EmployeeNumber
                        + ", AppVersion: " + _nativeHelper.GetBuildNumber()
                        + ", Platform: " + pform
                        + ", PlatformVersion: " + Xamarin.Essentials.DeviceInfo.VersionString
                        + ", Date: " + DateTime.Now.ToString());
                    await TrackingEventHelper.SendTrackingEventsAsync();

                    //Register
                    var generalSettingsMdl = new GeneralSettingsViewModel();
                    await generalSettingsMdl.UpdateNotificationRegistrationsAsync();
                    // One re-registration refreshes every notification type, so the remaining ids
                    // are not checked.
                    break;
                }
            }
        }

        /// <summary>
        /// Loads every stored survey and filters by status in memory. Returns null when the table
        /// is empty or the query throws, alerting only when showErrors is set. Otherwise it returns
        /// a list that may be empty when no survey has the requested status.
        /// </summary>
        private static async Task<List<HotelTransportAnsweredSurvey>> GetAnsweredHotelSurveysAsync(HotelTransportAnsweredSurvey.HotelTransSurveyStatus status, bool showErrors)
        {
            try
            {
                var answeredSurveys = await App.HotelTransAnsweredSurveyRepo.AllAsync();
                if (answeredSurveys.IsNullOrEmpty())
                {
                    if (showErrors)
                    {
                        Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", "Empty database. The survey may have already been answered, canceled, or set to remind you later. Contact the IT Help Desk if the problem persists.", "OK"));
                    }
                    return null;
                }

                var foundSurveys = answeredSurveys.Where(surv => surv.Status == status).ToList();
                return foundSurveys;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                if (showErrors)
                {
                    Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR", ErrorExtensions.GetInnerExceptionsForDebugOrQa(ex, string.Format("There was an exception while attempting to query for {0} Hotel Transportation Survey.", status.ToString()), "Contact the IT Help Desk if the problem persists."), "OK"));
                }
            }
            // Reached only after the catch block, so a failed query gives null, the same as an
            // empty table.
            return null;
        }
    }
}
