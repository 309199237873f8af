/*
 * Wraps a notification web service for the inbox. Most calls serialize their arguments to JSON and
 * send them through the private PostToClient, then turn the reply into models; when anything fails
 * they log and return an empty or default value. PostToClient and GetNotificationMessages each
 * take a client, add a bearer header built from the first stored account and the token service,
 * and run the request under the shared resilience policy with one timeout.
 * CreateLocalNotifications schedules device notifications through the notification manager, saves
 * each scheduled one to the inbox repository, and is guarded by a busy flag. Three methods read
 * and write a local message cache instead of the network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DALVINOR.MAP.Services;
using System.Threading;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Logging;

namespace DALVINOR.MAP.Helpers
{
    public class NotificationAPIHelper : INotificationAPI
    {
        private readonly INotificationManager _notificationManager;
        private readonly IResiliencePolicyRegistry _resiliencePolicyRegistry;
        private readonly ITokenService _tokenService;
        private readonly IAccountRepository _accountRepo;
        /// <summary>
        /// Set while CreateLocalNotifications runs, so a call that arrives during that time returns
        /// at once without scheduling anything.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Only the parameterless constructor assigns this, so an instance built through the
        /// injecting constructor keeps it null; no method in this class reads it.
        /// </summary>
        public ILogger Log { get; }

        /// <summary>
        /// Chains to the injecting constructor with the shared singletons and a new TokenService,
        /// then sets Log, which that constructor leaves unset.
        /// </summary>
        public NotificationAPIHelper()
          : this(
                global::DALVINOR.MAP.Infrastructure.NotificationManager.Instance,
                ResiliencePolicyRegistry.Instance,
                new TokenService(),
                AccountRepository.Instance)
        {
            Log = Logger.Instance;

        }

        /// <summary>
        /// A field initializer, so both constructors get their own cache service instance; the
        /// three cache methods near the end all use it.
        /// </summary>
        private readonly InboxNotificationMessagesService _notificationMessageCache = new InboxNotificationMessagesService();

        /// <summary>
        /// Testable constructor supporting dependency injection.
        /// </summary>
        public NotificationAPIHelper(
            INotificationManager notificationManager,
            IResiliencePolicyRegistry resiliencePolicyRegistry,
            ITokenService tokenService,
            IAccountRepository accountRepo)
        {
            _notificationManager = notificationManager;
            _resiliencePolicyRegistry = resiliencePolicyRegistry;
            _tokenService = tokenService;
            _accountRepo = accountRepo;
        }

        /// <summary>
        /// Unlike the other calls, failures here are not caught. A timeout, a non-success status or
        /// a missing account reach the caller as exceptions. The user id is posted as a JSON
        /// string, so an id of 42 becomes the quoted body "42".
        /// </summary>
        public async Task<string> GetNotificationMessages(string url, string userId)
        {
            HttpClient apiGetMessages = HttpClientFactory.Instance.CreateHttpClient();
            string json = JsonConvert.SerializeObject(userId);

            // One token source bounds the whole call, so RequestTimeout covers fetching the token
            // and every retry of the policy together, not each attempt separately.
            using (CancellationTokenSource cts =
                   new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
            {
                await AddAuthenticationHeader(apiGetMessages, cts.Token);

                using (var response = await _resiliencePolicyRegistry
                           .GetStandardHttpResilienceWithResponse()
                           .ExecuteAsync(async () =>
                           {
                               // Content is created and disposed inside the retried delegate, so
                               // each attempt sends a fresh body instead of one already disposed
                               // by an earlier try.
                               using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                                   return await apiGetMessages.PostAsync(url, content, cts.Token);
                           }))
                {
                    // Throws on a non-2xx status once the policy has stopped retrying and returned
                    // its last response.
                    response.EnsureSuccessStatusCode();
                    return await response.Content.ReadAsStringAsync();
                }
            }
        }

        /// <summary>
        /// Any failure is logged and the empty list is returned, so a caller cannot tell an error
        /// from having no categories.
        /// </summary>
        public async Task<List<NotificationCategoryDto>> GetCategoryList()
        {
            var categoryList = new List<NotificationCategoryDto>();

            try
            {
                // categoryList is still empty here, so the request body is always "[]"; the reply
                // then replaces the list.
                string json = JsonConvert.SerializeObject(categoryList);
                categoryList = JsonConvert.DeserializeObject<List<NotificationCategoryDto>>(
                                   await PostToClient("https://notifications.example/" + Constants.GetCategoryList, json))
                               ?? new List<NotificationCategoryDto>();
            }
            catch (Exception exception)
            {
                // The tracking task is discarded rather than awaited, so logging runs in the
                // background and does not delay the return.
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetCategoryList" + exception.Message);
            }

            return categoryList;
        }

        public async Task<List<string>> GetHelpContext()
        {
            var helpItemList = new List<string>();

            try
            {
                // The body is the literal name serialized as a quoted JSON string, not any real
                // parameter.
                string json = JsonConvert.SerializeObject("GetHelpContext");
                helpItemList = JsonConvert.DeserializeObject<List<string>>(
                                   await PostToClient("https://notifications.example/" + Constants.GetHelpContext, json))
                               ?? new List<string>();
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetHelpContext" + exception.Message);
            }

            return helpItemList;
        }

        /// <summary>
        /// Returns null when the request fails, and an empty NotificationSync for an empty answer;
        /// callers must handle both.
        /// </summary>
        public async Task<NotificationSync> PostNotificationSync(long maxMessageId, long lastUpdatedMessageId,
                                                                 int quantity, List<string> messageFlags)
        {
            // Stays null if PostToClient throws. Only a call that succeeds with an empty or "null"
            // reply reaches the ?? and gets a new, empty NotificationSync.
            NotificationSync notificationSync = null;

            try
            {
                var request = new InboxSyncRequest
                {
                    MaxMessageId = maxMessageId,
                    LastUpdatedMessageId = lastUpdatedMessageId,
                    Quantity = quantity,
                    NotificationFlags = messageFlags
                };

                string json = JsonConvert.SerializeObject(request);
                notificationSync = JsonConvert.DeserializeObject<NotificationSync>(
                                   await PostToClient("https://notifications.example/"
                                   + Constants.PostNotificationSync, json))
                                   ?? new NotificationSync();
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper PostNotificationSync " + exception.Message);
            }

            return notificationSync;
        }

        /// <summary>
        /// Sends no request: it records a warning and returns an empty NotificationSync, never
        /// null, unlike PostNotificationSync.
        /// </summary>
        [Obsolete("PostPeekSyncNotifications is deprecated, please use PostNotificationSync instead.")]
        public async Task<NotificationSync> PostPeekSyncNotifications(long maxMessageId, long lastUpdatedMessageId,
                                                                      int quantity, List<string> messageFlags)
        {
            NotificationSync notificationSync = new NotificationSync();
            await TrackingEventHelper.TrackActivityAsync("WARNING: Inbox API Helper PostPeekSyncNotifications is Obsolete.");
            return notificationSync;
        }

        /// <summary>
        /// The arguments go into the path. For example, messageid "120", quantity 20 and filter
        /// "all" give the endpoint constant followed by 120/20/all. memberid is posted raw as the
        /// body, without JSON encoding.
        /// </summary>
        public async Task<List<NotificationDto>> GetNotificationsRange(string messageid, int quantity,
                                                                       string memberid, string filter)
        {
            var newRange = new List<NotificationDto>();

            try
            {
                newRange = JsonConvert.DeserializeObject<List<NotificationDto>>(
                               await PostToClient(
                                   $"https://notifications.example/{Constants.GetNotificationsRange}{messageid}/{quantity}/{filter}",
                                   memberid))
                           ?? new List<NotificationDto>();
            }
            catch (Exception e)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetNotificationsRange" + e.Message);
            }

            return newRange;
        }

        /// <summary>
        /// A GET with memberid appended to the path and no body. It never calls
        /// AddAuthenticationHeader, so it sends only the headers the factory client already has.
        /// </summary>
        public async Task<NotificationMessageCount> GetNotificationCounts(string memberid)
        {
            var messageCounts = new NotificationMessageCount();

            try
            {
                HttpClient apiGetType = HttpClientFactory.Instance.CreateHttpClient();

                // As elsewhere, this single timeout covers all retries of the GET, not just one
                // attempt.
                using (CancellationTokenSource cts =
                       new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                {
                    using (HttpResponseMessage response = await _resiliencePolicyRegistry
                               .GetStandardHttpResilienceWithResponse()
                               .ExecuteAsync(async () =>
                               {
                                   string url = "https://notifications.example/"
                                                + Constants.GetNotificationCounts + memberid;
                                   return await apiGetType.GetAsync(url, cts.Token);
                               }))
                    {
                        response.EnsureSuccessStatusCode();
                        string stringContent = await response.Content.ReadAsStringAsync();
                        // A "null" reply falls back to a new count object. On any failure the
                        // default object from the top is returned instead.
                        messageCounts = JsonConvert.DeserializeObject<NotificationMessageCount>(stringContent)
                                        ?? new NotificationMessageCount();
                    }
                }
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetNotificationCounts" + exception.Message);
            }

            return messageCounts;
        }

        /// <summary>
        /// The envelope goes into the path and the body is empty. On failure it returns 0, which
        /// callers cannot tell apart from a real 0 answer.
        /// </summary>
        public async Task<int> SyncSingleMessageFlags(string msgEnvelope)
        {
            int returnValue = 0;

            try
            {
                returnValue = JsonConvert.DeserializeObject<int>(
                    await PostToClient($"https://notifications.example/{Constants.SyncSingleMessageFlags}{msgEnvelope}", string.Empty));
            }
            catch (Exception exception)
            {
                // Awaited here, unlike the other error logs, so the method returns only after the
                // tracking call finishes.
                await TrackingEventHelper.TrackActivityAsync(
                    "ERROR: Inbox API Helper SyncSingleMessageFlags" + exception.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Stops at the first notification that cannot be scheduled. Notifications already handled
        /// stay scheduled and stored, and the rest of the list is left untouched.
        /// </summary>
        public async Task CreateLocalNotifications(List<InboxNotificationData> notificationList, string userID)
        {
            if (_isBusy)
                return;

            try
            {
                _isBusy = true;

                foreach (InboxNotificationData notif in notificationList)
                {
                    // Replaces the body with the text element chosen by the shared helper. An
                    // empty result gets a generic fallback so the device never shows a blank
                    // notification.
                    notif.MsgBody = SharedNotificationHelper.GetBestMotificationTextElement(notif.MsgBody);
                    if (string.IsNullOrEmpty(notif.MsgBody))
                        notif.MsgBody = "Inbox Notification Received";

                    // The message id is cast to int and used as the device notification id.
                    int scheduleResult = _notificationManager.ScheduleNotification(
                        (int)notif.MsgId, notif.Subject, notif.MsgBody, notif.Category);

                    // NOTES: A negative result did not schedule the notification.
                    if (scheduleResult >= 0)
                    {
                        // Stored only after scheduling succeeded, so this method never saves a
                        // notification the device did not accept.
                        await App.InboxNotificationRepository.ExecuteSafeAsync(
                            async () => await App.InboxNotificationRepository.InsertAsync(notif),
                            "CreateLocalNotifications");

                        await TrackingEventHelper.TrackActivityAsync(
                            $"Inbox local notification created: {notif.MsgId}, Subject: {notif.Subject}");

                        // With debug background logging on, tracked events are sent after every
                        // notification rather than left queued.
                        if (App.InboxDebugBackgroundLogging)
                            await TrackingEventHelper.SendTrackingEventsAsync();
                    }
                    else
                    {
                        // -1 is reported as a permission problem. Any other negative result, such
                        // as -2, gets the generic message.
                        string message = scheduleResult == -1
                            ? "Missing notification permission"
                            : "Could not create local notification";

                        await TrackingEventHelper.TrackActivityAsync(
                            $"Error: {message} for user: {userID}, MsgId: {notif.MsgId}, Subject: {notif.Subject}");

                        // The finally block still clears _isBusy, but this return skips the count
                        // message after it.
                        return;
                    }
                }
            }
            catch (Exception)
            {
                // The exception is swallowed, so execution continues to the count message below.
                await TrackingEventHelper.TrackActivityAsync("Error in CreateLocalNotifications for user: " + userID);
            }
            finally
            {
                _isBusy = false;
            }

            // Logs the size of the input list, not how many notifications were actually scheduled.
            await TrackingEventHelper.TrackActivityAsync(
                $"Inbox local notifications for user: {notificationList.Count}");
        }

        /// <summary>
        /// Both flags are set on the caller's object before saving, so the stored copy is marked as
        /// modified and as received on the device.
        /// </summary>
        public async Task StoreInMessageCache(NotificationMessage msg)
        {
            msg.IsModified = msg.MobileReceived = true;
            await _notificationMessageCache.SaveNotificationMessageToStorageAsync(msg);
        }

        public async Task<NotificationMessage> GetMessageFromNotificationMessageCacheById(long msgId) =>
            await _notificationMessageCache.GetNotificationMessageFromStorageAsync(msgId);

        public async Task<NotificationMessage> GetMaxMsgIdMessageFromNotificationMessageCache() =>
            await _notificationMessageCache.GetMaxMessageIdFromCacheAsync();


        /// <summary>
        /// Returns the parsed response on success. A server-reported error is thrown into the catch
        /// and comes back prefixed; for example, an error of "denied" becomes "Error setting
        /// message flags:denied".
        /// </summary>
        public async Task<ResponseBool> SetMessageFlags(NotificationDto notif)
        {
            var resp = new ResponseBool();

            try
            {
                string json = JsonConvert.SerializeObject(notif);
                resp = JsonConvert.DeserializeObject<ResponseBool>(
                           await PostToClient("https://notifications.example/" + Constants.SetMessageFlags, json))
                       ?? new ResponseBool();

                // Throwing here sends server errors down the same path as transport errors, so
                // both are logged and prefixed the same way.
                if (resp.error != null)
                    throw new Exception(resp.error);

                return resp;
            }
            catch (Exception exception)
            {
                string tempString = "Error setting message flags:" + exception.Message;
                // If PostToClient threw, resp is still the empty object from the top, so it
                // carries only this error text.
                resp.error = tempString;

                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper SetMessageFlags" + exception.Message);
                return resp;
            }
        }

        /// <summary>
        /// The body is a bare "-" sent with a JSON content type, not a serialized value.
        /// </summary>
        public async Task<List<MobileMemberFeatureDto>> GetFeatureStatusList()
        {
            var memberFeatures = new List<MobileMemberFeatureDto>();

            try
            {
                memberFeatures = JsonConvert.DeserializeObject<List<MobileMemberFeatureDto>>(
                                     await PostToClient("https://notifications.example/" + Constants.GetFeatureStatusList, "-"))
                                 ?? new List<MobileMemberFeatureDto>();
            }
            catch (Exception e)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetFeatureStatusList" + e.Message);
            }

            return memberFeatures;
        }

        /// <summary>
        /// featureId goes both into the path and into the body. For 5, the URL ends in 5 and the
        /// body is 5.
        /// </summary>
        public async Task<ResponseBool> SetFeatureStatus(int featureId)
        {
            var resp = new ResponseBool();

            try
            {
                string json = JsonConvert.SerializeObject(featureId);
                resp = JsonConvert.DeserializeObject<ResponseBool>(
                           await PostToClient("https://notifications.example/"
                                              + Constants.SetFeatureStatus
                                              + $"{featureId}", json))
                       ?? new ResponseBool();

                if (resp.error != null)
                    throw new Exception(resp.error);

                return resp;
            }
            catch (Exception exception)
            {
                string tempString = "Error setting feature status:" + exception.Message;
                resp.error = tempString;

                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper SetFeatureStatus" + exception.Message);
                return resp;
            }
        }

        /// <summary>
        /// memberid is posted as a quoted JSON string, and any failure gives an empty list.
        /// </summary>
        public async Task<List<SubscriptionsDto>> GetSubscriptions(string memberid)
        {
            var subscriptionList = new List<SubscriptionsDto>();

            try
            {
                string json = JsonConvert.SerializeObject(memberid);
                subscriptionList = JsonConvert.DeserializeObject<List<SubscriptionsDto>>(
                                       await PostToClient("https://notifications.example/" + Constants.GetSubscriptions, json))
                                   ?? new List<SubscriptionsDto>();
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetSubscriptions" + exception.Message);
            }

            return subscriptionList;
        }

        /// <summary>
        /// The dictionary keys come straight from the server reply. Failure or a "null" reply gives
        /// an empty dictionary.
        /// </summary>
        public async Task<Dictionary<string, CategoryDictionary>> GetSubcategoryDictionary(string memberid)
        {
            var categoryDictionary = new Dictionary<string, CategoryDictionary>();

            try
            {
                string json = JsonConvert.SerializeObject(memberid);
                categoryDictionary = JsonConvert.DeserializeObject<Dictionary<string, CategoryDictionary>>(
                                         await PostToClient("https://notifications.example/" + Constants.GetSubCategoryDictionary, json))
                                     ?? new Dictionary<string, CategoryDictionary>();
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper GetSubcategoryDictionary" + exception.Message);
            }

            return categoryDictionary;
        }

        /// <summary>
        /// Unlike SetMessageFlags, an error the server puts in resp.error is returned unchanged,
        /// with no prefix and no logging. Only exceptions get the prefixed text.
        /// </summary>
        public async Task<ResponseBool> PurgeDeletedMessages(string memberid)
        {
            var resp = new ResponseBool();

            try
            {
                string json = JsonConvert.SerializeObject(memberid);
                resp = JsonConvert.DeserializeObject<ResponseBool>(
                           await PostToClient("https://notifications.example/" + Constants.PurgeDeletedMessages, json))
                       ?? new ResponseBool();
            }
            catch (Exception exception)
            {
                resp.error = "Error purging deleted messages:" + exception.Message;
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper PurgeDeletedMessages" + exception.Message);
            }

            return resp;
        }

        /// <summary>
        /// Same pattern as PurgeDeletedMessages: server-reported errors pass through untouched, and
        /// exceptions are turned into a prefixed error.
        /// </summary>
        public async Task<ResponseBool> RestoreAllDeletedNotifications(string userId)
        {
            var resp = new ResponseBool();

            try
            {
                string json = JsonConvert.SerializeObject(userId);
                resp = JsonConvert.DeserializeObject<ResponseBool>(
                           await PostToClient("https://notifications.example/" + Constants.RestoreAllDeletedNotifications, json))
                       ?? new ResponseBool();
            }
            catch (Exception exception)
            {
                resp.error = "Error restoring deleted notifications:" + exception.Message;
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper RestoreAllDeletedNotifications" + exception.Message);
            }

            return resp;
        }

        /// <summary>
        /// True means the request succeeded; a failed one reaches the catch and gives false. The
        /// response body is ignored.
        /// </summary>
        public async Task<bool> SetSubscription(string userId, int subscriptionId, bool optIn)
        {
            try
            {
                string json = JsonConvert.SerializeObject(userId);

                await PostToClient("https://notifications.example/"
                                   + Constants.SetSubscription +
                                   $"{userId}/{subscriptionId}/{optIn}", json);
            }
            catch (Exception exception)
            {
                string tempString = "Error setting the subscription opt in flag:" + exception.Message;
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper SetSubscription" + exception.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null after logging when the factory throws, so PostToClient can skip the request
        /// instead of failing.
        /// </summary>
        private HttpClient AcquirePostClient()
        {
            try
            {
                return HttpClientFactory.Instance.CreateHttpClient();
            }
            catch (Exception exception)
            {
                _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper AcquirePostClient" + exception.Message);
                return null;
            }
        }

        /// <summary>
        /// Any failure, including a timeout, a non-success status or a missing account, is logged
        /// and thrown on to the caller's catch.
        /// </summary>
        private async Task<string> PostToClient(string fullUrl, string json)
        {
            // With no client, nothing is sent and the empty string is returned; callers then
            // deserialize that empty text.
            var apiPostClient = AcquirePostClient();
            string stringContent = string.Empty;

            if (apiPostClient != null)
            {
                try
                {
                    using (CancellationTokenSource cts =
                           new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                    {
                        // Uses the same cancellation token, so a slow token fetch counts against
                        // the request timeout.
                        await AddAuthenticationHeader(apiPostClient, cts.Token);

                        using (HttpResponseMessage response = await _resiliencePolicyRegistry
                                   .GetStandardHttpResilienceWithResponse()
                                   .ExecuteAsync(async () =>
                                   {
                                       using (var content = new StringContent(json, Encoding.UTF8, "application/json"))
                                           return await apiPostClient.PostAsync(fullUrl, content, cts.Token);
                                   }))
                        {
                            response.EnsureSuccessStatusCode();
                            stringContent = await response.Content.ReadAsStringAsync();
                        }
                    }
                }
                catch (Exception exception)
                {
                    _ = TrackingEventHelper.TrackActivityAsync("ERROR: Inbox API Helper PostToClient" + exception.Message);
                    // Rethrowing with throw keeps the original stack trace and lets each caller's
                    // own catch apply its fallback value.
                    throw;
                }

            }

            return stringContent;
        }

        private async Task AddAuthenticationHeader(HttpClient httpClient, CancellationToken cancellationToken)
        {
            // First() throws when no account is stored; PostToClient logs it and throws it on, as
            // GetNotificationMessages lets it propagate.
            var account = (await _accountRepo.AllAsync()).First();
            // The token is requested for the notification resource using the first account's
            // employee number and stored password.
            var token = await _tokenService.GetTokenAsync(Constants.NotificationAPIResourceId, account.EmployeeNumber, account.DalvinorPassword, cancellationToken);
            // The scheme comes from the token's own TokenType rather than a fixed "Bearer", and
            // the header is set on this client's default headers.
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(token.TokenType, token.Token);
        }
    }
}
