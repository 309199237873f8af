/*
 * Supports the notification inbox. It computes the app badge total from hotel survey answers and
 * server message counts, parses JSON message bodies into display elements, and derives preview
 * text and hyperlinks from those elements. It resolves category colors and images through caches.
 * Tapped push notifications are stored on App and handled by SetTappedNotificationMsgId, which
 * waits for the Dashboard page before opening NotificationsPage; static flags coordinate
 * overlapping taps. Category colors come from a static list that is loaded once and reloaded only
 * after RequestCategoryListToLoadFromLocalCache clears it.
 */
using System;
using System.Collections.Generic;
using DALVINOR.MAP;
using System.Linq;
using System.Threading.Tasks;
using DALVINOR.MAP.Pages;
using Xamarin.Forms;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Data.Models.Inbox;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using System.Net.Http;
using DALVINOR.MAP.Data.Models;
using System.IO;
using System.Net.Http.Headers;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using Microsoft.AppCenter;
using DALVINOR.MAP.Logging;
using Microsoft.AppCenter.Crashes;

using System.Threading.Tasks;
using Xamarin.Forms;

using System.Threading.Tasks;

using System.Text.RegularExpressions;
using Xamarin.Forms;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Data.Models.Inbox;
using System.Collections.Generic;
using Element = DALVINOR.MAP.Data.Models.Inbox.Element;

namespace DALVINOR.MAP.Helpers
{
    public static class SharedNotificationHelper
    {
        private static ILogger Log { get; } = Logger.Instance;
        private static ImageService imgSrv { get; } = ImageService.Instance;
        private static readonly InboxNotificationMessagesService notifLocalStore = new InboxNotificationMessagesService();
        /// <summary>
        /// A newer tap sets this so that an earlier SetTappedNotificationMsgId call abandons its
        /// Dashboard wait; the abandoning call resets it to false, which releases the newer call.
        /// </summary>
        private static bool _ignoreTappedNotification = false;
        /// <summary>
        /// True while a SetTappedNotificationMsgId call is handling a tap, so a second call knows
        /// to ask the first one to stop.
        /// </summary>
        private static bool _processingTappedNotificatio = false;
        private static Dictionary<string, CategoryDictionary> _categoryDictionary;
        /// <summary>
        /// Cache for GetCategoryColor; null means it is reloaded from local storage on the next
        /// lookup.
        /// </summary>
        private static List<SubscriptionsDto> _categoryList;

        public static async Task<int> GetBadgeCount()
        {
            int cnt = 0;
            try
            {
                // The hotel part of the badge is the number of stored answered-survey rows.
                App.HotelBadgeCount = (await App.HotelTransAnsweredSurveyRepo.AllAsync()).Count;
                NotificationAPIHelper nah = new NotificationAPIHelper();
                Account account = await App.AccountRepo.GetAsync(App.AccountId).ConfigureAwait(false);
                var ncount = new NotificationMessageCount();
                // Without a stored account, the counts stay at the defaults of a new
                // NotificationMessageCount.
                if (account != null)
                {
                    ncount = await nah.GetNotificationCounts(account.EmployeeNumber).ConfigureAwait(false);
                }
                var prefs = await App.NotificationPreferencesRepo.GetAsync();
                if (prefs == null)
                {
                    // Reset restores the stored preferences for later calls, but this call still
                    // sees null prefs and falls through to option value 0.
                    App.NotificationPreferencesRepo.Reset();
                }
                App.BadgeCountOptionSelected = (BadgeCountOption)(prefs?.MessageCountType ?? 0);
                switch ((BadgeCountOption)(prefs?.MessageCountType ?? 0))
                {
                    // When the server counts are not in sync, the previous NotificationBadgeCount
                    // is kept instead of the fetched one.
                    case BadgeCountOption.Unseen:
                        App.NotificationBadgeCount = App.IsNotificationCountInSync ? (ncount.unseenMsgCount) : App.NotificationBadgeCount;
                        break;

                    case BadgeCountOption.Unread:
                        // Unread counts both unread and unseen messages, e.g. 3 unread plus 2
                        // unseen gives a badge of 5.
                        App.NotificationBadgeCount = App.IsNotificationCountInSync ? (ncount.unreadMsgCount + ncount.unseenMsgCount) : App.NotificationBadgeCount;
                        break;

                    // Any other option turns off the message part of the badge.
                    default:
                        App.NotificationBadgeCount = 0;
                        break;
                }
                nah = null;
                ncount = null;
            }
            catch (Exception ex)
            {
                // Errors are only reported; the finally block still returns whatever the App
                // counts hold, which may be values from an earlier call.
                Crashes.TrackError(ex);
            }
            finally
            {
                cnt = App.NotificationBadgeCount + App.HotelBadgeCount;
            }
            return cnt;

        }


