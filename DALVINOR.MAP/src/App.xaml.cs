/*
 * The application shell: on launch it sends one navigation message to pick the first page from the
 * stored account, PIN code and flight profiles. It then drives the lifecycle hooks that refresh
 * dynamic properties, check for an app update, upload pending analytics and hotel survey answers,
 * and ask for the PIN again after sleep. Every part of the app reaches its lazily created data
 * repositories and shared static flags, tokens and badge counts through this class. Notifications
 * that arrive while a resume is still running are queued by id in two lists.
 * CheckForNotificationsToDisplay later drains those lists on the main thread.
 */
using DALVINOR.MAP.Common;
using DALVINOR.MAP.Data;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Interfaces;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Pages;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP
{
    public partial class App : Application
    {
        /// <summary>
        /// Ids of remote notifications whose popup was deferred because a resume was in progress.
        /// Ids are added only if absent, and CheckForNotificationsToDisplay clears the list after
        /// showing them.
        /// </summary>
        internal static List<int> NotificationIdsToDisplay { get; } = new List<int>();
        /// <summary>
        /// Ids of local hotel survey notifications deferred during a resume; same add-if-absent and
        /// clear-after-display rules as NotificationIdsToDisplay.
        /// </summary>
        internal static List<int> SurveyIdsToDisplay { get; } = new List<int>();

        /// <summary>
        /// Once set after the user accepts the update prompt, no further version checks run in
        /// OnStart or OnResume for this App instance.
        /// </summary>
        private bool _skipVersionCheck;
        /// <summary>
        /// Foreground state used by CheckForNotificationsToDisplay to choose its branch; OnSleep
        /// sets Background and OnResume sets Active.
        /// </summary>
        private static ApplicationState _applicationSharedState;
        private static INativeHelper _nativeHelper;
        /// <summary>
        /// Starts signalled. OnResume resets it for the length of the resume and sets it again in
        /// its finally block. HandleNotificationAvailableForPopupAsync reads IsSet to decide
        /// between showing a popup now and queuing its id.
        /// </summary>
        private static ManualResetEventSlim AppResumingEvent { get; } = new ManualResetEventSlim(true);
        /// <summary>
        /// Loaded in OnStart. Until it is non-null, the three badge and sync setters call Reset on
        /// the preferences repository and skip both the field change and the persisted update.
        /// </summary>
        private static NotificationPreferences _notificationPreferences;
        private static IAccountRepository _accountRepository;
        private static IGenericRepository<Account> _genericAccountRepository;
        private static IGenericRepository<Profile> _profileRepository;
        private static IGenericRepository<FlightData> _flightDataRepository;
        private static IGenericRepository<Flightline> _flightlineRepository;
        private static IGenericRepository<ContractFile> _contractFileRepository;
        private static IGenericRepository<SeniorityIntFile> _seniorityIntFileRepository;
        private static IGenericRepository<OtherFile> _otherFileRepository;
        private static IGenericRepository<ContactListItemDto> _contactRepository;
        private static IGenericRepository<CommuterInfoFile> _commuterInfoFileRepository;
        private static IGenericRepository<ClickCount> _clickCountRepository;
        private static IGenericRepository<DynamicProperty> _dynamicPropertyRepository;
        private static IGenericRepository<SubscriptionsDto> _inboxSubscriptionRepo;
        private static IGenericRepository<AzureNotificationRegistration> _azureNotificationRegistrationRepository;
        private static IGenericRepository<HotelTransportSurveyQuestionsAndAnswers> _hotelTransSurveyQuestionsAndAnswersRepository;
        private static IGenericRepository<HotelTransportSurveyDebriefAnswerRoot> _hotelTransAnsweredDtoSurveyRepository;
        private static IGenericRepository<HotelTransportFinishedSurvey> _hotelTransFinishedSurveyRepo;
        private static IGenericRepository<HotelTransportSurveyCanceledNotification> _hotelTransCanceledSurveyRepo;
        private static IGenericRepository<InboxNotificationData> _inboxNotificationRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.ExpenseClaimDto> _expenseClaimRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.BusinessMealExpenseDto> _businessMealExpenseRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.DailyAllowanceExpenseDto> _dailyAllowanceRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.OtherExpenseDto> _otherExpenseRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.OtherExpenseTypeDto> _otherExpenseTypeRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.CommentDto> _commentRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.ExpenseProfile> _expenseProfileRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.Committee> _committeeRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.Department> _departmentRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.Domicile> _domicileRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.OtherCostCenter> _otherCostCenterRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.AmountEditItemDto> _amountEditItemClaimRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.RejectClaimDto> _rejectedClaimExpenseRepository;
        private static IGenericRepository<Data.Models.ExpenseModels.RejectItemDto> _rejectedItemClaimRepository;

        /// <summary>
        /// SkipPinCheck is copied into LoggedIn on sleep and start, so setting it keeps the user
        /// signed in across one background trip; OnResume clears it in its finally block.
        /// PinCodeCreated is set only when a stored account has a PIN.
        /// </summary>
        public static bool SkipPinCheck, PinCodeCreated, NewNotificationCheck;
        public static bool HasAccountBeenValidatedAtStartup { get; set; } = false;
        private static List<HotelTransportAnsweredSurvey> _CurrentlyDisplayedSurveys;
        public static NavigationPage AppNavPage;
        public static Position GeolocationData;
        private DateTime _pinCodeTimeoutStart;
        /// <summary>
        /// The constructor resets the first three to DateTime.MinValue. AppVersionCheckTimestamp
        /// starts at its default, so UtcNow minus it always exceeds the refresh timeout and the
        /// first version check always runs.
        /// </summary>
        public static DateTime UserInfoRefreshTimeStamp, DynamicPropertiesRefreshTimeStamp, AutoHi3RefreshTimeStamp, AppVersionCheckTimestamp;
        public static DateTime DomicileCostCenterRefreshTimeStamp, CostCenterRefreshTimeStamp, OtherExpenseTypeRefreshTimeStamp, RejectedItemsRefreshTimeStamp, AmountEditItemsRefreshTimeStamp, RejectedClaimsRefreshTimeStamp;
        /// <summary>
        /// Minus one marks "no expense profile".
        /// </summary>
        public static int ExpenseProfileId { get; set; } = -1;
        public static Framework.UserProfile CachedUserProfile { get; set; }
        public static string ParameterValue;

        // The Android notification channels, one for each kind of notification.
        public const string Notifications_EmergencyChannelId = "dalvinor_emergency";
        public const string Notifications_BroadcastChannelId = "dalvinor_broadcast";
        public const string Notifications_RemoteChannelId = "dalvinor_remote";
        public const string Notifications_UserChannelId = "dalvinor_user";
        public const string Notifications_OtherChannelId = "dalvinor_other";
        public static bool DoesAppNeedUpdate;
        public static bool DownloadNotificationsQuestion;
        public static ISettingsImplementation SettingsInstance { get; private set; }
        public static bool UserInitiatedAction { get; set; }
        public static bool AppResumed { get; set; }
        public static bool LoggedIn { get; set; }
        public static int AccountId { get; set; }
        public static string EmployeeNumber { get; set; }
        public static bool HasExpenseDrafts { get; set; }
        public static bool IsBetaTestingActive { get; set; }
        public static bool OfflineSubmissionInProgress { get; set; }
        public static bool PhotoButtonClicked { get; set; }
        public static bool AttachedDocChoosePageOpened { get; set; }
        /// <summary>
        /// Toast settings built once with an empty message and fixed background and text colours
        /// for success, error and warning toasts.
        /// </summary>
        public static Acr.UserDialogs.ToastConfig SuccessToastConfig { get; } = new Acr.UserDialogs.ToastConfig(string.Empty) { BackgroundColor = System.Drawing.Color.FromArgb(0x41, 0xA3, 0x46), MessageTextColor = System.Drawing.Color.White };
        public static Acr.UserDialogs.ToastConfig ErrorToastConfig { get; } = new Acr.UserDialogs.ToastConfig(string.Empty) { BackgroundColor = System.Drawing.Color.FromArgb(0xCB, 0x00, 0x00), MessageTextColor = System.Drawing.Color.White };
        public static Acr.UserDialogs.ToastConfig WarningToastConfig { get; } = new Acr.UserDialogs.ToastConfig(string.Empty) { BackgroundColor = System.Drawing.Color.FromArgb(0xF7, 0xDB, 0x00), MessageTextColor = System.Drawing.Color.Black };
        /// <summary>
        /// The expense limits and rates, as last read from the expense services' dynamic properties.
        /// </summary>
        public static List<Framework.DynamicProperty> ExpenseDynamicProperties { get; set; }
        public static bool ShowInboxDebugOptions => true;
        public static bool InboxDebugModeEnabled { get; set; }
        public static bool InboxDebugBackgroundLogging { get; set; } = true;
        public static bool InboxDebugShowMessageId { get; set; }
        /// <summary>
        /// Seeded in the constructor with DynamicProperty.GetDefault, so readers have values before
        /// any refresh from the service.
        /// </summary>
        public static DynamicPropertyResponse DynamicProperties { get; set; }
        private static bool _isNotificationCountInSync = true;
        private static int _notificationBadgeCount = 0;
        private static int _hotelBadgeCount = 0;
        public static BadgeCountOption BadgeCountOptionSelected { get; set; }
        public static double NotificationFontSize { get; set; }
        /// <summary>
        /// A label size between the platform's micro and small sizes.
        /// </summary>
        public static double MicroToSmallLabelFontSize => (Device.GetNamedSize(NamedSize.Micro, typeof(Label)) + Device.GetNamedSize(NamedSize.Small, typeof(Label))) / 2;
        /// <summary>
        /// Created on first read and then reused, so callers never see null.
        /// </summary>
        public static List<HotelTransportAnsweredSurvey> CurrentlyDisplayedSurveys => _CurrentlyDisplayedSurveys ?? (_CurrentlyDisplayedSurveys = new List<HotelTransportAnsweredSurvey>());
        public static TokenInfo NotificationRegistrationToken { get; set; }
        public static TokenInfo TascToken { get; set; }
        public static TokenInfo AnalyticsToken { get; set; }
        public static TokenInfo ExpenseToken { get; set; }
        public static CookieContainer CookieContainer { get; private set; }
        public static bool IsAndroid { get; private set; }
        public static bool IsPhone { get; private set; }
        public static double DeviceWitdhHeight { get; private set; }
        /// <summary>
        /// Starts as TappedNotification.Empty rather than null.
        /// </summary>
        public static TappedNotification TappedNotificationData { get; set; } = TappedNotification.Empty;
        /// <summary>
        /// Only full or constrained internet access counts as connected; local-only, none and
        /// unknown access all read as offline.
        /// </summary>
        public static bool IsConnected => Connectivity.NetworkAccess == NetworkAccess.Internet || Connectivity.NetworkAccess == NetworkAccess.ConstrainedInternet;
        /// <summary>
        /// Reads _nativeHelper, which the constructor assigns, so this must not be read before an
        /// App has been constructed.
        /// </summary>
        public static float AnimationScaleDuration => _nativeHelper.GetSystemAnimationDuration();

        public static bool IsNotificationCountInSync
        {
            get => _isNotificationCountInSync;
            // The new value is stored and persisted only when it differs from the current one and
            // the preferences have been loaded.
            set
            {
                if(_notificationPreferences == null)
                    NotificationPreferencesRepo.Reset();
                if(_isNotificationCountInSync != value && _notificationPreferences != null)
                {
                    _isNotificationCountInSync = value;
                    NotificationPreferencesRepo.Update(prefs => prefs.AreNotifsInSync = value);
                }
            }
        }
        public static int NotificationBadgeCount
        {
            get => _notificationBadgeCount;
            // Same guard as IsNotificationCountInSync, but the Dashboard bell is refreshed on
            // every set, even when the value is unchanged or was not persisted.
            set
            {
                if (_notificationPreferences == null)
                    NotificationPreferencesRepo.Reset();
                if (_notificationBadgeCount != value && _notificationPreferences != null)
                {
                    _notificationBadgeCount = value;
                    NotificationPreferencesRepo.Update(prefs => prefs.CachedNotificationBadgeCount = value);
                }

                // Searches only the main page's navigation stack; if no Dashboard is in it, the
                // badge is stored but nothing on screen is redrawn.
                var dash = Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(Dashboard)).FirstOrDefault();
                if (dash != null)
                    ((DALVINOR.MAP.Pages.Dashboard)dash).UpdateBellBadge();
            }
        }
        /// <summary>
        /// Mirrors NotificationBadgeCount for the hotel count, including the unconditional
        /// Dashboard bell refresh after each set.
        /// </summary>
        public static int HotelBadgeCount
        {
            get => _hotelBadgeCount;
            set
            {
                if (_notificationPreferences == null)
                    NotificationPreferencesRepo.Reset();
                if (_hotelBadgeCount != value && _notificationPreferences != null)
                {
                    _hotelBadgeCount = value;
                    NotificationPreferencesRepo.Update(prefs => prefs.CachedHotelBadgeCount = value);
                }

                var dash = Application.Current.MainPage.Navigation.NavigationStack.Where(x => x.GetType() == typeof(Dashboard)).FirstOrDefault();
                if (dash != null)
                    ((DALVINOR.MAP.Pages.Dashboard)dash).UpdateBellBadge();
            }
        }
        private bool IsPinCodeDelayed { get; set; }

        /// <summary>
        /// Resolves the native helper and settings implementation from DependencyService and passes
        /// them to the main constructor.
        /// </summary>
        public App(string parameterValue = null) : this(DependencyService.Get<INativeHelper>(), DependencyService.Get<ISettingsImplementation>(), parameterValue)
        { }

        public App(INativeHelper nativeHelper, ISettingsImplementation settingsImplementation, string parameterValue = null)
        {
            // Order matters here. VersionTracking.Track must run before OnStart reads
            // IsFirstLaunchForCurrentBuild. MessageSubscription must run before the routing below,
            // because MessagingCenter only delivers to subscribers that already exist.
            InitializeComponent();
            VersionTracking.Track();

            MessageSubscription();

            _nativeHelper = nativeHelper;
            // SettingsInstance holds whatever GetInstance returns from the supplied
            // implementation, not the implementation itself.
            SettingsInstance = settingsImplementation.GetInstance();
            UserInfoRefreshTimeStamp = DateTime.MinValue;
            DynamicPropertiesRefreshTimeStamp = DateTime.MinValue;
            AutoHi3RefreshTimeStamp = DateTime.MinValue;
            ResetCookieContainer();
            SkipPinCheck = false;
            DoesAppNeedUpdate = false;
            ParameterValue = parameterValue;
            // A placeholder response built from defaults until DynamicPropertiesViewModel fetches
            // real values.
            DynamicProperties = new DynamicPropertyResponse { StatusCode = 10, ObjectList = DynamicProperty.GetDefault() };
            IsAndroid = Device.RuntimePlatform == "Android";
            IsPhone = Device.Idiom == TargetIdiom.Phone;
            var display = DeviceDisplay.MainDisplayInfo;

            // The screen area in pixels; a 1080 by 1920 display gives 2,073,600.
            DeviceWitdhHeight = display.Width * display.Height;

            // Blocks on the repository task with Result, so the startup page is chosen before the
            // constructor returns.
            var accounts = GenericAccountRepo.AllAsync().Result;

            // Startup routing. No account, or an account missing employee number or password, goes
            // to Setup with AccountId -1. An account without a PIN goes to CreatePinCode. With a
            // PIN, no flight profiles leads to profile creation; otherwise the route is the
            // Dashboard.
            if (accounts.Count == 0)
            {
                AccountId = -1;

                MessagingCenter.Send<NavMessage>(new NavMessage()
                {
                    Page = "Setup",
                    ViewType = NavMessage.Type.NewNavigation
                }, "Account");
            }
            else
            {
                // Only the first stored account is used; AccountId takes its Id for the rest of
                // the app.
                var account = accounts.FirstOrDefault();
                if (account != null)
                {
                    AccountId = account.Id;
                    if (!string.IsNullOrEmpty(account.EmployeeNumber) && !string.IsNullOrEmpty(account.DalvinorPassword))
                    {
                        // Credentials exist but no PIN has been set yet, so the user creates one
                        // before anything else.
                        if (string.IsNullOrEmpty(account.PinCode))
                        {
                            MessagingCenter.Send<NavMessage>(new NavMessage()
                            {
                                Page = "CreatePinCode",
                                ViewType = NavMessage.Type.NewNavigation
                            }, "Account");
                        }
                        else
                        {
                            // Marks that a PIN exists; OnResume asks for it again only when this
                            // is true and AccountId is not -1.
                            PinCodeCreated = true;
                            if (ProfileRepo.AllAsync().Result.Count < 1)
                            {
                                MessagingCenter.Send<NavMessage>(new NavMessage()
                                {
                                    Page = "Create",
                                    ViewType = NavMessage.Type.NewNavigation
                                }, "FlightProfile");
                            }
                            else
                            {
                                // The Dashboard handler in MessageSubscription sends a user who is
                                // not LoggedIn, as at a cold start, to AccountCheckPinCodePage
                                // instead.
                                MessagingCenter.Send<NavMessage>(new NavMessage()
                                {
                                    Page = "Dashboard",
                                    ViewType = NavMessage.Type.NewNavigation
                                }, "Dashboard");
                            }
                        }
                    }
                    else
                    {
                        // Incomplete credentials are treated the same as having no account.
                        AccountId = -1;

                        MessagingCenter.Send<NavMessage>(new NavMessage()
                        {
                            Page = "Setup",
                            ViewType = NavMessage.Type.NewNavigation
                        }, "Account");
                    }
                }
                else
                {
                    AccountId = -1;

                    MessagingCenter.Send<NavMessage>(new NavMessage()
                    {
                        Page = "Setup",
                        ViewType = NavMessage.Type.NewNavigation
                    }, "Account");
                }
            }

            // Runs after routing on every path, including the Setup paths.
            DependencyService.Get<INotificationManager>().Initialize();
        }

        /// <summary>
        /// Created on first use and then reused. It wraps the same GenericAccountRepo instance, so
        /// both views work over one underlying repository.
        /// </summary>
        public static IAccountRepository AccountRepo => _accountRepository ?? (_accountRepository = new AccountRepository(GenericAccountRepo));

        /// <summary>
        /// This and the other repository properties of the same lazy-field pattern create one
        /// GenericRepository per entity type on first access and return it afterwards.
        /// </summary>
        public static IGenericRepository<Account> GenericAccountRepo => _genericAccountRepository ?? (_genericAccountRepository = new GenericRepository<Account>());

        public static IGenericRepository<Profile> ProfileRepo => _profileRepository ?? (_profileRepository = new GenericRepository<Profile>());

        public static IGenericRepository<FlightData> FlightDataRepo => _flightDataRepository ?? (_flightDataRepository = new GenericRepository<FlightData>());

        public static IGenericRepository<Flightline> FlightlineRepo => _flightlineRepository ?? (_flightlineRepository = new GenericRepository<Flightline>());

        public static IGenericRepository<ContractFile> ContractFileRepo => _contractFileRepository ?? (_contractFileRepository = new GenericRepository<ContractFile>());

        public static IGenericRepository<SeniorityIntFile> SeniorityIntFileRepo => _seniorityIntFileRepository ?? (_seniorityIntFileRepository = new GenericRepository<SeniorityIntFile>());

        public static IGenericRepository<OtherFile> OtherFileRepo => _otherFileRepository ?? (_otherFileRepository = new GenericRepository<OtherFile>());

        public static IGenericRepository<ContactListItemDto> ContactRepo => _contactRepository ?? (_contactRepository = new GenericRepository<ContactListItemDto>());

        public static IGenericRepository<CommuterInfoFile> CommuterInfoFileRepo => _commuterInfoFileRepository ?? (_commuterInfoFileRepository = new GenericRepository<CommuterInfoFile>());

        /// <summary>
        /// These properties delegate to a repository's static Instance instead of a field of this
        /// class.
        /// </summary>
        public static IGenericRepository<RemoteNotification> RemoteNotificationRepo => RemoteNotificationRepository.Instance;

        public static IGenericRepository<AzureNotificationRegistration> AzureNotificationRegistrationRepo => _azureNotificationRegistrationRepository ??
            (_azureNotificationRegistrationRepository = new GenericRepository<AzureNotificationRegistration>());

        public static ISingletonRepository<NotificationSettings> NotificationSettingsRepo => NotificationSettingsRepository.Instance;

        public static ISingletonRepository<NotificationPreferences> NotificationPreferencesRepo => InboxNotificationPreferencesRepository.Instance;

        public static IGenericRepository<ClickCount> ClickCountRepo => _clickCountRepository ?? (_clickCountRepository = new GenericRepository<ClickCount>());

        public static ISingletonRepository<GeneralSettings> GeneralSettingsRepo => GeneralSettingsRepository.Instance;

        public static ITrackingEventRepository TrackingEventRepo => TrackingEventRepository.Instance;

        public static IGenericRepository<DynamicProperty> DynamicPropertyRepo => _dynamicPropertyRepository ?? (_dynamicPropertyRepository = new GenericRepository<DynamicProperty>());

        public static IGenericRepository<SubscriptionsDto> InboxSubscriptionRepo => _inboxSubscriptionRepo ?? (_inboxSubscriptionRepo = new GenericRepository<SubscriptionsDto>());

        public static IGenericRepository<HotelTransportSurveyQuestionsAndAnswers> HotelTransSurveyQuestionsAndAnswersRepo =>
            _hotelTransSurveyQuestionsAndAnswersRepository ?? (_hotelTransSurveyQuestionsAndAnswersRepository = new GenericRepository<HotelTransportSurveyQuestionsAndAnswers>());

        public static IGenericRepository<HotelTransportAnsweredSurvey> HotelTransAnsweredSurveyRepo => HotelTransAnsweredSurveyRepository.Instance;

        public static IGenericRepository<HotelTransportSurveyDebriefAnswerRoot> HotelTransAnsweredDtoSurveyRepo =>
            _hotelTransAnsweredDtoSurveyRepository ?? (_hotelTransAnsweredDtoSurveyRepository = new GenericRepository<HotelTransportSurveyDebriefAnswerRoot>());

        public static IGenericRepository<HotelTransportFinishedSurvey> HotelTransFinishedSurveyRepo =>
            _hotelTransFinishedSurveyRepo ?? (_hotelTransFinishedSurveyRepo = new GenericRepository<HotelTransportFinishedSurvey>());

        public static IGenericRepository<HotelTransportSurveyCanceledNotification> HotelTransSurveyCanceledNotifRepo =>
            _hotelTransCanceledSurveyRepo ?? (_hotelTransCanceledSurveyRepo = new GenericRepository<HotelTransportSurveyCanceledNotification>());

        public static IGenericRepository<InboxNotificationData> InboxNotificationRepository =>
            _inboxNotificationRepository ?? (_inboxNotificationRepository = new GenericRepository<InboxNotificationData>());

        public static IGenericRepository<Data.Models.ExpenseModels.ExpenseClaimDto> ExpenseClaimRepo => _expenseClaimRepository ?? (_expenseClaimRepository = new GenericRepository<Data.Models.ExpenseModels.ExpenseClaimDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.BusinessMealExpenseDto> BusinessMealExpenseRepo => _businessMealExpenseRepository ?? (_businessMealExpenseRepository = new GenericRepository<Data.Models.ExpenseModels.BusinessMealExpenseDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.DailyAllowanceExpenseDto> DailyAllowanceRepo => _dailyAllowanceRepository ?? (_dailyAllowanceRepository = new GenericRepository<Data.Models.ExpenseModels.DailyAllowanceExpenseDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.OtherExpenseDto> OtherExpenseRepo => _otherExpenseRepository ?? (_otherExpenseRepository = new GenericRepository<Data.Models.ExpenseModels.OtherExpenseDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.OtherExpenseTypeDto> OtherExpenseTypeRepo => _otherExpenseTypeRepository ?? (_otherExpenseTypeRepository = new GenericRepository<Data.Models.ExpenseModels.OtherExpenseTypeDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.CommentDto> CommentRepo => _commentRepository ?? (_commentRepository = new GenericRepository<Data.Models.ExpenseModels.CommentDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.ExpenseProfile> ExpenseProfileRepo => _expenseProfileRepository ?? (_expenseProfileRepository = new GenericRepository<Data.Models.ExpenseModels.ExpenseProfile>());

        public static IGenericRepository<Data.Models.ExpenseModels.Committee> CommitteeRepo => _committeeRepository ?? (_committeeRepository = new GenericRepository<Data.Models.ExpenseModels.Committee>());

        public static IGenericRepository<Data.Models.ExpenseModels.Department> DepartmentRepo => _departmentRepository ?? (_departmentRepository = new GenericRepository<Data.Models.ExpenseModels.Department>());

        public static IGenericRepository<Data.Models.ExpenseModels.Domicile> DomicileRepo => _domicileRepository ?? (_domicileRepository = new GenericRepository<Data.Models.ExpenseModels.Domicile>());

        public static IGenericRepository<Data.Models.ExpenseModels.OtherCostCenter> OtherCostCenterRepo => _otherCostCenterRepository ?? (_otherCostCenterRepository = new GenericRepository<Data.Models.ExpenseModels.OtherCostCenter>());

        public static IGenericRepository<Data.Models.ExpenseModels.AmountEditItemDto> AmountEditItemClaimRepo => _amountEditItemClaimRepository ?? (_amountEditItemClaimRepository = new GenericRepository<Data.Models.ExpenseModels.AmountEditItemDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.RejectClaimDto> RejectedClaimExpenseRepo => _rejectedClaimExpenseRepository ?? (_rejectedClaimExpenseRepository = new GenericRepository<Data.Models.ExpenseModels.RejectClaimDto>());

        public static IGenericRepository<Data.Models.ExpenseModels.RejectItemDto> RejectedItemClaimRepo => _rejectedItemClaimRepository ?? (_rejectedItemClaimRepository = new GenericRepository<Data.Models.ExpenseModels.RejectItemDto>());

        /// <summary>
        /// Runs at launch. It reattaches the connectivity handler, then for a stored account sets
        /// the log user id, refreshes dynamic properties, and checks for an update. After that it
        /// uploads pending data and restores badge counts from the saved notification preferences.
        /// </summary>
        protected override async void OnStart()
        {
            // LoggedIn stays false at launch unless SkipPinCheck was set, so the Dashboard route
            // asks for the PIN.
            LoggedIn = SkipPinCheck;

            // Removing before adding keeps exactly one handler attached however many times start
            // and resume run.
            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
            AppResumed = true;

            // Must be loaded before the badge setters below, which persist only once
            // _notificationPreferences is non-null.
            _notificationPreferences = await NotificationPreferencesRepo.GetAsync();
            // When no account is found for AccountId, the whole startup block below is skipped.
            var account = await AccountRepo.GetAsync(AccountId);
            if (account != null)
            {
                // A missing GuidId is created by DiagnosticHelper, then the account is read again
                // to pick up the stored value.
                if (account.GuidId.IsNullOrEmpty())
                {
                    await DiagnosticHelper.SetUserIdToLog();
                    account = await AccountRepo.GetAsync(AccountId);
                }

                // Checked again because SetUserIdToLog may still have left it empty; AppCenter
                // then keeps its previous user id.
                if (!account.GuidId.IsNullOrEmpty())
                {
                    AppCenter.SetUserId(account.GuidId);
                }

                await HotelTransportSurveyViewModel.Instance.DeleteDuplicateSurveysAsync();
                // One token with the request timeout covers both the property refresh and the
                // version check.
                using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                {
                    var cancellationToken = cts.Token;

                    await DynamicPropertiesViewModel.Instance.GetDynamicPropertiesAsync(cancellationToken, true);

                    // The version check is throttled. The timestamp is set before the call, so a
                    // failed or declined check still waits a full GeneralRefreshTimeout before the
                    // next one.
                    if (!_skipVersionCheck && DateTime.UtcNow - AppVersionCheckTimestamp >= ConstantNetworkSettings.GeneralRefreshTimeout)
                    {
                        AppVersionCheckTimestamp = DateTime.UtcNow;
                        // The prompt is shown only when a main page exists to show it on.
                        bool needsUpdate = await ServiceHelpers.CheckIfAppNeedsUpdate(cancellationToken) && Application.Current.MainPage != null;
                        if (needsUpdate)
                        {
                            // DisplayAlert returns true only for the store button, so choosing
                            // Later ends with needsUpdate false.
                            needsUpdate = await Application.Current.MainPage.DisplayAlert("ERROR", "The DALVINOR Mobile app is out of date. Please update this app.", "To " + (IsAndroid ? "Google Play Store" : "App Store"), "Later");
                        }

                        // The user chose to update. SkipPinCheck keeps them signed in while the
                        // store app is in front, and _skipVersionCheck stops further prompts.
                        if (needsUpdate)
                        {
                            SkipPinCheck = true;
                            _skipVersionCheck = true;
                            if (!_nativeHelper.OpenAppStorePage())
                            {
                                await Application.Current.MainPage.DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                            }
                        }
                    }
                }

                // Recorded once per build number, on the first launch after an install or update.
                if (VersionTracking.IsFirstLaunchForCurrentBuild)
                {
                    await TrackingEventHelper.TrackActivityAsync("First Launch For Build " + VersionTracking.CurrentBuild);
                }

                // Uploads queued analytics events, then pending answered and canceled hotel
                // surveys; the survey upload is skipped when offline.
                await CheckAndSendAnalyticsEventsAsync();
                await CheckAndSendAnsweredHotelSurveysAsync();

                // Restores the cached counts through their setters. Each one persists the value
                // again and redraws the Dashboard bell if a Dashboard is on the stack.
                BadgeCountOptionSelected = (BadgeCountOption)_notificationPreferences.MessageCountType;
                HotelBadgeCount = _notificationPreferences.CachedHotelBadgeCount;
                NotificationBadgeCount = _notificationPreferences.CachedNotificationBadgeCount;
                IsNotificationCountInSync = _notificationPreferences.AreNotifsInSync;

                // Prior to the inbox release, we enforced notification preferences to be Unseen
                // Since only the Inbox client uses this preference, at this point is it much
                // simpler (and reliable) to simply set the preferences ourselves
                if (BadgeCountOptionSelected != BadgeCountOption.Unseen)
                {
                    // Stored as 1, the value kept for the Unseen option in MessageCountType.
                    BadgeCountOptionSelected = BadgeCountOption.Unseen;
                    NotificationPreferencesRepo.Update(prefs => prefs.MessageCountType = 1);
                }

                // The native app badge replaces the cached notification count just restored above.
                NotificationBadgeCount = _nativeHelper.GetAppBadge();
                ServiceHelpers.IsDeviceRegisteredForNotifications();
            }
        }

        /// <summary>
        /// Marks the app as backgrounded and drops the login unless SkipPinCheck is set. It records
        /// the moment used by the PIN timeout and detaches the connectivity handler, so pending
        /// surveys are not sent while in the background.
        /// </summary>
        protected override void OnSleep()
        {
            _applicationSharedState = ApplicationState.Background;

            LoggedIn = SkipPinCheck;

            // OnResume measures the time in the background from here to decide whether to ask for
            // the PIN again.
            _pinCodeTimeoutStart = DateTime.UtcNow;

            Connectivity.ConnectivityChanged -= OnConnectivityChanged;
        }

        /// <summary>
        /// Runs on return to the foreground. It closes popups, asks for the PIN when required,
        /// refreshes properties, checks for an update and uploads pending data, all while
        /// AppResumingEvent is reset. New notification popups are queued rather than shown until
        /// this finishes.
        /// </summary>
        protected override async void OnResume()
        {
            _applicationSharedState = ApplicationState.Active;
            // The badge is read from the native side first, before any awaited work.
            NotificationBadgeCount = _nativeHelper.GetAppBadge();

            try
            {
                // Any open popups are dismissed before the PIN page can appear; a failure while
                // closing them is ignored.
                if (PopupNavigation.Instance.PopupStack.Count() > 0)
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                }
            }
            catch
            {

            }

            try
            {
                // From here until the finally block, HandleNotificationAvailableForPopupAsync sees
                // IsSet false and queues ids.
                AppResumingEvent.Reset();

                AppResumed = true;

                Connectivity.ConnectivityChanged -= OnConnectivityChanged;
                Connectivity.ConnectivityChanged += OnConnectivityChanged;

                // Skipped entirely when there is no account or no PIN, as on the Setup and
                // CreatePinCode paths.
                if (AccountId != -1 && PinCodeCreated)
                {
                    // The user was logged out by OnSleep. With the PIN delay enabled, they may
                    // come back without the PIN until Constants.PinCodeTimeout has passed since
                    // sleep. A missing account or a disabled delay asks for the PIN at once.
                    if (!LoggedIn)
                    {
                        // The account is needed only for its EnablePinCodeDelay setting.
                        var account = await GenericAccountRepo.GetAsync(AccountId);
                        if (account == null)
                        {
                            try
                            {
                                await _nativeHelper.DismissKeyboardAsync();
                            }
                            catch (Exception exception)
                            {
                                Crashes.TrackError(exception);
                            }

                            MessagingCenter.Send<NavMessage>(new NavMessage
                            {
                                Page = "CheckPinCode",
                                ViewType = NavMessage.Type.PushModalAsync
                            }, "Account");
                        }
                        else if (!account.EnablePinCodeDelay || DateTime.UtcNow - _pinCodeTimeoutStart > Constants.PinCodeTimeout)
                        {
                            // Cleared whenever the PIN page is pushed, and set only when the PIN
                            // prompt is postponed by the delay.
                            IsPinCodeDelayed = false;

                            try
                            {
                                await _nativeHelper.DismissKeyboardAsync();
                            }
                            catch (Exception exception)
                            {
                                Crashes.TrackError(exception);
                            }

                            MessagingCenter.Send<NavMessage>(new NavMessage
                            {
                                Page = "CheckPinCode",
                                ViewType = NavMessage.Type.PushModalAsync
                            }, "Account");
                        }
                        else
                        {
                            // Within the delay window no PIN page is pushed and the user continues
                            // where they left off.
                            IsPinCodeDelayed = true;
                        }
                    }
                    else if (DateTime.UtcNow - _pinCodeTimeoutStart > Constants.PinCodeTimeout) // Check if it has been too long since login attempt
                    {
                        // LoggedIn is true here only because SkipPinCheck was set at sleep. Even
                        // then, a stay in the background longer than Constants.PinCodeTimeout asks
                        // for the PIN. If that timeout were five minutes, returning after six
                        // would show the PIN page.
                        try
                        {
                            await _nativeHelper.DismissKeyboardAsync();
                        }
                        catch (Exception exception)
                        {
                            Crashes.TrackError(exception);
                        }

                        MessagingCenter.Send<NavMessage>(new NavMessage
                        {
                            Page = "CheckPinCode",
                            ViewType = NavMessage.Type.PushModalAsync
                        }, "Account");
                    }

                    // A fresh token with the request timeout is used for this resume's network
                    // calls.
                    var cancellationToken = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token;

                    await DynamicPropertiesViewModel.Instance.GetDynamicPropertiesAsync(cancellationToken, true);

                    // Unlike OnStart, the timestamp is updated below only when the user accepts
                    // the update. A resume that finds no update, or where the user picks Later,
                    // leaves the next resume free to check again.
                    var needsUpdate = !_skipVersionCheck && DateTime.UtcNow - AppVersionCheckTimestamp >= ConstantNetworkSettings.GeneralRefreshTimeout;
                    if (needsUpdate)
                    {
                        needsUpdate = await ServiceHelpers.CheckIfAppNeedsUpdate(cancellationToken);
                    }

                    // The prompt needs a main page to appear on; without one the update path is
                    // skipped.
                    needsUpdate = needsUpdate && Application.Current.MainPage != null;
                    if (needsUpdate)
                    {
                        needsUpdate = await Application.Current.MainPage.DisplayAlert("ERROR", "The DALVINOR Mobile app is out of date. Please update this app.", "To " + (IsAndroid ? "Google Play Store" : "App Store"), "Later");
                    }

                    if (needsUpdate)
                    {
                        // Accepting the update stamps the check time, keeps the login while the
                        // store is open, and turns off further checks.
                        AppVersionCheckTimestamp = DateTime.UtcNow;
                        SkipPinCheck = true;
                        _skipVersionCheck = true;
                        if (!_nativeHelper.OpenAppStorePage())
                        {
                            await Application.Current.MainPage.DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                        }
                    }

                    await CheckAndSendAnalyticsEventsAsync();
                    await CheckAndSendAnsweredHotelSurveysAsync();
                    // Sends an empty string under the DashboardIconSorting key.
                    MessagingCenter.Send(String.Empty, "DashboardIconSorting");
                }
                // Runs even when there is no account or no PIN.
                ServiceHelpers.IsDeviceRegisteredForNotifications();
            }
            finally
            {
                // The exemption lasts only one background trip, so the next sleep logs the user
                // out again.
                SkipPinCheck = false;
                // Released in finally so that a failure during resume still lets later popups show
                // immediately.
                AppResumingEvent.Set();
            }
        }

        /// <summary>
        /// Attached only between start or resume and sleep; regaining internet in the foreground
        /// uploads pending hotel surveys.
        /// </summary>
        private static async void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs connectivityChangedEventArgs)
        {
            if (IsConnected)
            {
                await CheckAndSendAnsweredHotelSurveysAsync();
            }
        }

        /// <summary>
        /// Registers the message handlers for navigation, hotel notification changes, badge
        /// refreshes and notification popups. It runs in the constructor before any startup
        /// NavMessage is sent.
        /// </summary>
        private void MessageSubscription()
        {
            // Account, FlightProfile and Expense messages are handed straight to NavigationHelper
            // with the message's own navigation type.
            MessagingCenter.Subscribe<NavMessage>(this, "Account", async navMessage =>
            {
                await NavigationHelper.AccountNavigateAsync(navMessage);
            });

            MessagingCenter.Subscribe<NavMessage>(this, "FlightProfile", async navMessage =>
            {
                await NavigationHelper.FlightProfileNavigateAsync(navMessage);
            });

            MessagingCenter.Subscribe<NavMessage>(this, "Expense", async navMessage =>
            {
                await NavigationHelper.ExpenseNavigateAsync(navMessage);
            });

            // A Dashboard request becomes a PIN check when the user is not logged in. When logged
            // in, it does nothing if a Dashboard is already on the stack, which keeps duplicate
            // dashboards from being pushed.
            MessagingCenter.Subscribe<NavMessage>(this, "Dashboard", async navMessage =>
            {
                if (!LoggedIn) // User is not logged in so goto check pin code page
                {
                    NavigationHelper.Page = new AccountCheckPinCodePage();
                    await NavigationHelper.NavigateAsync(navMessage.ViewType);
                }
                else // User is logged in
                {
                    //Check for dashboard page, if found just return
                    foreach (var entry in AppNavPage.Navigation.NavigationStack)
                    {
                        if (entry is Dashboard)
                        {
                            return;
                        }
                    }

                    // NavigationHelper.Page must be set before NavigateAsync, which navigates
                    // using the message's view type.
                    NavigationHelper.Page = new Dashboard();
                    await NavigationHelper.NavigateAsync(navMessage.ViewType);
                }
            });

            // These three handlers are removed before being added, so repeating the subscription
            // does not register a second handler.
            MessagingCenter.Unsubscribe<string>(this, "NewHotelNotification");
            MessagingCenter.Subscribe<string>(this, "NewHotelNotification", nothing =>
            {
                // Notification changed hotel info, allow check again...
                NewNotificationCheck = false;
            });

            MessagingCenter.Instance.Unsubscribe<string>(this, "NewNotificationMessageRefresh");
            // Recomputes the badge count and broadcasts it as a BadgeCountMessage under
            // BadgeCountUpdated.
            MessagingCenter.Instance.Subscribe<string>(this, "NewNotificationMessageRefresh", async _ => 
            {
                var count = await SharedNotificationHelper.GetBadgeCount();
                Console.WriteLine($"Sending badge count update message: {count}");
                MessagingCenter.Instance.Send(new BadgeCountMessage(count), "BadgeCountUpdated");
            });

            MessagingCenter.Instance.Unsubscribe<BaseNotification>(this, "NotificationAvailableForPopup");
            // Each notification offered for a popup is either shown at once or queued, depending
            // on whether a resume is in progress.
            MessagingCenter.Instance.Subscribe<BaseNotification>(this, "NotificationAvailableForPopup", async notif =>
            {
                await HandleNotificationAvailableForPopupAsync(notif);
            });
        }

        /// <summary>
        /// Sends stored tracking events; unlike the hotel survey upload, it has no connectivity
        /// check here.
        /// </summary>
        internal static async Task CheckAndSendAnalyticsEventsAsync()
        {
            await TrackingEventHelper.SendTrackingEventsAsync();
        }

        /// <summary>
        /// Answered surveys are processed before canceled ones; nothing happens when offline.
        /// </summary>
        private static async Task CheckAndSendAnsweredHotelSurveysAsync()
        {
            if (IsConnected)
            {
                await HotelTransportSurveyViewModel.Instance.ProcessPendingAnsweredHotelSurveysAsync();
                await HotelTransportSurveyViewModel.Instance.ProcessPendingHotelTransCanceledSurveysAsync();
            }
        }

        /// <summary>
        /// Chooses how to surface one notification. Local hotel surveys and remote hotel survey
        /// notifications open the survey page. Other remote notifications open
        /// NotificationDetailsPage, except those of type User, which are ignored. While a resume is
        /// in progress, the id is queued instead, for CheckForNotificationsToDisplay.
        /// </summary>
        private async Task HandleNotificationAvailableForPopupAsync(BaseNotification notif)
        {
            // Read once at entry, so a resume that finishes during this method does not change the
            // decision.
            var displayImmediately = AppResumingEvent.IsSet;

            // this is a hotel trans transport notification
            if (notif is LocalHotelSurveyNotification hotelSurveyNotif)
            {
                // handle the notification
                if (displayImmediately)
                {
                    Logger.Instance.Info(() => "Pushing survey display (local).");
                    var survey = await HotelTransAnsweredSurveyRepository.Instance.GetAsync(hotelSurveyNotif.NotificationId);
                    Device.BeginInvokeOnMainThread(async () => await ServiceHelpers.ShowHotelSurveyPageAsync(survey));
                }
                else
                {
                    // Queued at most once each, even if the same survey is offered repeatedly.
                    if (!SurveyIdsToDisplay.Contains(hotelSurveyNotif.NotificationId))
                    {
                        SurveyIdsToDisplay.Add(hotelSurveyNotif.NotificationId);
                    }

                    Logger.Instance.Info(() => $"Survey display deferred. Pending count: {SurveyIdsToDisplay.Count()}");
                }
            }

            // Is remote notif...
            else if (notif is RemoteNotification remoteNotification)
            {
                // A remote hotel survey is recognised by type Remote together with the hotelsurvey
                // tag; its survey is rebuilt from the JSON in CustomData.
                if (remoteNotification.NotificationType == "Remote" && remoteNotification.Tags.Contains("hotelsurvey"))
                {
                    if (displayImmediately)
                    {
                        Logger.Instance.Info(() => "Pushing survey display (remote).");
                        var survey = HotelTransportAnsweredSurvey.From(RemoteHotelSurvey.FromJson(remoteNotification.CustomData));
                        Device.BeginInvokeOnMainThread(async () => await ServiceHelpers.ShowHotelSurveyPageAsync(survey, remoteNotification));
                    }
                    else
                    {
                        if (!NotificationIdsToDisplay.Contains(remoteNotification.Id))
                        {
                            NotificationIdsToDisplay.Add(remoteNotification.Id);
                        }

                        Logger.Instance.Info(() => $"Survey display deferred as a notification. Pending count: {NotificationIdsToDisplay.Count()}");
                    }
                }
                else if (remoteNotification.NotificationType != "User")
                {
                    // Remote notifications other than hotel surveys and User type get a details
                    // page, or are queued when a resume is in progress.
                    if (displayImmediately)
                    {
                        Logger.Instance.Info(() => "Pushing notification display.");
                        Device.BeginInvokeOnMainThread(async () => await AppNavPage.PushAsync(new NotificationDetailsPage(remoteNotification)));
                    }
                    else
                    {
                        if (!NotificationIdsToDisplay.Contains(remoteNotification.Id))
                        {
                            NotificationIdsToDisplay.Add(remoteNotification.Id);
                        }
                        Logger.Instance.Info(() => $"Notification display deferred. Pending count: {NotificationIdsToDisplay.Count()}");
                    }
                }
            }
        }

        /// <summary>
        /// Shows notifications that are waiting, on the main thread. On Android in the Inactive
        /// state it scans stored remote notifications. In every other case it drains the two
        /// deferred id lists. Afterwards an Inactive state becomes Active, so the
        /// stored-notification scan runs at most once until the state is set back to Inactive.
        /// </summary>
        internal static void CheckForNotificationsToDisplay()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Inactive on iOS does not match here and falls through to the deferred-list
                // branch.
                if (_applicationSharedState == ApplicationState.Inactive && DeviceInfo.Platform == DevicePlatform.Android)
                {
                    var hotelSurveys = await HotelTransAnsweredSurveyRepo.AllAsync();

                    var remoteNotifications = await RemoteNotificationRepo.AllAsync();
                    // Highest Id first, so pages are pushed in that order.
                    remoteNotifications = remoteNotifications.OrderByDescending(notif => notif.Id).ToList();
                    foreach (var remoteNotification in remoteNotifications)
                    {
                        if (remoteNotification.NotificationType == "Remote" && remoteNotification.Tags.Contains("hotelsurvey"))
                        {
                            var survey = HotelTransportAnsweredSurvey.From(RemoteHotelSurvey.FromJson(remoteNotification.CustomData));
                            // A hotel survey is shown only if no answered survey with the same
                            // NotificationId is already stored; an answered one is not offered
                            // again.
                            if (!hotelSurveys.Exists(obj => obj.NotificationId == survey.NotificationId))
                            {
                                Device.BeginInvokeOnMainThread(async () => await ServiceHelpers.ShowHotelSurveyPageAsync(survey, remoteNotification));
                            }
                        }
                        else if (remoteNotification.New)
                        {
                            // Non-survey notifications are pushed only while still marked New.
                            await AppNavPage.PushAsync(new NotificationDetailsPage(remoteNotification));
                        }
                    }
                }
                else if (_applicationSharedState == ApplicationState.Background || _applicationSharedState == ApplicationState.Active ||
                    DeviceInfo.Platform == DevicePlatform.iOS)
                {
                    // Ids whose survey is no longer stored are skipped silently.
                    foreach (int surveyId in SurveyIdsToDisplay)
                    {
                        var survey = await HotelTransAnsweredSurveyRepository.Instance.GetAsync(surveyId);
                        if (survey != null)
                        {
                            await ServiceHelpers.ShowHotelSurveyPageAsync(survey);
                        }
                    }

                    // Cleared only after the loop, so ids added during the loop's awaits are
                    // cleared without being shown.
                    SurveyIdsToDisplay.Clear();

                    // Each id is re-read from the repository. The same hotel survey test as
                    // HandleNotificationAvailableForPopupAsync decides between the survey page and
                    // the details page.
                    foreach (int notificationId in NotificationIdsToDisplay)
                    {
                        var remoteNotification = await RemoteNotificationRepository.Instance.GetAsync(notificationId);
                        if (remoteNotification != null)
                        {
                            if (remoteNotification.NotificationType == "Remote" && remoteNotification.Tags.Contains("hotelsurvey"))
                            {
                                var survey = HotelTransportAnsweredSurvey.From(RemoteHotelSurvey.FromJson(remoteNotification.CustomData));
                                Device.BeginInvokeOnMainThread(async () => await ServiceHelpers.ShowHotelSurveyPageAsync(survey, remoteNotification));
                            }
                            else
                            {
                                await AppNavPage.PushAsync(new NotificationDetailsPage(remoteNotification));
                            }
                        }
                    }
                    // Cleared after the loop, under the same rule as SurveyIdsToDisplay.
                    NotificationIdsToDisplay.Clear();
                }

                // Runs after either branch.
                if (_applicationSharedState == ApplicationState.Inactive)
                {
                    _applicationSharedState = ApplicationState.Active;
                }
            });
        }

        /// <summary>
        /// The expense property set in force on the given date; the built-in defaults when none is.
        /// </summary>
        public static Framework.DynamicProperty GetEffectiveDynamicPropertySet(DateTime date)
        {
            // Bounds are inclusive at both ends. If several sets cover the date, the last one in
            // the list wins. A null list or no match returns the built-in defaults.
            return ExpenseDynamicProperties?.LastOrDefault(set => set.StartDate <= date && date <= set.EndDate) ?? Framework.DynamicProperty.GetDefault();
        }

        /// <summary>
        /// The last set in list order, whatever its dates; defaults when the list is null or empty.
        /// </summary>
        public static Framework.DynamicProperty GetLatestDynamicPropertySet()
        {
            return ExpenseDynamicProperties?.LastOrDefault() ?? Framework.DynamicProperty.GetDefault();
        }

        /// <summary>
        /// Replaces the container instead of clearing it, so code that still holds the old
        /// container keeps its cookies while new requests start empty.
        /// </summary>
        internal static void ResetCookieContainer()
        {
            CookieContainer = new CookieContainer();
        }

        /// <summary>
        /// Clears the four in-memory service tokens, then deletes every stored access token, so the
        /// next service call needs a new one.
        /// </summary>
        internal static async Task ResetServiceTokensAsync()
        {
            TascToken = null;
            NotificationRegistrationToken = null;
            AnalyticsToken = null;
            ExpenseToken = null;

            await AccessTokenRepository.Instance.DeleteAllAsync();
        }
    }
}
