/*
 * Checks whether the user's remote profile carries a new mailing address or email and, after
 * asking on a page, copies it into the locally stored expense profile.
 * CheckForNewProfileInfoAndPromptToUpdateLocalDB reads the local profile, fetches the remote one
 * through IDynamicService, converts and compares them, prompts, then stores a snapshot in app
 * settings so the same remote data does not prompt again. The fetched profile and its fetch time
 * are static and shared by all instances, which limits fetches to one per 15 minutes.
 */
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
	public class ProfileSyncingHelper
	{
        /// <summary>
        /// This settings key is the constant's own name; its value is the concatenated snapshot of
        /// the last remote profile the user was prompted about.
        /// </summary>
        private const string ProfileSyncingHelper_LastProfileInfo = nameof(ProfileSyncingHelper_LastProfileInfo);

        /// <summary>
        /// Because this is static, every instance shares the fetched profile for the life of the
        /// process.
        /// </summary>
        private static UserProfile CachedUserProfile = null;
        /// <summary>
        /// The stamp is set when a request starts, not when it succeeds, so a failed fetch also
        /// blocks retries until RefreshTimeout, 15 minutes, has passed.
        /// </summary>
        private static DateTime UserInfoRefreshTimeStamp = DateTime.MinValue;
        private static readonly TimeSpan RefreshTimeout = TimeSpan.FromMinutes(15);

        private IDynamicService _dynamicService;
        /// <summary>
        /// Unlike the cache, this flag belongs to each instance, so it only blocks checks on the
        /// same helper while its own request runs.
        /// </summary>
        private bool IsInProgress
        {
            get;
            set;
        }

        public ProfileSyncingHelper() : this(new DynamicService())
        {
        }

        public ProfileSyncingHelper(IDynamicService dynamicService)
        {
            _dynamicService = dynamicService;
        }

        /// <summary>
        /// A prompt appears only when the remote data differs from the stored snapshot and, after
        /// trimming, from the local profile. The snapshot is saved whatever the answer, so
        /// answering No also stops prompts for that same data. With no local profile,
        /// IsNewProfileInfo returns false and no prompt appears.
        /// </summary>
        public async Task CheckForNewProfileInfoAndPromptToUpdateLocalDB(Page page)
        {
            // Every exception is swallowed, so a failed fetch, conversion, prompt or save ends the
            // check silently with no alert.
            try
            {
                // See if check should be skipped
                if (ShouldProfileCheckBeSkipped())
                {
                    return;
                }

                // Get local profile info
                var localExpenseProfile = await GetLocalExpenseProfileAsync();

                // Get remote profile info
                var remoteExpenseProfile = await GetRemoteUserProfileAndConvertToExpenseProfile(localExpenseProfile);

                // See if the remote profile info is new
                if (!HasUserSyncedThisProfileInfoBefore(remoteExpenseProfile) && IsNewProfileInfo(localExpenseProfile, remoteExpenseProfile))
                {
                    // Create message
                    var expenseAddress = GetAddessForAlert(remoteExpenseProfile);

                    // Prompt for new profile
                    if (await page.DisplayAlert("ALERT", "New user profile information has been retrieved:\n " + expenseAddress + " Do you want to uses this as your maling address for expense claims?", "Yes", "No"))
                    {
                        // Update local database
                        await UpdateLocalProfileAddress(localExpenseProfile, remoteExpenseProfile);
                    }

                    // Save new profile info locally to prevent the prompt from being called on each refresh
                    SaveCopyOfProfileInfo(remoteExpenseProfile);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns false if either profile is null; otherwise any of the five fields differing
        /// after trimming counts as new, so "Main St " against "Main St" alone does not.
        /// </summary>
        private bool IsNewProfileInfo(ExpenseProfile localExpenseProfile, ExpenseProfile remoteExpenseProfile)
        {
            return localExpenseProfile != null && remoteExpenseProfile != null
                ? localExpenseProfile.Address.Trim() != remoteExpenseProfile.Address.Trim()
                || localExpenseProfile.City.Trim() != remoteExpenseProfile.City.Trim()
                || localExpenseProfile.State.Trim() != remoteExpenseProfile.State.Trim()
                || localExpenseProfile.ZipCode.Trim() != remoteExpenseProfile.ZipCode.Trim()
                || localExpenseProfile.EmailAddress.Trim() != remoteExpenseProfile.EmailAddress.Trim()
                : false;
        }

        /// <summary>
        /// This compares the raw, untrimmed concatenation, so whitespace changes that
        /// IsNewProfileInfo ignores still count as unseen here.
        /// </summary>
        private bool HasUserSyncedThisProfileInfoBefore(ExpenseProfile remoteExpenseProfile)
        {
            var combineLastSetting = App.SettingsInstance.GetValueOrDefault(ProfileSyncingHelper_LastProfileInfo, string.Empty);
            var combinedRemoteProfileInfo = CombineProfileInfo(remoteExpenseProfile);
            return combineLastSetting == combinedRemoteProfileInfo;
        }

        private void SaveCopyOfProfileInfo(ExpenseProfile remoteExpenseProfile)
        {
            var combinedRemoteProfileInfo = CombineProfileInfo(remoteExpenseProfile);
            App.SettingsInstance.AddOrUpdateValue(ProfileSyncingHelper_LastProfileInfo, combinedRemoteProfileInfo);
        }

        /// <summary>
        /// Joins the five fields in a fixed order with no separator or trimming; saving and
        /// checking the snapshot both rely on this same form.
        /// </summary>
        private string CombineProfileInfo(ExpenseProfile remoteExpenseProfile)
        {
            var combinedBuilder = remoteExpenseProfile.Address + remoteExpenseProfile.City + remoteExpenseProfile.State + remoteExpenseProfile.ZipCode + remoteExpenseProfile.EmailAddress;
            return combinedBuilder;
        }

        private string GetAddessForAlert(ExpenseProfile expenseProfile)
        {
            var expenseAddress = new System.Text.StringBuilder();
            expenseAddress.AppendLine(expenseProfile.Address);
            expenseAddress.AppendLine(expenseProfile.City + ", " + expenseProfile.State + " " + expenseProfile.ZipCode);
            expenseAddress.AppendLine(expenseProfile.EmailAddress);
            return expenseAddress.ToString();
        }

        /// <summary>
        /// Copies the five address and email fields into the local object in place, then saves it
        /// through the repository's ExecuteSafeAsync wrapper; nothing happens when either profile
        /// is null.
        /// </summary>
        private async Task UpdateLocalProfileAddress(ExpenseProfile currentExpenseProfile, ExpenseProfile newExpenseProfile)
        {
            if (currentExpenseProfile != null && newExpenseProfile != null)
            {
                // Update local expense profile object
                currentExpenseProfile.Address = newExpenseProfile.Address;
                currentExpenseProfile.City = newExpenseProfile.City;
                currentExpenseProfile.State = newExpenseProfile.State;
                currentExpenseProfile.ZipCode = newExpenseProfile.ZipCode;
                currentExpenseProfile.EmailAddress = newExpenseProfile.EmailAddress;

                // Save changes
                await App.ExpenseProfileRepo.ExecuteSafeAsync(async () => {
                    return await App.ExpenseProfileRepo.UpdateAsync(currentExpenseProfile);
                }
                , "UpdateLocalProfileAddress");
            }
        }

        /// <summary>
        /// Returns false, letting the check run, only when the app is online, this instance has no
        /// request running, and the last fetch was never made or is at least 15 minutes old; a
        /// fetch 14 minutes ago means skip.
        /// </summary>
        private bool ShouldProfileCheckBeSkipped()
        {
            if (App.IsConnected)
            {
                // Dont refresh the cached user profile within this time frame
                if (IsInProgress != true && (UserInfoRefreshTimeStamp == DateTime.MinValue || UserInfoRefreshTimeStamp <= DateTime.UtcNow.Subtract(RefreshTimeout)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null when App.ExpenseProfileId is -1; otherwise returns the first stored
        /// profile, or null if none is stored.
        /// </summary>
        public async Task<ExpenseProfile> GetLocalExpenseProfileAsync()
        {
            // Check if local profile has been registered
            var expenseProfileId = App.ExpenseProfileId;
            if (expenseProfileId == -1)
            {
                return null;
            }

            // Get local profile info
            var expenseProfiles = await App.ExpenseProfileRepo.AllAsync();
            var localExpenseProfile = System.Linq.Enumerable.FirstOrDefault(expenseProfiles);

            return localExpenseProfile;
        }

        public async Task<ExpenseProfile> GetRemoteUserProfileAndConvertToExpenseProfile(ExpenseProfile currentProfile)
        {
            // Get remote profile info
            var remoteProfile = await GetUserProfileAsync();
            if (remoteProfile == null)
            {
                return null;
            }

            // Convert to lean profile type
            return ExpenseProfile.TransformExpenseProfileUserInfo(remoteProfile, currentProfile);
        }

        /// <summary>
        /// Offline, this returns the cache without a request. Online, it fetches only when the
        /// cache is empty or stale, and keeps the previous cache when the request fails or returns
        /// an empty body.
        /// </summary>
        public async Task<UserProfile> GetUserProfileAsync()
        {
            if (App.IsConnected)
            {
                // Dont refresh the cached user profile within this time frame
                if (CachedUserProfile == null || UserInfoRefreshTimeStamp == DateTime.MinValue || UserInfoRefreshTimeStamp <= DateTime.UtcNow.Subtract(RefreshTimeout))
                {
                    UserInfoRefreshTimeStamp = DateTime.UtcNow;
                    var result = await SendUserInfoRequestAsync();
                    if (result.Result == false)
                    {
                        return CachedUserProfile;
                    }
                    var strResult = result.JsonResponse;
                    if (string.IsNullOrEmpty(strResult))
                    {
                        return CachedUserProfile;
                    }
                    // Deserialisation runs on the thread pool, and ConfigureAwait(false) lets the
                    // assignment and return continue off the calling thread.
                    CachedUserProfile = await Task.Run(() =>
                    {
                        return JsonConvert.DeserializeObject<UserProfile>(strResult);
                    }).ConfigureAwait(false);
                }
            }
            return CachedUserProfile;
        }

        /// <summary>
        /// Marks this instance busy for the request, which is bounded by
        /// ConstantNetworkSettings.RequestTimeout; finally clears the flag on every path, and any
        /// exception becomes a failed UserInfo ServiceResult.
        /// </summary>
        private async Task<ServiceResult> SendUserInfoRequestAsync()
        {
            try
            {
                IsInProgress = true;
                var cancelSource = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
                return await _dynamicService.GetDynamicItemAsync(ServiceResult.DynamicEnum.UserInfo, cancelSource.Token);
            }
            catch (Exception)
            {
                return new ServiceResult() { Result = false, DyanmicType = ServiceResult.DynamicEnum.UserInfo, ValidationErrors = "An attempt to gather new Expense Profile information failed for unknown reasons." };
            }
            finally
            {
                IsInProgress = false;
            }
        }
    }
}