        public static async Task<int> GetLocalNotificationCount()
        {
            // Counts every stored inbox notification, not only unread ones.
            var x = await App.InboxNotificationRepository.AllAsync();
            return x.Count;
        }

        internal static IList<Element> BuildMessageBody(string msgBody)
        {
            // msgBody must not be null, because these calls run outside the try; line endings are
            // normalized and tabs removed before parsing.
            msgBody = msgBody.Replace("\r\n", "\n").Replace("\t", string.Empty);
            IList<Element> result = new List<Element>();
            try
            {
                // Any parse or element error ends the loop and returns the elements collected so
                // far, which is an empty list if the JSON itself failed.
                var elements = JsonConvert.DeserializeObject<MsgBodyWrapper>(msgBody).msgbody.elements;
                foreach (var ele in elements)
                {
                    if (ele.type.Equals(Constants.MsgBodyElements.label) ||
                        ele.type.Equals(Constants.MsgBodyElements.paragraph) ||
                        ele.type.Equals(Constants.MsgBodyElements.hyperlink) ||
                        ele.type.Equals(Constants.MsgBodyElements.phone) ||
                        ele.type.Equals(Constants.MsgBodyElements.email))
                    {
                        result.Add(ele);
                    }
                    else if (ele.type.Equals(Constants.MsgInfoHighlight.caution) ||
                         ele.type.Equals(Constants.MsgInfoHighlight.note) ||
                         ele.type.Equals(Constants.MsgInfoHighlight.warning))
                    {
                        // Caution, note and warning become one infoHighlight element whose level
                        // keeps the original type; element types not listed above are dropped.
                        ele.level = ele.type;
                        ele.type = Constants.MsgBodyElements.infoHighlight;
                        result.Add(ele);
                    }
                }
            }
            catch (Exception ex) { }
            return result;
        }

