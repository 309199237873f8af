/*
 * Loads stored remote notifications for a list screen and, when asked, filters newly arrived ones
 * against tags that describe the signed-in user. RefreshRemoteNotificationListAsync reads every
 * notification from App.RemoteNotificationRepo and, when user info is stale, calls
 * GetUsersCurrentTagsAsync. That method gets the profile through GetUserInfoRequestAsync and
 * IDynamicServices, then turns roles, equipment, position, base, division and employee number into
 * "prefix:value" tags. New notifications the user's tags match are kept and marked not new, and
 * the others are deleted. Static helpers delete notifications or mark all new ones as seen, and
 * each notification handled this way is broadcast as a "NotificationSeen" message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.DalvinorServicesUserInfo;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Forms;
using static DALVINOR.MAP.Data.Models.ServiceResult;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <inheritdoc />
    /// <summary>
    ///     NotificationListViewModel
    /// </summary>
    [Obsolete("This class is obsolete as of 3.15.2021.  Please use NotificationsViewModel instead.")]
    public class NotificationListViewModel : ViewModelBase
    {
        private readonly IDynamicServices _dynamicService;

        /// <summary>
        /// Holds the list most recently returned by RefreshRemoteNotificationListAsync, in reversed
        /// order.
        /// </summary>
        public List<RemoteNotification> RemoteNotifications;

        /// <summary>
        /// The default constructor supplies a concrete DynamicServices, while the other overload
        /// accepts any IDynamicServices.
        /// </summary>
        public NotificationListViewModel() : this(new DynamicServices())
        {
        }

        public NotificationListViewModel(IDynamicServices dynamicServices)
        {
            _dynamicService = dynamicServices;
        }

        /// <summary>
        /// True only while GetUserInfoRequestAsync is awaiting the user info request.
        /// </summary>
        public bool IsInProgress { get; set; }

        public async Task<List<RemoteNotification>> RefreshRemoteNotificationListAsync(bool checkForValidTags)
        {
            var allNotifications = await App.RemoteNotificationRepo.AllAsync();

            // Filtering runs only when requested and when App.UserInfoRefreshTimeStamp is unset or
            // at least six hours old. Otherwise all stored notifications are returned unfiltered.
            if (checkForValidTags &&
                (App.UserInfoRefreshTimeStamp == DateTime.MinValue || App.UserInfoRefreshTimeStamp <=
                    DateTime.Now.Subtract(TimeSpan.FromHours(6))))
            {
                var allNewNotifications = allNotifications.Where(notif => notif.New == true).ToList();

                // A single new notification with empty tags needs no lookup. Two or more new ones
                // always trigger the tag request, even if their tags are empty.
                if (allNewNotifications.IsNotNullOrEmpty())
                    if (allNewNotifications.Count > 1 ||
                        (allNewNotifications.Count == 1 && !string.IsNullOrEmpty(allNewNotifications[0].Tags)))
                    {
                        var tagValuesList = await GetUsersCurrentTagsAsync();
                        if (tagValuesList == null)
                        {
                            // When tags could not be fetched, new notifications are left out of
                            // the returned list but stay in storage, still flagged as new.
                            allNotifications = allNotifications.Except(allNewNotifications).ToList();
                        }
                        else
                        {
                            foreach (var newNotification in allNewNotifications)
                            {
                                // A notification is kept when it has no tags, is a broadcast or
                                // emergency template, or carries a webcast, site alert or hotel
                                // survey tag. It is also kept when every comma-separated tag is
                                // among the user's tags, ignoring case. For example,
                                // "role:pilot,base:abc" is kept when the user has role:pilot and
                                // base:abc, and deleted when the user has base:xyz instead.
                                if (string.IsNullOrEmpty(newNotification.Tags) ||
                                    newNotification.Tags.Equals("template:broadcast",
                                        StringComparison.OrdinalIgnoreCase) ||
                                    newNotification.Tags.Equals("template:emergency",
                                        StringComparison.OrdinalIgnoreCase) ||
                                    newNotification.Tags.Contains("webcast:webcaston") ||
                                    newNotification.Tags.Contains("geofence:") || //Site alert
                                    newNotification.Tags.Contains("hotelsurvey:hotelsurveyon") || //Hotel Survey
                                    !newNotification.Tags.Split(',').Except(tagValuesList,
                                            StringComparer.OrdinalIgnoreCase)
                                        .Any())
                                {
                                    newNotification.New = false;
                                    await App.RemoteNotificationRepo.ExecuteSafeAsync(async () => await App
                                        .RemoteNotificationRepo
                                        .UpdateAsync(newNotification), nameof(RefreshRemoteNotificationListAsync));
                                }
                                else
                                {
                                    // Removing the notification from the list and deleting it from
                                    // the repository keeps the returned list and storage in step.
                                    allNotifications.Remove(newNotification);
                                    await App.RemoteNotificationRepo.DeleteAsync(newNotification);
                                }

                                // The message is sent for every new notification processed here,
                                // whether it was kept or deleted.
                                MessagingCenter.Instance.Send<BaseNotification>(newNotification, "NotificationSeen");
                            }
                        }
                    }
            }

            RemoteNotifications = allNotifications;
            // List.Reverse works in place, so the stored field and the returned value are the same
            // reversed list.
            RemoteNotifications.Reverse();

            return RemoteNotifications;
        }

        public static async Task DeleteAllRemoteNotificationsAsync()
        {
            await App.RemoteNotificationRepo.DeleteAllAsync();
        }

        public static async Task DeleteRemoteNotificationAsync(RemoteNotification remoteNotification)
        {
            await App.RemoteNotificationRepo.DeleteAsync(remoteNotification);
        }

        public static async Task MarkRemoteNotificationAsNotNewAsync()
        {
            try
            {
                // Only notifications still flagged as new are loaded, and each is updated and
                // broadcast separately. Any exception is reported to App Center and ends the loop.
                var newNotifications =
                    await App.RemoteNotificationRepo.GetAsync<RemoteNotification>(notif => notif.New == true);
                if (newNotifications.IsNotNullOrEmpty())
                    foreach (var remoteNotification in newNotifications)
                    {
                        remoteNotification.New = false;
                        await App.RemoteNotificationRepo.ExecuteSafeAsync(async () => await App.RemoteNotificationRepo
                            .UpdateAsync(remoteNotification), nameof(MarkRemoteNotificationAsNotNewAsync));
                        MessagingCenter.Instance.Send<BaseNotification>(remoteNotification, "NotificationSeen");
                    }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Returns null when user info cannot be obtained, which makes the caller hide new
        /// notifications. It returns an empty list when the profile has no roles, and a partial
        /// list when a regex times out.
        /// </summary>
        private async Task<List<string>> GetUsersCurrentTagsAsync()
        {
            var response = await GetUserInfoRequestAsync();

            // No alert is shown here, because GetUserInfoRequestAsync already shows one when the
            // request throws.
            if (response == null)
                return null;

            if (!response.Result)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await App.AppNavPage.CurrentPage.DisplayAlert("ERROR",
                        $"{response.ValidationErrors}\nNew notifications may not show up in list until this issue has been resolved. Contact the IT Help Desk if the problem persists.",
                        "OK"));
                return null;
            }

            if (string.IsNullOrEmpty(response.JsonResponse))
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await App.AppNavPage.CurrentPage.DisplayAlert("ERROR",
                        "User Tag Info in the response appears to be empty. New notifications may not show up in list until this issue has been resolved. Contact the IT Help Desk if the problem persists.",
                        "OK"));
                return null;
            }

            // ConfigureAwait(false) lets the rest of the method run off the UI thread, which is
            // why the alerts below are posted with BeginInvokeOnMainThread.
            var serializedData = await Task.Run(() => JsonConvert.DeserializeObject<DalvinorServicesProfileDto>(
                response.JsonResponse,
                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore})).ConfigureAwait(false);
            if (serializedData == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await App.AppNavPage.CurrentPage.DisplayAlert("ERROR",
                        "Deserialized User Tag Info in the response appears to be empty. New notifications may not show up in list until this issue has been resolved. Contact the IT Help Desk if the problem persists.",
                        "OK"));
                return null;
            }
            
            var tagList = new List<string>();
            if (serializedData.Roles == null)
                return tagList;
            try
            {

                foreach (var roles in serializedData.Roles)
                {
                    if (!string.IsNullOrEmpty(roles.RoleName))
                    {
                        // A leading "nc " is dropped, then the name is lowercased and every
                        // character other than word characters, @, #, -, . and : is removed. For
                        // example, "NC Flight Ops" becomes "role:flightops".
                        if (roles.RoleName.StartsWith("nc ", StringComparison.OrdinalIgnoreCase))
                            tagList.Add("role:" + Regex.Replace(roles.RoleName.Substring(3).ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]",
                                          string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase,
                                          Constants.RegexTimeout));
                        else
                            tagList.Add("role:" + Regex.Replace(roles.RoleName.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]",
                                          string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase,
                                          Constants.RegexTimeout));
                    }
                }
            }
            catch (RegexMatchTimeoutException ex)
            {
                Crashes.TrackError(ex);
                return tagList;
            }
            
            try
            {
                tagList.Add("equipment:" + Regex.Replace(serializedData.Equipment.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]", string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, Constants.RegexTimeout));
                tagList.Add("position:" + Regex.Replace(serializedData.Position.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]", string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, Constants.RegexTimeout));
                tagList.Add("base:" + Regex.Replace(serializedData.Base.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]", string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, Constants.RegexTimeout));
                tagList.Add("division:" + Regex.Replace(serializedData.Division.ToLowerInvariant(), @"[^\w_\@\#\-\.\:\-]", string.Empty, RegexOptions.CultureInvariant | RegexOptions.IgnoreCase, Constants.RegexTimeout));
                // The platform tag and the broadcast and emergency template tags are added without
                // conditions after the profile fields.
                tagList.Add("platform:" + ConstantNotifications.NotificationPlatform);
                tagList.Add("template:emergency");
                tagList.Add("template:broadcast");
            }
            catch (RegexMatchTimeoutException ex)
            {
                Crashes.TrackError(ex);
                return tagList;
            }

            try
            {
                // The employee id comes from the stored account for App.AccountId. If that lookup
                // fails, the tag is skipped and the list is still returned.
                tagList.Add("employeeid:" + (await App.GenericAccountRepo.GetAsync(App.AccountId)).EmployeeNumber.ToLowerInvariant());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            return tagList;
        }

        private async Task<ServiceResult> GetUserInfoRequestAsync()
        {
            ServiceResult serviceResult = null;

            try
            {
                IsInProgress = true;
                // The token cancels after ConstantNetworkSettings.RequestTimeout, and a timeout or
                // any other exception is tracked, shown to the user and results in null.
                serviceResult =
                    await _dynamicService.GetDynamicItemAsync(DynamicEnum.UserInfo,
                        new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Device.BeginInvokeOnMainThread(async () => await App.AppNavPage.CurrentPage.DisplayAlert("ERROR",
                    $"{ex.GetInnerExceptionsForDebugOrQa("An attempt to gather new User Profile information failed for unknown reasons.", "Try again and contact the IT Help Desk if the problem persists.")}",
                    "OK"));
            }
            finally
            {
                IsInProgress = false;
            }

            return serviceResult;
        }
    }
}
