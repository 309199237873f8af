/*
 * Holds the app's fixed configuration: service host names and relative paths, identity and cookie
 * settings, element ids and script fragments injected into web views, HTML page templates,
 * notification tag strings, colors, timeouts and user-facing messages. Many members are
 * compile-time constants. Static readonly fields that test App.IsAndroid choose their platform
 * value once, when their class is first initialized, while getter properties re-evaluate on every
 * read. Hosts are stored without a scheme and are joined with Protocol or SecureProtocol and the
 * path constants, either by derived members here or by callers. A few static members are writable,
 * so they act as state shared across the app, notably TRCURIValues and several TimeSpan fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Pages;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.IO;

namespace DALVINOR.MAP
{
    /// <summary>
    /// Static holder for endpoints, paths, injected scripts and page templates. Its static readonly
    /// fields are initialized in textual order, so a field that reads another field must stay below
    /// it.
    /// </summary>
    public static class Constants
    {
        // Notification Hub
        internal const string NotificationHubConnectionString = "Endpoint=sb://dalvinor-mobile-prod-notification-ns.servicebus.windows.net/;" +
                                                                 "SharedAccessKeyName=DefaultFullSharedAccessSignature;" +
                                                                 "SharedAccessKey=<shared-access-key>";

        internal const string NotificationHubName = "dalvinor-mobile-prod-fcm-notification-hub";

        internal const string NotificationDetailPageName = "NotificationDetailPage";

        /// <summary>
        /// Both flags are const, so any branch on them is settled at compile time. The two are set
        /// independently; nothing here ties NotDebug to the negation of IsDebug.
        /// </summary>
        public const bool IsDebug = false;
        public const bool NotDebug = true;

        /// <summary>
        /// These are bare host names, some with a path, and none carries a scheme.
        /// NotificationRegistrationBaseUrl, DalvinorCookieUri and DalvinorReserveUrl show the
        /// intended join: SecureProtocol, then the host, then optional path segments.
        /// </summary>
        public const string NotificationRegistrationUrl = "mobile.crewunion.example/DALVINOR.MAP.RegistrationServices";
        public const string AnalyticsServiceUrl = "mobile.crewunion.example/DALVINOR.MAP.AnalyticsServices";
        public const string TascOldUrl = "tasc.crewunion.example";
        public const string TascNewUrl = "mobile.crewunion.example/tripinfoservices";
        public const string DalvinorDomainUrl = "crewunion.example";
        public const string DalvinorSiteUrl = "www.crewunion.example";
        public const string TheLinePath = "line.crewunion.example/index.php";
        public const string DalvinorServicesUrl = "apaservices.crewunion.example";
        public const string DalvinorLoginUrl = "login.crewunion.example";
        public const string DalvinorLoginNewUrl = "loginportal.crewunion.example";
        public const string MemberInfoUrl = "memberinfo.crewunion.example";
        public const string NegotiationUrl = "negotiations.crewunion.example";
        /// <summary>
        /// This is private and is read only by OIDC.Authority below, which prefixes SecureProtocol.
        /// </summary>
        const string OIDC_Authority = "auth.crewunion.example/adfs";
        /// <summary>
        /// This is private and is exposed only through DalvinorReserveUrl, which prefixes
        /// SecureProtocol.
        /// </summary>
        const string ReservePilotUrl = "reserve.crewunion.example";
        public const string UserDomainName = "memberdomain.example";
        public const string TRCUrl = "trc.crewunion.example";

        /// <summary>
        /// Unlike the hosts above, this value already includes the scheme and ends with a slash.
        /// NotificationAPIResourceId holds the same address without the trailing slash, so the two
        /// are not interchangeable where an exact string is compared.
        /// </summary>
        public const string NotificationAPI = "https://notifications.crewunion.example/";

        public const string InboxUrl = "inbox.crewunion.example";

        public const string CoronavirusLinksPath = "/News/Coronavirus";
        public const string Protocol = "http://";
        public const string SecureProtocol = "https://";

        public static string NotificationRegistrationBaseUrl
        {
            get
            {
                // Produces scheme plus host plus a closing slash. A relative segment with no
                // leading slash, such as the InboxNotification routes below, can therefore be
                // appended directly.
                return $"{SecureProtocol}{NotificationRegistrationUrl}/";
            }
        }
        public static string NotificationAPIResourceId
        {
            get
            {
                return "https://notifications.crewunion.example";
            }
        }
        /// <summary>
        /// This and the following InboxNotification properties are relative routes with no leading
        /// slash and a trailing slash. Each getter returns a fixed literal, but as properties they
        /// cannot be used where a compile-time constant is required, such as a switch case.
        /// </summary>
        public static string SyncSingleMessageFlags
        {
            get
            {
                return "InboxNotification/SyncMessageFlags/";
            }
        }
        public static string GetNotifications
        {
            get
            {
                return "InboxNotification/GetNewNotifications/";
            }
        }
        public static string GetCategoryList
        {
            get
            {
                return "InboxNotification/GetCategoryList/";
            }
        }
        public static string GetHelpContext
        {
            get
            {
                return "InboxNotification/GetHelpContext/";
            }
        }
        public static string GetSentNotifications
        {
            get
            {
                return "InboxNotification/GetSentNotifications/";
            }
        }
        public static string PostNotificationSync
        {
            get
            {
                return "InboxNotification/PostNotificationSync/";
            }
        }
        public static string GetNotificationsRange
        {
            get
            {
                return "InboxNotification/GetNotificationsRange/";
            }
        }
        public static string SetMessageFlags
        {
            get
            {
                return "InboxNotification/SetMessageFlags/";
            }
        }
        public static string GetFeatureStatusList
        {
            get
            {
                return "InboxNotification/GetFeatureStatusList/";
            }
        }
        public static string SetFeatureStatus
        {
            get
            {
                return "InboxNotification/SetFeatureStatus/";
            }
        }
        public static string GetMemberSubscriptions
        {
            get
            {
                return "InboxNotification/GetMemberSubscriptions/";
            }
        }
        public static string GetSubscriptions
        {
            get
            {
                return "InboxNotification/GetSubscriptions/";
            }
        }
        public static string GetSubCategoryDictionary
        {
            get
            {
                return "InboxNotification/GetSubCategoryDictionary/";
            }
        }
        public static string PurgeDeletedMessages
        {
            get
            {
                return "InboxNotification/PurgeDeletedMessages/";
            }
        }
        public static string RestoreAllDeletedNotifications
        {
            get
            {
                return "InboxNotification/RestoreAllDeletedNotifications/";
            }
        }
        public static string GetNotificationContentTypeIcon
        {
            get
            {
                return "InboxNotification/GetNotificationContentTypeIcon/";
            }
        }

        public static string GetNotificationCounts
        {
            get
            {
                return "InboxNotification/GetNotificationCounts/";
            }
        }

                /// <summary>
                /// Same fixed-route pattern as the other InboxNotification properties; only the
                /// indentation of this declaration differs.
                /// </summary>
                public static string UpdateSubscription
        {
            get
            {
                return "InboxNotification/UpdateSubscription/";
            }
        }

        public static string SetSubscription
        {
            get
            {
                return "InboxNotification/SetSubscription/";
            }
        }

        /// <summary>
        /// These paths begin with a slash, so they follow a value that has no trailing slash, such
        /// as SecureProtocol plus a bare host. Appended to NotificationRegistrationBaseUrl, which
        /// already ends in a slash, they would produce a doubled slash.
        /// </summary>
        public const string NotificationRegistrationTokenPath = "/token";
        public const string NotificationRegistrationIdPath = "/api/Registration";
        public const string NotificationDynamicPropertyPath = "/api/DynamicProperty";
        public const string RequiredAppUpdateVersionPath = "/api/RequiredAppUpdateVersion";
        public const string ReleaseNotes = "/api/ReleaseNotes";
        public const string AnalyticsTokenPath = "/token";
        public const string AnalyticsReceivingPath = "/api/AnalyticsReceiving";
        public const string UserIdPath = "/api/User/UserID";

        public const string AmericanAirlinesLoginUrlPath = "smlogin.aa.com/login/smlogin.jsp";
        public const string TascCommuterSitePathPart = "/Sabre/QuickFlt";
        public const string TascCommuterSitePath = "/Sabre/QuickFltMobile.aspx";
        public const string SabreProfilePath = "/Sabre/Decs.aspx";
        public const string TascDecsLoginPath = "/Sabre/SabreLogin.aspx";
        public const string TascResLoginPath = "/Sabre/ResLogin.aspx";
        /// <summary>
        /// This path carries its own query string, so further query parameters must be joined with
        /// an ampersand, not a question mark.
        /// </summary>
        public const string TascLogbookPath = "/reports/logbook?format=pdf";
        public const string TascTokenPath = "/token";
        internal const string TascDecsTokenPath = "/tokenDecs";
        internal const string TascResTokenPath = "/tokenRes";
        public const string TascServicePath = "/tripinfo";

        /// <summary>
        /// Upper bound on redirects followed for the DECS login flow; the limit is enforced by the
        /// consuming code.
        /// </summary>
        public const int TascDecsMaxRedirects = 3;

        public const string DalvinorServicesContactListEndpoint = "/Nat/MobileNatList";
        public const string DalvinorServicesUserInfoEndpoint = "/User/GetCurrentUserInfo";
        public const string DalvinorServicesGetHotelSurveyInfoPath = "/HotelMobileDebrief/GetLatestHotelMobileDebrief";
        public const string DalvinorServicesSubmitHotelSurveyInfoPath = "/HotelMobileDebrief/SyncHotelMobileDebrief";

        /// <summary>
        /// Unlike the other path constants, this is a complete address with its own scheme and
        /// trailing slash, so it is used as-is rather than joined to a host.
        /// </summary>
        public const string KnownCrewMemberUrlPath = "http://www.knowncrewmember.org/airports/";
        public const string LinkClickPartialPath = "/LinkClick.aspx";
        public const string FileIdPartialPath = "/FileId/";
        public const string PDFExtension = ".pdf";
        public const string FlightlineIssuesPath = "/Flightline";
        public const string FlightlinePartialPath = "/Portals/0/Publications/Flightline/";
        public const string FlightlineOldPartialPath = "/Portals/0/Public/DEPT/COMMUNICATIONS/Documents/";
        public const string NewsMobileLinksPath = "/MobileNews";
        public const string Section6MobileLinksPath = "/mobile";
        public const string OperationalReportMobileLinksPath = "/Services/Operational-Report";
        public const string MobileLinksPath = "/MobileLinks";
        public const string ContractWebsiteBasePath = "/ContractResources";
        public const string SeniorityIntWebsiteBasePath = "/Indexes/Seniority-Integration";
        public const string DalvinorFeedbackEmail = "Mobile-Feedback@crewunion.example";
        /// <summary>
        /// The getter always returns true, so every message qualifies for the feedback button.
        /// </summary>
        public static bool ShowFeedbackButtonOnAllMessages
        {
            get
            {
                return true;
            }
        }
        public const string CompassWebsiteBasePath = "/Committees/Membership/Compass";

        /// <summary>
        /// With a page size of 20 and a maximum of 60, the inbox holds at most three full pages (60
        /// / 20 = 3).
        /// </summary>
        public const int InboxPageSize = 20;
        public const int InboxMaxSize = 60;

        /// <summary>
        /// Used as the content-type icon when no specific icon is available.
        /// </summary>
        public const string DefaultNotificationContentTypeIcon = "pirate.png";
        /// <summary>
        /// Success status text, compared as an exact, case-sensitive string.
        /// </summary>
        public const string STATUS_SUCCESS = "OK";

        /// <summary>
        /// These are defaults for user preferences. Only the hotel and transportation survey starts
        /// enabled; every other feature starts off.
        /// </summary>
        public const bool FingerprintAuthEnabledDefault = false;
        public const bool DashboardIconSortDefault = false;
        public const bool LocationNotificationEnabledDefault = false;
        public const bool BroadcastNotificationEnabledDefault = false;
        public const bool WebcastNotificationEnabledDefault = false;
        public const bool HotelTransSurveyEnabledDefault = true;

        /// <summary>
        /// The trailing space lets a version or other text be appended directly after this label.
        /// </summary>
        public const string AppEnvironment = "Pilot GA ";

        /// <summary>
        /// Geolocator settings in meters: 8045 m is about five miles and 1609 m about one mile.
        /// </summary>
        public const int GeoLocatorIntervalMeters = 8045;
        public const int GeoLocatorDesiredAccuracy = 1609;

        /// <summary>
        /// The hh specifier is a 12-hour clock, so tt is needed to keep times unambiguous; 14:05:09
        /// renders as 02-05-09-PM. Hyphens and an underscore replace colons and spaces so the
        /// result can be used in a file name.
        /// </summary>
        public const string FileDateTime = "yyyy-MM-dd_hh-mm-ss-tt";
        public const string DownloadDateTime = "yyyy-MM-dd";

        public const string LogbookFileName = "logbook.pdf";
        /// <summary>
        /// Composite format strings: the Flightline name takes two arguments written back to back,
        /// and CommuterInfoFileName takes one.
        /// </summary>
        public const string FlightlineFileName = "FL{0}{1}.pdf";
        public const string CommuterInfoFileName = "CommuterInfo_{0}.html";

        /// <summary>
        /// FakeUrl is this same host with the https scheme and a trailing slash; the two must
        /// change together.
        /// </summary>
        public const string FakeUrlHost = "apafakeurl.example";
        public const string FakeUrl = "https://apafakeurl.example/";

        /// <summary>
        /// Group 1 wraps the entire match, which TelRegexHotlinkHtml references as $1. Tracing
        /// "(555) 123-4567": the optional 3-4 digit block matches nothing, "(" matches \(?, "555"
        /// fills the required three digits, then ")" and the space match, "123" follows, the
        /// optional dash matches, and "4567" ends the match. A plain ten-digit run also matches.
        /// </summary>
        public const string CrewTripInfoRegexPattern = "(\\+?\\(?([0-9]{3,4})?\\)?\\(?([0-9]{3})\\)?[ ]?([0-9]{3})[-]?([0-9]{4}))";
        /// <summary>
        /// Both dashes are optional here, so "555-123-4567" and "5551234567" both match, with group
        /// 1 again spanning the whole number.
        /// </summary>
        public const string HotelTripInfoRegexPattern = "(([0-9]{3})[-]?([0-9]{3})[-]?([0-9]{4}))";
        /// <summary>
        /// Unlike the hotel pattern, both dashes are required, so "555-123-4567" matches but
        /// "5551234567" does not.
        /// </summary>
        public const string WeatherTripInfoRegexPattern = "(([0-9]{3})[-]([0-9]{3})[-]([0-9]{4}))";
        /// <summary>
        /// Regex replacement text: each $1 is replaced by group 1, the whole phone number in all
        /// three patterns above. The number thus becomes both the tel: target and the visible link
        /// text.
        /// </summary>
        public const string TelRegexHotlinkHtml = "<a href='tel:$1'>$1</a>";

        /// <summary>
        /// These fragments are joined to build injected script. Formatting this with the element id
        /// and appending a formatted JSValueEquals gives document.getElementById('x').value = 'v';
        /// for id x and value v. JSClick, JSCheckboxCheck and JSEnableElement append the same way.
        /// </summary>
        public const string JSElementById = "document.getElementById('{0}')";
        public const string JSClick = ".click();";
        public const string JSValueEquals = ".value = '{0}';";
        public const string JSCheckboxCheck = ".checked = true;";
        public const string JSEnableElement = ".disabled = false;";

        /// <summary>
        /// A format string: the doubled braces become literal braces, so string.Format with a body
        /// yields if(...){body}. The body runs only when both validator elements are hidden and the
        /// warning element is absent. The embedded line breaks and spaces become part of the script
        /// text.
        /// </summary>
        public const string JSTascIfStatment = "if(document.getElementById('cph_main_RegularExpressionValidator1').style.display === 'none'\r\n" +
                                                 "                                                 &&  document.getElementById('cph_main_RequiredFieldValidator2').style.display === 'none'\r\n" +
                                                 "                                                 && !document.getElementById('cph_main_warning')){{{0}}}";

        /// <summary>
        /// Same format pattern as JSTascIfStatment: the formatted body runs only when the status
        /// element's inner HTML is empty.
        /// </summary>
        public const string JSSabreIfStatment = "if(document.getElementById('ctl00_MainContent_lbLoginStatus').innerHTML.length === 0){{{0}}}";
        /// <summary>
        /// Same guard as JSSabreIfStatment, but it checks the error element used by the ADFS
        /// sign-in page.
        /// </summary>
        public const string JSADFSSabreIfStatment = "if(document.getElementById('errorText').innerHTML.length === 0){{{0}}}";

        /// <summary>
        /// These are ids of form elements on the page, passed to JSElementById. The username and
        /// button ids carry a page prefix that the password ids do not, so each must match the page
        /// exactly as written.
        /// </summary>
        public const string JSTascDescUsernameInput = "cph_main_DecsUserIdTextBox";
        public const string JSTascDescPasswordInput = "DecsPwdTextBox";
        public const string JSTascDescLoginbutton = "cph_main_DecsLogInButton";
        public const string JSTascResUsernameInput = "cph_main_RESUserIdTextBox";
        public const string JSTascResPasswordInput = "RESPwdTextBox";
        public const string JSTascResLoginbutton = "cph_main_RESLogInButton";

        public const string JSInboxRefresh = "document.getElementById('refreshInbox').click();";

        /// <summary>
        /// Each login field has two ids: one for the older form page and one for the ADFS page. The
        /// remember-me checkbox and the ADFS ids belong to the ADFS variant.
        /// </summary>
        public const string JSDalvinorUsernameInput = "ctl00_MainContent_tbUser";
        public const string JSDalvinorADFSUsernameInput = "userNameInput";
        public const string JSDalvinorPasswordInput = "ctl00_MainContent_tbPassword";
        public const string JSDalvinorADFSPasswordInput = "passwordInput";
        public const string JSDalvinorRememberCheckbox = "kmsiInput";
        public const string JSDalvinorLoginbutton = "ctl00_MainContent_Button1";
        public const string JSDalvinorADFSLoginbutton = "submitButton";

        public const string JSTRCUserNameInput = "sabre_username";
        public const string JSTRCPasswordInput = "sabre_password";
        public const string JSTRCLoginButton = "sabre_login_submit";

        /// <summary>
        /// The async lambdas are converted to Action, so invoking an entry starts navigation and
        /// returns before the page push completes, and the caller cannot await it. Each call reads
        /// Application.Current.MainPage at that moment, so a main page must already be set. The
        /// "feedback" key has the same text as MsgBodyElements.feedback.
        /// </summary>
        public static Dictionary<string, Action> ButtonCommands = new Dictionary<string, Action>{
            { "feedback", async () => await Application.Current.MainPage.Navigation.PushAsync(new FeedbackPage())},
            { "storage", async () => await Application.Current.MainPage.Navigation.PushAsync(new NotificationPreferencesCountsPage())}
        };

        /// <summary>
        /// Resource identifiers for token requests. The DECS and RES ids extend the base id with a
        /// path segment, so all three differ and must be kept distinct.
        /// </summary>
        internal static string TascResourceId
        {
            get
            {
                return "https://tasc.crewunion.example";
            }
        }
        internal static string TascDecsResourceId
        {
            get
            {
                return "https://tasc.crewunion.example/decs";
            }
        }
        internal static string TascResResourceId
        {
            get
            {
                return "https://tasc.crewunion.example/res";
            }
        }

        internal static string TascDecsCredentialsError
        {
            get
            {
                return "DECS credentials could not validated.";
            }
        }

        /// <summary>
        /// TascCookieUri below is built from this field. Because static readonly fields initialize
        /// in textual order, this field must stay above it; otherwise the Uri constructor would
        /// receive null and type initialization would fail.
        /// </summary>
        public static readonly string TascBaseUrl = "https://tasc.crewunion.example";

        /// <summary>
        /// Built from two constants, so its position among the fields does not matter.
        /// </summary>
        public static readonly Uri DalvinorCookieUri = new Uri($"{SecureProtocol}{DalvinorDomainUrl}");
        internal static readonly Uri TascCookieUri = new Uri(TascBaseUrl);
        public static string DalvinorReserveUrl { get; } = $"{SecureProtocol}{ReservePilotUrl}";

        /// <summary>
        /// The leading dot makes the cookie domain cover every subdomain of the base domain.
        /// </summary>
        public const string DalvinorCookieDomainUrl = ".crewunion.example";

        /// <summary>
        /// ADFS page names and the path segment used to recognize or build ADFS sign-in addresses.
        /// </summary>
        public const string ADFSLoginPage = "idpinitiatedsignon";
        public const string ADFSTheLineLoginPage = "authhandler";
        public const string ADFSPath = "/adfs/";

        /// <summary>
        /// Same value as InboxUrl; the two are defined separately.
        /// </summary>
        public const string MobileInboxUrl = "inbox.crewunion.example";

        /// <summary>
        /// Evaluated once, during type initialization, so App.IsAndroid must already give the
        /// correct answer when Constants is first touched. The suffix differs by platform.
        /// </summary>
        public static readonly string PreviousHelpVersion = "1.1.7-" + (App.IsAndroid ? "99" : "35");

        /// <summary>
        /// Request codes used to tell apart the results of the file chooser and the camera; they
        /// must stay distinct.
        /// </summary>
        public static readonly int FileChooser_ResultCode = 1;
        public static readonly int UseCamera_ResultCode = 8;

        /// <summary>
        /// Delegates to Xamarin.Essentials FileSystem.AppDataDirectory on every read.
        /// SqliteDbFilePathName joins that directory with the database file name.
        /// </summary>
        public static string AppDataDirectory
        {
            get
            {
                return FileSystem.AppDataDirectory;
            }
        }
        public static string SqliteDbFilePathName
        {
            get
            {
                return Path.Combine(AppDataDirectory, "DalvinorMap.db3");
            }
        }

        /// <summary>
        /// Intended as a match timeout for regular expressions, such as the trip-info phone
        /// patterns, so that slow input fails after three seconds instead of running on.
        /// </summary>
        public static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(3);

        public const string NeedToKnowLinksPath = "/MemberHome/mid/2993";
        public const string MemberInfoLookupPath = "/MemberLookup.aspx";
        public const string ReportsDebriefsPath = "/Indexes/Debriefs";
        public const string HotelWebpagesPath = "/Committees/Hotel/Hotel-Webpages";

        /// <summary>
        /// The nested class initializes separately from Constants but reads only constants, so no
        /// ordering issue arises. Authority is SecureProtocol plus the private authority host, and
        /// TokenAddress appends /oauth2/token to that.
        /// </summary>
        internal static class OIDC
        {
            internal static string Authority { get; } = $"{SecureProtocol}{OIDC_Authority}";
            internal static string TokenAddress { get; } = $"{Authority}/oauth2/token";
            internal static string ClientId { get; } = "<client-id>";
        }

        /// <summary>
        /// Unlike the readonly fields above, these are writable static fields. Any code can change
        /// them, and the change is seen app-wide. The values are 5 minutes, 30 × 60 s = 30 minutes,
        /// and 10000 ms = 10 seconds.
        /// </summary>
        public static TimeSpan PinCodeTimeout = TimeSpan.FromMinutes(5);
        public static TimeSpan GeoLocatorInterval = TimeSpan.FromSeconds(30 * 60);
        public static TimeSpan GeoLocatorRequestTimeout = TimeSpan.FromMilliseconds(10000);

        /// <summary>
        /// Element type names that appear in message bodies; each value equals its field name.
        /// </summary>
        internal static class MsgBodyElements
        {
            internal static readonly string label = "label";
            internal static readonly string paragraph = "paragraph";
            internal static readonly string phone = "phone";
            internal static readonly string email = "email";
            internal static readonly string hyperlink = "hyperlink";
            internal static readonly string infoHighlight = "infoHighlight";
            internal static readonly string actionButton = "actionButton";
            internal static readonly string feedback = "feedback";
        }

        /// <summary>
        /// Element type names used in notification help content; each value equals its field name.
        /// </summary>
        internal static class NotificationHelpElements
        {
            internal static readonly string paragraph = "paragraph";
            internal static readonly string button = "button";
            internal static readonly string hSeparator = "hSeparator";
            internal static readonly string hyperlink = "hyperlink";
            internal static readonly string QA = "QA";
            internal static readonly string question = "question";
            internal static readonly string answer = "answer";
            internal static readonly string bulletList = "bulletList";
        }

        /// <summary>
        /// Highlight levels for info highlight elements in message bodies.
        /// </summary>
        internal static class MsgInfoHighlight
        {
            internal static readonly string note = "note";
            internal static readonly string caution = "caution";
            internal static readonly string warning = "warning";
        }

        /// <summary>
        /// MIME type for PDF content, returned by a getter on each read.
        /// </summary>
        internal static class ContentType
        {
            public static string PDF { get { return "application/pdf"; } }

        }

        /// <summary>
        /// Enum values are numbered from Internal = 0 to EOL = 6, so GA is 5. The order matters if
        /// stages are compared numerically.
        /// </summary>
        public enum ReleaseCycle
        {
            Internal,
            Alpha,
            Beta,
            RC,
            RTM,
            GA,
            EOL
        }

        /// <summary>
        /// Set to GA, which matches the GA in the AppEnvironment text.
        /// </summary>
        public const ReleaseCycle ReleaseType = ReleaseCycle.GA;

        /// <summary>
        /// A const concatenation resolved at compile time. It joins a bare host and a path, so it
        /// carries no scheme.
        /// </summary>
        public const string DALVINORSoundOff = DalvinorSiteUrl + "/Services/SoundOff";



        // Javascript Injection constants
        public static readonly string JSDisableAnchorsExceptTelMailHttp = App.IsAndroid ?
            "var array=[].slice.call(document.getElementsByTagName('a'));if(array.length>0){" +
                "var telHref='tel:';var mailHref='mailto:';var httpHref='http:';var httpsHref='https:';" +
                "for(i=0;i<array.length;i++){" +
                    "var arrayItem=array[i];var itemHref=arrayItem.href;" +
                    "if(itemHref.length<1){continue;}" +
                    "if(itemHref.slice(0,telHref.length)!=telHref && itemHref.slice(0,mailHref.length)!=mailHref " +
                        "&& itemHref.slice(0,httpHref.length)!=httpHref && itemHref.slice(0,httpsHref.length)!=httpsHref){" +
                        "arrayItem.style.textDecoration='none';arrayItem.style.color='black';arrayItem.style.cursor='text';arrayItem.style.pointerEvents='none';arrayItem.removeAttribute('href');}}}"
    : "var array=[].slice.call(document.getElementsByTagName('a'));if(array.length>0){" +
            "var telHref='tel:';var mailHref='mailto:';var httpHref='http:';var httpsHref='https:';" +
            "for(i=0;i<array.length;i++){" +
                 "var arrayItem=array[i];var itemHref=arrayItem.href;" +
                    "if(itemHref.length<1){continue;}" +
                    "if(itemHref.slice(0,telHref.length)!=telHref && itemHref.slice(0,mailHref.length)!=mailHref " +
                        "&& itemHref.slice(0,httpHref.length)!=httpHref && itemHref.slice(0,httpsHref.length)!=httpsHref){" +
                        "var parent=arrayItem.parentNode;parent.insertBefore(document.createTextNode(arrayItem.innerHTML),arrayItem);parent.removeChild(arrayItem);}}}";

        /// <summary>
        /// A string.Format template: {0} receives the page content and {1} a script, and the CSS
        /// braces are doubled so Format leaves them literal. The Android variant makes the text
        /// bold. The iOS variant adds an initial scale, a lower minimum scale and a web-app meta
        /// tag. The choice is fixed once at type initialization.
        /// </summary>
        public static readonly string TripInfoHtml = App.IsAndroid ?
            "<!DOCTYPE html><html><head><meta charset='UTF-8'><meta http-equiv='content-type' content='text/html; charset=UTF-8'><meta id='viewport' name='viewport' content='width=device-width, minimum-scale=0.5, maximum-scale=2.0, user-scalable=yes'>" +
            "<style rel='stylesheet'>body{{background-color:#F7F7F7;}}div.rootContent{{color:#212121;white-space:pre;font-family:courier;font-size:80%;font-weight:bold;background-color:#F7F7F7;}}" +
            ".active{{background-color:#AFD9EE;border:1px solid #468D9C;border-radius:4px;}}a{{text-decoration:underline;color:blue;}}</style>" +
            "</head><body><div class='rootContent'>{0}</div><script>{1}</script></body></html>"
            :
            "<!DOCTYPE html><html><head><meta charset='UTF-8'><meta http-equiv='content-type' content='text/html; charset=UTF-8'><meta id='viewport' name='viewport' content='width=device-width, initial-scale=1.0, minimum-scale=0.25, maximum-scale=2.0, user-scalable=yes'><meta name='apple-mobile-web-app-capable' content='yes'>" +
            "<style rel='stylesheet'>body{{background-color:#F7F7F7;}}div.rootContent {{color:#212121;white-space:pre;font-family:courier;font-size:80%;background-color:#F7F7F7;}}" +
            ".active{{background-color:#AFD9EE;border:1px solid #468D9C;border-radius:4px;}}a{{text-decoration:underline;color:blue;}}</style>" +
            "</head><body><div class='rootContent'>{0}</div><script>{1}</script></body></html>";

        // Tracking Constants
        public static class TrackingEvent
        {
            /// <summary>
            /// Identifiers for activity tracking. Both Element properties return "PageLoad_1", so
            /// the two elements cannot be told apart by this value alone.
            /// </summary>
            public static class Page
            {
                public static string ActivityTracking { get { return "App"; } }
            }

            public static class Element
            {
                public static string ActivityTracking { get { return "PageLoad_1"; } }

                public static string HotelSurveyPageLoaded { get { return "PageLoad_1"; } }
            }
        }

        /// <summary>
        /// Same template and placeholders as TripInfoHtml; only the body and content background
        /// color differ.
        /// </summary>
        public static readonly string TRCInfo = App.IsAndroid ?
            "<!DOCTYPE html><html><head><meta charset='UTF-8'><meta http-equiv='content-type' content='text/html; charset=UTF-8'><meta id='viewport' name='viewport' content='width=device-width, minimum-scale=0.5, maximum-scale=2.0, user-scalable=yes'>" +
            "<style rel='stylesheet'>body{{background-color:#CCCCCC;}}div.rootContent{{color:#212121;white-space:pre;font-family:courier;font-size:80%;font-weight:bold;background-color:#CCCCCC;}}" +
            ".active{{background-color:#AFD9EE;border:1px solid #468D9C;border-radius:4px;}}a{{text-decoration:underline;color:blue;}}</style>" +
            "</head><body><div class='rootContent'>{0}</div><script>{1}</script></body></html>"
            :
            "<!DOCTYPE html><html><head><meta charset='UTF-8'><meta http-equiv='content-type' content='text/html; charset=UTF-8'><meta id='viewport' name='viewport' content='width=device-width, initial-scale=1.0, minimum-scale=0.25, maximum-scale=2.0, user-scalable=yes'><meta name='apple-mobile-web-app-capable' content='yes'>" +
            "<style rel='stylesheet'>body{{background-color:#CCCCCC;}}div.rootContent {{color:#212121;white-space:pre;font-family:courier;font-size:80%;background-color:#CCCCCC;}}" +
            ".active{{background-color:#AFD9EE;border:1px solid #468D9C;border-radius:4px;}}a{{text-decoration:underline;color:blue;}}</style>" +
            "</head><body><div class='rootContent'>{0}</div><script>{1}</script></body></html>";
    }

    /// <summary>
    /// Timeouts and refresh intervals: 1 day, 2 minutes, 5 minutes and 1 hour.
    /// SendTrackingEvenTimeSpan is writable, unlike the rest.
    /// </summary>
    public static class ConstantNetworkSettings
    {
        public readonly static TimeSpan GeneralRefreshTimeout = TimeSpan.FromDays(1);
        public readonly static TimeSpan RequestTimeout = TimeSpan.FromMinutes(2);
        public static TimeSpan SendTrackingEvenTimeSpan = TimeSpan.FromHours(24);
        public readonly static TimeSpan ShortRefreshTimeout = TimeSpan.FromMinutes(5);
        public readonly static TimeSpan MediumRefreshTimeout = TimeSpan.FromHours(1);
    }

    /// <summary>
    /// Notification tags take the form subject:value. Most subject constants end with the colon, so
    /// concatenating a value gives the full tag, and the template-tag constants are built this way
    /// at compile time.
    /// </summary>
    public static class ConstantNotifications
    {
        // DotNet Common Notification Constants
        public const string HotelNotificationType = "Hotel";
        /// <summary>
        /// Notification type names; emergency and broadcast also supply the value of their template
        /// tags.
        /// </summary>
        public const string AfterLifeType = "AfterLife";
        public const string RemotePushNotificationType = "RemotePush";
        public const string EmergencyNotificationType = "emergency";
        public const string BroadcastNotificationType = "broadcast";

        public const string TemplateTagSubject = "template:";
        public const string WebcastTagSubject = "webcast:";
        public const string RoleTagSubject = "role:";
        public const string EquipmentTagSubject = "equipment:";
        public const string PositionTagSubject = "position:";
        public const string BaseTagSubject = "base:";
        public const string DivisionTagSubject = "division:";
        public const string PlatformTagSubject = "platform:";
        public const string EmployeeIdTagSubject = "employeeid:";
        public const string GeofenceTagSubject = "geofence:";
        public const string ControlTagSubject = "control:";
        public const string HotelSurveyTagSubject = "hotelsurvey";

        public const string WebcastTagValue = "webcaston";
        public const string ControlForceRegTagValue = "forceregistration";
        public const string ControlTripRefreshTagValue = "tripinforefresh";
        public const string HotelSurveyOnTagValue = "hotelsurveyon";

        /// <summary>
        /// Resolves to "template:emergency"; BroadcastTemplateTag likewise resolves to
        /// "template:broadcast".
        /// </summary>
        public const string EmergencyTemplateTag = TemplateTagSubject + EmergencyNotificationType;
        public const string BroadcastTemplateTag = TemplateTagSubject + BroadcastNotificationType;
        /// <summary>
        /// HotelSurveyTagSubject has no trailing colon, unlike the other subjects, so this line
        /// adds one explicitly, yielding "hotelsurvey:hotelsurveyon".
        /// </summary>
        public const string HotelSurveyTemplateTag = HotelSurveyTagSubject + ":" + HotelSurveyOnTagValue;
        /// <summary>
        /// Resolves to "webcast:webcaston", and ControlNotificationForceRegistration to
        /// "control:forceregistration".
        /// </summary>
        public const string WebcastTemplateTag = WebcastTagSubject + WebcastTagValue;
        public const string ControlNotificationForceRegistration = ControlTagSubject + ControlForceRegTagValue;

        /// <summary>
        /// A negated character class that matches any single character other than word characters,
        /// @, #, hyphen, period and colon. Replacing matches with an empty string turns "role:first
        /// officer" into "role:firstofficer", because the space matches.
        /// </summary>
        public const string NotificationTagCharacterStrippingRegex = "[^\\w_\\@\\#\\-\\.\\:\\-]";

        /// <summary>
        /// Each template property chooses the Android or iOS resource string from SR on every read,
        /// rather than once at initialization.
        /// </summary>
        public static string EmergencyNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.EmergencyNotificationTemplate_Android
                    : SR.EmergencyNotificationTemplate_iOS;
            }
        }
        public static string BroadcastInAppOnlyNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.BroadcastNotificationTemplate_InApp_Android
                    : SR.BroadcastNotificationTemplate_InApp_iOS;
            }
        }
        public static string BroadcastOutOfAppNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.BroadcastNotificationTemplate_OutApp_Android
                    : SR.BroadcastNotificationTemplate_OutApp_iOS;
            }
        }
        public static string ControlNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.ControlNotificationTemplate_Android
                    : SR.ControlNotificationTemplate_iOS;
            }
        }
        public static string RemoteNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.RemoteNotificationTemplate_Android
                    : SR.RemoteNotificationTemplate_iOS;
            }
        }
        public static string UserNotificationTemplate
        {
            get
            {
                return App.IsAndroid
                    ? SR.NotificationTemplate_Android
                    : SR.NotificationTemplate_iOS;
            }
        }

        /// <summary>
        /// Platform name chosen once at type initialization: "fcm" on Android and "apns" otherwise.
        /// </summary>
        public static readonly string NotificationPlatform = App.IsAndroid ? "fcm" : "apns";
        /// <summary>
        /// Keys under which a notification's type and id are carried.
        /// </summary>
        public const string NotificationTypeString = "notificationTypeString";
        public const string NotificationIdString = "notificationIdString";
        public const string NotificationPayloadInboxType = "InboxNotification"; // payload type used for notifications that are meant for the inbox

    }

    /// <summary>
    /// Each property returns its own name via nameof, so the values match the property names.
    /// GetPinPadSizeList gathers those names by reflection over the public properties, so adding
    /// another public static property adds it to the list.
    /// </summary>
    public static class PinPadSize
    {
        public static string Small
        {
            get
            {
                return nameof(Small);
            }
        }

        public static string Medium
        {
            get
            {
                return nameof(Medium);
            }
        }

        public static string Large
        {
            get
            {
                return nameof(Large);
            }
        }

        public static List<string> GetPinPadSizeList()
        {
            return typeof(PinPadSize).GetProperties().Select(x => x.Name).ToList();
        }
    }

    /// <summary>
    /// Same pattern as PinPadSize: the values equal the property names, and
    /// GetDashboardIconSizeList reflects over the public properties.
    /// </summary>
    public static class DashboardIconSize
    {
        public static string Small
        {
            get
            {
                return nameof(Small);
            }
        }

        public static string Medium
        {
            get
            {
                return nameof(Medium);
            }
        }

        public static string Large
        {
            get
            {
                return nameof(Large);
            }
        }

        public static List<string> GetDashboardIconSizeList()
        {
            return typeof(DashboardIconSize).GetProperties().Select(size => size.Name).ToList();
        }
    }

    public static class ConstantColors
    {
        /// <summary>
        /// The next two fields are read by the initializer of AndroidDalvinorBlueColor further down
        /// this class, which picks the translucent one on Android. Static readonly fields
        /// initialize in textual order, so both must stay above it.
        /// </summary>
        public static readonly Color DalvinorBlueColor = Color.FromHex("#273783");
        /// <summary>
        /// Eight hex digits are ARGB: DA is the alpha over the same blue as DalvinorBlueColor, so
        /// it is partly transparent.
        /// </summary>
        public static readonly Color DalvinorBlueOpaqueColor = Color.FromHex("#DA273783");
        /// <summary>
        /// Eight hex digits again mean ARGB, so the DA prefix makes this red partly transparent.
        /// The neutral background likewise carries an F7 alpha.
        /// </summary>
        public static readonly Color DalvinorRedColor = Color.FromHex("#DAED2E21");
        public static readonly Color DalvinorNeutralBackgroundColor = Color.FromHex("#F7F7F7F7");
        public static readonly Color DalvinorNeutralTextColor = Color.FromHex("#212121");


        /// <summary>
        /// The red here has the same hex value as FailureColor below.
        /// </summary>
        public static readonly Color ContactListRedHexColor = Color.FromHex("#CB0000");
        public static readonly Color ContactListTealHexColor = Color.FromHex("#00FEFE");

        public static readonly Color SuccessColor = Color.FromHex("#41A346");
        public static readonly Color WarningColor = Color.FromHex("#F7DB00");
        public static readonly Color NeutralColor = Color.FromHex("FFFFFF");

        /// <summary>
        /// Translucent overlays: 7E alpha over gray and B0 alpha over black.
        /// </summary>
        public static readonly Color DarkTransparentBackgroundColor = Color.FromHex("#7E808080");
        public static readonly Color DarkTransparentColor = Color.FromHex("#B0000000");
        public static readonly Color Transparent = Color.Transparent;

        // Expenses
        public static readonly Color FailureColor = Color.FromHex("#CB0000");
        public static readonly Color LightSuccessColor = Color.FromHex("#A5D6A7");
        public static readonly Color HeaderColor = Color.FromHex("#DDDDDD");

        // ContactList
        public static readonly Color AndroidDalvinorBlueColor = App.IsAndroid ? DalvinorBlueOpaqueColor : DalvinorBlueColor;

        // Inbox
        public static readonly Color BackgroundColor = Color.FromHex("#F0F0F0");
        /// <summary>
        /// The primary text value is the same hex as DalvinorNeutralTextColor.
        /// </summary>
        public static readonly Color PrimaryTextColor = Color.FromHex("#212121");
        public static readonly Color SecondaryColor = Color.FromHex("#727272");
        public static readonly Color DisabledColor = Color.FromHex("#B6B6B6");
    }

    /// <summary>
    /// Text and keys for the hotel and transportation survey, with its limits: comments up to 140
    /// characters, a 10-minute remind-later interval, and a 48-hour remind-later limit.
    /// </summary>
    public static class ConstantHotelTransportSurveyValues
    {
        public const string NotificationTitle = "DALVINOR Mobile Survey Available";
        public const string NotificationReminderTitle = "DALVINOR Mobile Survey Reminder";
        public const string NotificationMessage = "Please click here to let us know about your recent hotel and transportation.";
        public const string NotificationReminderMessage = "Please click here to continue filling out your hotel and transportation survey.";
   
        /// <summary>
        /// A 24-hour limit on survey question and answer requests; it is readonly, not const,
        /// because TimeSpan cannot be const.
        /// </summary>
        public static readonly TimeSpan HotelTransQuesAnswerRequestLimit = TimeSpan.FromHours(24);
        
        /// <summary>
        /// Key names for survey fields. Hotel, transport to the hotel, and transport from the hotel
        /// each have a color-evaluation key, an answers key and a comments key, named in parallel.
        /// </summary>
        public const string HotelNameKey = "HotelName";
        public const string CityCodeKey = "CityCode";
        public const string LayoverDateKey = "LayoverDate";
        public const string RatingKey = "Rating";

        public const string HotelColorEvalKey = "Hotel";
        public const string HotelAnswerEvalKey = "HotelAnswers";
        public const string HotelCommentKey = "HotelComments";

        public const string TransToColorEvalKey = "TransToHotel";
        public const string TransToAnswerEvalKey = "TransToHotelAnswers";
        public const string TransToCommentKey = "TransToHotelComments";

        public const string TransFromColorEvalKey = "TransFromHotel";
        public const string TransFromAnswerEvalKey = "TransFromHotelAnswers";
        public const string TransFromCommentKey = "TransFromHotelComments";

        public const int CommentCharacterMax = 140;
        public const int NotifyHoursBeforeDeparture = -1;
        public const int RemindLaterDefaultMinuteInterval = 10;
        public const int RemindLaterHourLimit = 48;
        /// <summary>
        /// A fixed survey version number.
        /// </summary>
        public const int HotelSurveyHardcodedVersion = 2;
    }

    /// <summary>
    /// User-facing message text shown by the app.
    /// </summary>
    public static class ConstantMessages
    {
        public const string TryAgainContactItHelpDesk = "Try again and contact the IT Help Desk if the problem persists.";
        public const string ContactItHelpDesk = "Contact the IT Help Desk if the problem persists.";
        /// <summary>
        /// Dropping the leading letter makes this a substring of both help-desk sentences above,
        /// the one that starts with "Contact" and the one that continues with "contact".
        /// </summary>
        private const string ContactItHelpDeskPart = "ontact the IT Help Desk if the problem persists.";
        /// <summary>
        /// Built once at type initialization, naming the platform's store through App.IsAndroid.
        /// </summary>
        public static readonly string AppStoreOpenError = $"An error occurred while trying to open the {(App.IsAndroid ? "Google Play Store" : "App Store")} App. Please open the app manually and update the DALVINOR Mobile App.";
        public const string DialPhoneError = "This device seems to be unable to make phone calls at this time.";
        public const string SendEmailError = "This device seems to be unable to send emails at this time or an error occurred.";
        public const string SendSmsError = "This device seems to be unable to send SMS messages at this time.";

        public const string HotelSurveyNotFound = "The survey may have already been answered, canceled, or set to remind you later.";
        public const string RemindLaterHotelSurveyNotFound = "The survey may have already been answered or canceled.";

        public const string NetworkConnectivityError = "Unable to contact server due to detected network connectivity issues.";

        public const string TripInfoRefreshNoActionInfo = "Info refreshed successfully. No action needed.";

        public const string AppOutOfDatePartWarning = "The DALVINOR Mobile app is out of date. Please update this app.";

        public const string InvalidSavedSabrePassword = "Saved Sabre password is invalid";

    }

    /// <summary>
    /// Writable static properties acting as shared state: pages and notification handlers can set
    /// the URIs and refresh flags that other parts of the app then read.
    /// </summary>
    public static class TRCURIValues
    {
        public static Uri TRCPageUri { get; set; }
        public static Uri TRCNotificationUri { get; set; }
        public static bool TRCPageRefresh { get; set; }
        public static bool TRCNotificationRefresh { get; set; }
        public static bool FABEnabled { get; set; }
    }

    /// <summary>
    /// Font sizes and adjustment amounts. All are writable static fields shared app-wide; the
    /// constructor sets no instance state. Adding SmallFactor to Default gives 17 − 3 = 14, which
    /// equals SmallDefault, and adding LargeFactor gives 20.
    /// </summary>
    public class NotificationFontSizes
    {
        public NotificationFontSizes()
        {

        }

        public static double SmallDefault = 14.0;
        public static double Default = 17.0;

        public static double SmallFactor = -3.0;
        public static double DefaultFactor = 0.0;
        public static double LargeFactor = 3.0;
    }


}