        public static string GetBestMotificationTextElement(string msgBody)
        {
            // If the body yields no elements, for example because it is plain text, the raw
            // msgBody is returned.
            string result = msgBody;
            try
            {
                var body = BuildMessageBody(msgBody);
                if (body.Count > 0)
                {
                    // Prefers the first paragraph, then the first label; if neither exists,
                    // element is null and the exception path below supplies the result.
                    var element = body.FirstOrDefault(el => el.type == Constants.MsgBodyElements.paragraph) ?? body.FirstOrDefault(el => el.type == Constants.MsgBodyElements.label);
                    result = element.display;
                    return result;
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded as an activity event without being awaited.
                TrackingEventHelper.TrackActivityAsync("BADJSON JSON Parse Fail in SharedNotificationHelper class: GetBestMotificationTextElement: " + msgBody);
                // Text containing "testing" or no "{" is returned as is; anything else is treated
                // as broken JSON and replaced by a placeholder.
                return (msgBody.Contains("testing") || !msgBody.Contains("{")) ? msgBody : "message fragment received";
            }
            return result;
        }

        internal static List<HyperLink> ExtractHyperLinks(string msgBody)
        {
            var list = new List<HyperLink>();

            var hyperlinks = BuildMessageBody(msgBody);
            // Structured bodies contribute only their hyperlink elements; the regex fallback runs
            // only when the body parsed to no elements at all.
            if (hyperlinks.Count > 0)
            {
                foreach (var link in hyperlinks.Where(x => x.type.Equals(Constants.MsgBodyElements.hyperlink)).ToList())
                {
                    list.Add(new HyperLink { display = link.display, href = link.href });
                }
            }
            else
            {
                // Matches an anchor tag and its text; e.g. <a href="x">Go</a> yields href x and
                // display Go.
                string pattern = "<a[^>]*>([^<]+)<\\/a>";

                foreach (var match in Regex.Matches(msgBody, pattern))
                {
                    foreach (var m in ((System.Text.RegularExpressions.Match)match).Captures)
                    {
                        var cap_value = m.ToString();
                        var surl = Regex.Match(cap_value, "href=\"(?<link>.*)\"").Groups["link"];
                        var sdisplay = Regex.Match(cap_value, ">(?<display>.*)<").Groups["display"];
                        // Anchors that lack either an href or text are skipped.
                        if (surl.Success && sdisplay.Success)
                        {
                            /// Add to list 
                            list.Add(new HyperLink { display = sdisplay.Value, href = surl.Value });
                        }
                    }
                }
            }
            return list;
        }
        internal static int GetHyperlinkCount(string msgBody)
        {
            // Follows the same structured-then-regex rules as ExtractHyperLinks.
            return ExtractHyperLinks(msgBody).Count;
        }

        /// <summary>
        /// This will properly clear Category List to allow GetCategoryColor to reload new list from local device
        /// </summary>
        public static void RequestCategoryListToLoadFromLocalCache()
        {
            _categoryList = null;
        }
        public async static Task<string> GetCategoryColor(string category)
        {
            if (_categoryList == null)
            {
                var svc = new InboxSubscriptionService();
                // Loaded once and reused until RequestCategoryListToLoadFromLocalCache sets the
                // cache back to null.
                _categoryList = await svc.GetAllInboxSubscriptionFromStorageAsync();
            }

            // Null entries are skipped, and with duplicates the first match wins; a missing
            // category or color falls back to the default below.
            var catObject = _categoryList?.Where(x => x?.Category == category);
            var colorHtml = catObject?.FirstOrDefault()?.CategoryColor;
            return colorHtml ?? "#273783"; //this is DALVINOR Site Primary color. return this in case bad value is provided.
        }

        /// <summary>
        /// Creates an ImageSource from a base64 encoded Bitmap string
        /// </summary>
        /// <param name="imageSourceString"></param>
        /// <returns></returns>
        internal static ImageSource CreateImageSourceFromPNGString(string imageName, string imageSourceString)
        {
            // Null or empty input returns null without touching the disk.
            if (string.IsNullOrEmpty(imageSourceString))
            {
                return (null);
            }

            // Create a MemoryStream to hold the image
            ImageSource imgSrc = null;
            try
            {
                using (var imageStream = new MemoryStream())
                {
                    byte[] imageBytes = Convert.FromBase64String(imageSourceString);

                    // The lower-cased name is the cache key, so names that differ only in case
                    // share one file.
                    var imageNameKey = imageName.ToLower();
                    // The image is written to disk first and then read back through the image
                    // service, rather than built from the bytes in memory.
                    imgSrv.SaveToDisk(imageNameKey, imageBytes);
                    imgSrc = imgSrv.GetFromDisk(imageNameKey);
                }
            }
            catch
            {
                // Bad base64, or a failing save or load, gives the bundled pirate.png placeholder.
                if (imgSrc == null)
                    imgSrc = ImageSource.FromFile("pirate.png");
            }
            return (imgSrc);
        }

        [Obsolete("HandleInboxRefreshNotification is deprecated.")]
        internal async static Task<bool> HandleInboxRefreshNotification(bool createNotifs)
        {
            // Always returns false; the call is only recorded.
            var ret = false;

            await TrackingEventHelper.TrackActivityAsync("HandleInboxRefreshNotification is Obsolete.");

            return ret;
        }

        /// <summary>
        /// The method is async void, so callers cannot await it; its only effects are changes to
        /// App state and navigation.
        /// </summary>
        public static async void SetTappedNotificationMsgId(long msgId)
        {
            if (msgId < 1)
            {
                // Ids below 1 clear the pending tap.
                App.TappedNotificationData = TappedNotification.Empty;
            }
            else
            {
                // A call already in progress is asked to stop, and this call polls every 100 ms
                // until that call resets the flag on seeing it during its Dashboard wait.
                if (_processingTappedNotificatio)
                {
                    _ignoreTappedNotification = true;
                    while (_ignoreTappedNotification)
                    {
                        await Task.Delay(100);
                    }
                }
                _processingTappedNotificatio = true;
                App.TappedNotificationData = new TappedNotification { NotificationId = msgId };
                //wait until main page has loaded if it hasn't
                while (
                    (_ignoreTappedNotification == false) &&
                    Application.Current.MainPage.Navigation.NavigationStack.Count(x => x.GetType() == typeof(Dashboard)) == 0)
                {
                    // Polls every 200 ms until a Dashboard page is on the navigation stack or a
                    // newer tap asks this call to stop.
                    await Task.Delay(200);
                }
                if (_ignoreTappedNotification)
                {
                    _processingTappedNotificatio = false;
                    _ignoreTappedNotification = false;
                    return;
                }
                var tappedNotification = GetTappedNotification();
                // Opens the inbox only when AccountId is not -1 and only once per tap, because
                // OnApplicationResume is recorded on the tap before navigating.
                if ((App.AccountId != -1) &&
                    (!TappedNotification.IsNullOrEmpty(tappedNotification)) &&
                    (!tappedNotification.IsProcessedBy(TappedNotification.ApplicationPage.OnApplicationResume))
                    )
                {
                    tappedNotification.ProcessingPagesList.Add(TappedNotification.ApplicationPage.OnApplicationResume);
                    // Pops to root first so that NotificationsPage lands directly above the root
                    // page.
                    await Application.Current.MainPage.Navigation.PopToRootAsync(false);
                    var _onResumeAccount = await App.AccountRepo.GetAsync(App.AccountId);
                    if (_onResumeAccount != null)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new NotificationsPage(_onResumeAccount.EmployeeNumber), false);
                    }
                }
                
                // This flag is cleared only here or in the early exit above.
                _processingTappedNotificatio = false;
            }
        }

        public static TappedNotification GetTappedNotification()
        {
            // A null App value is replaced by TappedNotification.Empty and stored, so callers
            // never receive null.
            var ret = App.TappedNotificationData;
            if (ret == null)
            {
                ret = TappedNotification.Empty;
                App.TappedNotificationData = ret;
            }
            return ret;
        }



        public static void UpdateForegroundDashboard()
        {
            // Uses the first Dashboard on the navigation stack; if none is present or its binding
            // context is not a DashboardViewModel, the exception message goes to the console and
            // nothing updates.
            try
            {
                ((DashboardViewModel)(Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(Dashboard)).FirstOrDefault().BindingContext)).UpdateDashboardCallback();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Creates a base64 encoded Bitmap string from a string representing an image in the cache
        /// </summary>
        /// <param name="imageName"></param>
        /// <returns></returns>
        internal static string CreatePNGStringFromImageSource(string imageName)
        {
            // imageName is used directly as a file path; a missing file throws to the caller.
            return (Convert.ToBase64String(File.ReadAllBytes(imageName)));
        }
    }
}
