/*
 * Builds and runs the app's dashboard screen: a custom title bar and a scrollable 5-by-3 grid of
 * icon tiles. The constructor builds the layout once and places the tiles in their stored order.
 * Each OnAppearing then runs a fixed sequence: the onboarding overlay, re-sorting the tiles,
 * one-time help tips, pending notification parameters, a single background account check,
 * notification registration, and the update prompt. The bell and hotel badges are public controls
 * that stay hidden until UpdateBellBadge finds a positive count. Help overlays are stacked on the
 * root AbsoluteLayout above the scroll view and removed together with one tap.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Infrastructure.Data.Dashboard;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Views;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using ScrollView = Xamarin.Forms.ScrollView;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// Dashboard page that hosts the icon grid, title bar and help overlays. Most of its setup
    /// happens in OnAppearing, so the steps re-run every time the page comes back into view.
    /// </summary>
    public class Dashboard : BadgeToolbarItemPage
    {
        /// <summary>
        /// Root of the page content. The scrolling grid is its first child, and help overlays are
        /// added on top of it and later removed.
        /// </summary>
        private readonly AbsoluteLayout _rootAbsoluteLayout;
        /// <summary>
        /// Created in the constructor and used as the BindingContext. It also performs notification
        /// registration from OnAppearing.
        /// </summary>
        private readonly DashboardViewModel _dashboardViewModel;
        /// <summary>
        /// Tile grid with five star-sized rows and three star-sized columns. Every rebuild clears
        /// its children and adds one DashWidgetView per square at that square's Column and Row.
        /// </summary>
        private readonly Grid _dashboard;
        /// <summary>
        /// Text of the bell badge, set by UpdateBellBadge. It stays empty while there is no
        /// positive count.
        /// </summary>
        public Label notificationCountLabel = new Label
        {
            Text = string.Empty,
            TextColor = Color.White,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End
        };
        /// <summary>
        /// Red pill placed over the bell icon. It starts hidden and is shown only while
        /// notificationCountLabel has text.
        /// </summary>
        public Frame notificationCountControl = new Frame
        {
            IsVisible = false,
            HasShadow = false,
            CornerRadius = 7,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Padding = new Thickness(5, 0),
            BackgroundColor = Color.Red
        };
        /// <summary>
        /// Text of the hotel badge, filled from App.HotelBadgeCount in the same way as the bell
        /// badge.
        /// </summary>
        public Label hotelNotificationCountLabel = new Label
        {
            Text = string.Empty,
            TextColor = Color.White,
            FontSize = 12,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End
        };
        /// <summary>
        /// Hotel badge shown beside the menu button rather than over the bell. Its right margin
        /// keeps it aligned with that button.
        /// </summary>
        public Frame hotelNotificationCountControl = new Frame
        {
            IsVisible = false,
            Margin = new Thickness(0, 0, 10, 0),
            HasShadow = false,
            CornerRadius = 7,
            VerticalOptions = LayoutOptions.Start,
            HorizontalOptions = LayoutOptions.End,
            Padding = new Thickness(5, 0),
            BackgroundColor = Color.Red
        };
        /// <summary>
        /// Hidden header tag at the left of the title bar. Tapping it pushes VersionInformation
        /// onto the main page's navigation stack.
        /// </summary>
        public Grid stageTag = new Grid
        {
            HorizontalOptions = LayoutOptions.Start,
            GestureRecognizers =
            {
                new TapGestureRecognizer{
                    Command = new Command(async () =>
                    {
                        await App.Current.MainPage.Navigation.PushAsync(new VersionInformation());
                    })
                }
            },
            Children =
                {
                    new Frame
                    {
                        BackgroundColor = Color.Red,
                        HasShadow = false,
                        CornerRadius = 12,
                        Margin = new Thickness(0, 10),
                        Padding = new Thickness(15, 0),
                        Content = new Label{Text = "" , VerticalOptions = LayoutOptions.Center, TextColor = Color.White},
                    }
                },
            IsVisible = false,
        };

        /// <summary>
        /// Read when the menu button is tapped, to decide which menu to offer.
        /// </summary>
        private readonly ISingletonRepository<GeneralSettings> _generalSettingsRepo;
        private readonly ISingletonRepository<NotificationPreferences> _inboxNotificationPreferencesRepo;
        private readonly NotificationAPIHelper _notificationsAPIHelper;
        private IAuthServices AuthServices { get; set; }
        /// <summary>
        /// Static, so the value is shared by every Dashboard instance. The constructor resets it,
        /// so the help tips are evaluated once per constructed dashboard.
        /// </summary>
        private static bool _helpChecksDone;
        /// <summary>
        /// Type name of the page, used as the key when loading the dashboard's stored tile data.
        /// </summary>
        private static string _pageName;
        /// <summary>
        /// Suppresses the out-of-date prompt while the user is being sent to the store page. It is
        /// cleared at the end of the same OnAppearing call.
        /// </summary>
        private bool _skipVersionCheck;

        /// <summary>
        /// Tile data loaded in the constructor. OnAppearing uses it to rebuild the grid before the
        /// sorted arrangement replaces it.
        /// </summary>
        private List<DashBoardSquare> _dashIconCollection;

        /// <summary>
        /// Default constructor that supplies the shared singletons, the platform helper from
        /// DependencyService and a new AuthServices.
        /// </summary>
        public Dashboard() : this(Logger.Instance, DependencyService.Get<INativeHelper>(), GeneralSettingsRepository.Instance, InboxNotificationPreferencesRepository.Instance, new AuthServices())
        {
        }

        /// <summary>
        /// Builds the whole view tree synchronously. Dependencies are injected so the logger,
        /// repositories and auth service can be substituted.
        /// </summary>
        public Dashboard(ILogger logger, INativeHelper nativeHelper, ISingletonRepository<GeneralSettings> generalSettingsRepo, ISingletonRepository<NotificationPreferences> inboxNotificationPreferencesRepo, IAuthServices authService) : base(logger)
        {
            On<iOS>().SetUseSafeArea(true);
            // The title bar must be created before the badge update, because UpdateBellBadge
            // writes into the badge labels that the title bar hosts.
            NavigationPage.SetTitleView(this, CreateDashboardNavigationBar());
            // The bell starts from the counts the app holds (at start, the stored ones).
            UpdateBellBadge();
            AuthServices = authService;
            _pageName = GetType().Name;
            _dashboardViewModel = new DashboardViewModel();
            BindingContext = _dashboardViewModel;
            _generalSettingsRepo = generalSettingsRepo;
            _inboxNotificationPreferencesRepo = inboxNotificationPreferencesRepo;
            _notificationsAPIHelper = new NotificationAPIHelper();
            // IsBusy brackets the construction and is set back to false at the end of the
            // constructor.
            IsBusy = true;
            Xamarin.Forms.MessagingCenter.Unsubscribe<string>(this, nameof(ConstantKeys.DashboardIconSorting));
            // Any message sent under the DashboardIconSorting key re-runs the tile arrangement.
            // The string payload is ignored.
            Xamarin.Forms.MessagingCenter.Subscribe<string>(this, nameof(ConstantKeys.DashboardIconSorting), async x => await ArrangeIconsAsync(), null);

            Title = "Dashboard";

            BackgroundColor = ConstantColors.DalvinorNeutralBackgroundColor;

            _rootAbsoluteLayout = new AbsoluteLayout();

            // Resetting the static flag lets a newly built dashboard show its help tips again on
            // its first appearance.
            _helpChecksDone = false;

            _dashboard = new Grid
            {
                Padding = App.IsAndroid ? new Thickness(5) : new Thickness(15),
                ColumnSpacing = 0,
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _dashIconCollection = DashBoardData.GetDashBoardData(_pageName);
            // Five rows and three columns, each one star, so the cells share the available space
            // equally.
            Enumerable.Range(0, 5).ToList().ForEach(x => _dashboard.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }));
            Enumerable.Range(0, 3).ToList().ForEach(x => _dashboard.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }));
            // Each square supplies its own cell. Squares that share a cell are drawn on top of
            // each other in list order.
            _dashIconCollection.ForEach(square => _dashboard.Children.Add(new Views.DashWidgetView(square), square.Column, square.Row));

            // The grid sits in a ScrollView because the tiles may not fit on small screens; one of
            // the help tips tells the user to scroll.
            var dashByColumn = new ScrollView
            {
                Content = _dashboard
            };

            // The All flag with bounds (0,0,1,1) stretches the scroll view over the whole root
            // layout. The help overlays use the same method later.
            AbsoluteLayout.SetLayoutFlags(dashByColumn, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(dashByColumn, new Rectangle(0, 0, 1, 1));
            _rootAbsoluteLayout.Children.Add(dashByColumn);

            Content = _rootAbsoluteLayout;

            IsBusy = false;
        }

        /// <summary>
        /// Async void, so exceptions thrown after the first await are not returned to the caller.
        /// The steps run in a fixed order, and each one awaits the one before.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsBusy = true;
            // Set when this appearance is the first load or registered for notifications. When
            // true, analytics are sent at the end.
            var sendAnalyticsEvents = false;
            var shouldShowOnboardingPage = App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.ShowOnboardingPagePage), true);
            var dontShowOnboardingAtStartup = App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.DontShowOnboardingAtStartup), false);

            // Onboarding is considered only while the show flag is still true and the user has not
            // opted out of it at startup.
            if (shouldShowOnboardingPage && !dontShowOnboardingAtStartup)
            {
                // For example, a feature ID of "1.4" turns off onboarding, while "12.0" and "1" do
                // not, because only the text before the first dot is compared.
                var features = await _notificationsAPIHelper.GetFeatureStatusList();
                // A feature ID whose text before the first '.' is "1" turns off onboarding for
                // good. An ID with no '.' does not count.
                if (features != null && features.Any(x => x?.FeatureID != null && x.FeatureID.IndexOf(".") >= 0 && x.FeatureID.Substring(0, x.FeatureID.IndexOf(".")) == "1"))
                {
                    App.SettingsInstance.AddOrUpdateValue(nameof(App.SettingsInstance.ShowOnboardingPagePage), false);
                }
                else
                {
                    // Show Onboarding screen modal
                    await PopupNavigation.Instance.PushAsync(new ScreenOverlayPage(true), true);
                }
            }

            // Rebuilds the grid from the constructor's tile data, so the page shows tiles before
            // the sorted arrangement below finishes.
            _dashboard.Children.Clear();
            _dashIconCollection.ForEach(square => _dashboard.Children.Add(new Views.DashWidgetView(square), square.Column, square.Row));

            Logger.Instance.Info(() => $"{nameof(Dashboard)}.{nameof(OnAppearing)}()");
            // Replaces the tiles again with the order returned by the view model.
            await ArrangeIconsAsync();
            // Returns at once after the first run, because the static flag is set on entry.
            await HandleChangedVersion();
            // Handles any parameter the app was launched with from a notification, and then clears
            // it.
            CheckForNotificationAppParams();

            // FirstTimeLoading defaults to true, so the first appearance after install flips it
            // and asks for analytics to be sent.
            if (App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.FirstTimeLoading), true))
            {
                App.SettingsInstance.AddOrUpdateValue(nameof(App.SettingsInstance.FirstTimeLoading), false);
                sendAnalyticsEvents = true;
            }

            // Starts a background check of the stored credentials. It runs only once per app run.
            ValidateAccountPassword();

            // This is a one-shot request: the flag is cleared before registering, so a failed
            // registration is not retried on the next appearance.
            if (App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.ShouldRegisterForNotifications), false))
            {
                App.SettingsInstance.AddOrUpdateValue(nameof(App.SettingsInstance.ShouldRegisterForNotifications), false);
                // A non-null return value is an error message, which is shown to the user as it
                // is.
                var error = await _dashboardViewModel.RegisterForNotificationsAsync();

                if (error != null)
                {
                    await DisplayAlert("ERROR", error, "OK");
                }

                sendAnalyticsEvents = true;
            }

            // Skipped while _skipVersionCheck is set. App.DoesAppNeedUpdate decides whether the
            // prompt appears.
            var doesAppNeedUpdated = !_skipVersionCheck && App.DoesAppNeedUpdate;

            if (doesAppNeedUpdated)
            {
                // Directly at bottom of bool-evaluated if statement due to need to await DisplayAlert and use its output.
                doesAppNeedUpdated = await DisplayAlert("ERROR", "The DALVINOR Mobile app is out of date. Please update this app.", $"To {(App.IsAndroid ? "Google Play Store" : "App Store")}", "Later");
            }

            // True here only if an update was needed and the user chose the store button instead
            // of Later.
            if (doesAppNeedUpdated)
            {
                // Sets App.SkipPinCheck and the local skip flag before leaving for the store page.
                App.SkipPinCheck = true;
                _skipVersionCheck = true;

                // Give it a fraction of a second for the last display message to fade away.
                await Task.Delay(200);

                // If the platform helper cannot open the store page, the user gets an error alert
                // instead.
                if (!DependencyService.Get<INativeHelper>().OpenAppStorePage())
                {
                    await DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
                }
            }

            // Runs on every appearance, after all the prompts above.
            App.CheckForNotificationsToDisplay();

            if (sendAnalyticsEvents)
            {
                await App.CheckAndSendAnalyticsEventsAsync();
            }

            // Clearing the flag here means it only affects an OnAppearing that starts while this
            // one is still awaiting.
            _skipVersionCheck = false;

            //Page appearance has completed loading
            IsBusy = false;
        }

        /// <summary>
        /// Clears the busy flag so that a later return to the page does not start in the loading
        /// state.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            //disappearing from this page, don't want to show loading if return to this page later
            IsBusy = false;
        }

        /// <summary>
        /// Public so other code can refresh the badges. The work is posted to the main thread
        /// because it changes UI controls.
        /// </summary>
        public void UpdateBellBadge()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // Counts are capped for display. For example, 12000 shows as "9999+", 37 shows as
                // "37", and 0 or a negative count gives an empty string.
                hotelNotificationCountLabel.Text = App.HotelBadgeCount > 9999 ? "9999+" : App.HotelBadgeCount < 1 ? string.Empty : App.HotelBadgeCount.ToString();
                notificationCountLabel.Text = App.NotificationBadgeCount > 9999 ? "9999+" : App.NotificationBadgeCount < 1 ? string.Empty : App.NotificationBadgeCount.ToString();
                // Visibility follows the text, so an empty label hides its red pill.
                hotelNotificationCountControl.IsVisible = hotelNotificationCountLabel.Text.IsNotNullOrEmpty();
                notificationCountControl.IsVisible = notificationCountLabel.Text.IsNotNullOrEmpty();
            });
        }

        /// <summary>
        /// Shows one or two tip overlays, depending on whether this is the first dashboard visit
        /// and how old the last saved version is. It runs at most once per constructed dashboard.
        /// </summary>
        private async Task HandleChangedVersion()
        {
            if (_helpChecksDone)
            {
                return;
            }

            // The flag is set before any await, so an OnAppearing call that overlaps this one
            // returns at the check above.
            _helpChecksDone = true;
            // Declared before the tap command so the command can capture them and remove whichever
            // overlays were actually added.
            Frame scrollPopupHelpContent = null;
            Frame mobileLinksHelpContent = null;

            // Defaults to true, so the first-install tip applies until a tap on the dark screen
            // block clears the flag.
            var showFirstInstallHelp = App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.FirstTimeOpeningDashboardPage), true);

            var lastSavedVersionBuild = App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.LastSavedVersionAndBuild), string.Empty);
            // Dashes become dots so the constant can be parsed as a System.Version. For example, a
            // value written as "4.1-7" would parse as 4.1.7.
            var hardCodedHelp = new Version(Constants.PreviousHelpVersion.Replace('-', '.'));

            // Applies pending settings changes before the saved version string is compared.
            await new AppSettingsUpdater().RunSettingsChangesAsync();

            bool helpVersionCheck;

            // An empty saved version means no build has been recorded yet.
            if (lastSavedVersionBuild.Length > 0)
            {
                // Underscores are treated as dashes, and the string is then split on dashes.
                var parts = lastSavedVersionBuild.Replace('_', '-').Split('-');

                if (parts.Length > 1)
                {
                    // Keeps the first and last pieces. For example, "3.2_1-45" becomes "3.2-1-45",
                    // then ["3.2","1","45"], and finally "3.2.45".
                    lastSavedVersionBuild = parts[0] + "." + parts[parts.Length - 1];
                }

                var lastSavedVersion = new Version(lastSavedVersionBuild.Replace('-', '.'));
                // The update tip is shown only when the saved version is lower than the help
                // version constant.
                helpVersionCheck = lastSavedVersion.CompareTo(hardCodedHelp) < 0;
            }
            else
            {
                // With nothing saved, exactly one tip appears: the scroll tip on a first visit,
                // otherwise the update tip.
                helpVersionCheck = !showFirstInstallHelp;
            }

            // Leaves early with no overlay when neither tip applies.
            if (!showFirstInstallHelp && !helpVersionCheck)
            {
                return;
            }

            // Phones use the smaller named font size for the tip text.
            var helpFontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Small : NamedSize.Medium, typeof(Label));
            // A dark layer over the whole page. A single tap on it dismisses everything and marks
            // the first-install tip as seen.
            ContentView screenBlock = new ContentView
            {
                BackgroundColor = ConstantColors.DarkTransparentBackgroundColor,
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            App.SettingsInstance.AddOrUpdateValue(nameof(App.SettingsInstance.FirstTimeOpeningDashboardPage), false);

                            // Each tip is removed only if it was created and is still attached,
                            // which guards against a second tap.
                            if (scrollPopupHelpContent != null && _rootAbsoluteLayout.Children.Contains(scrollPopupHelpContent))
                            {
                                _rootAbsoluteLayout.Children.Remove(scrollPopupHelpContent);
                            }

                            if (mobileLinksHelpContent != null && _rootAbsoluteLayout.Children.Contains(mobileLinksHelpContent))
                            {
                                _rootAbsoluteLayout.Children.Remove(mobileLinksHelpContent);
                            }

                            //pop screenblock
                            _rootAbsoluteLayout.Children.RemoveAt(_rootAbsoluteLayout.Children.Count - 1);
                        })
                    }
                }
            };

            // Full-page bounds, so the layer catches taps anywhere on the page.
            AbsoluteLayout.SetLayoutFlags(screenBlock, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(screenBlock, new Rectangle(0, 0, 1, 1));
            _rootAbsoluteLayout.Children.Add(screenBlock);

            // The tips are added after the screen block, so they sit above it. Once the tap
            // handler has removed them, the block is the last child and RemoveAt takes it off.
            if (showFirstInstallHelp)
            {
                // InputTransparent lets taps on the tip reach the screen block, so tapping the tip
                // also dismisses it.
                scrollPopupHelpContent = new Frame
                {
                    BackgroundColor = ConstantColors.BackgroundColor,
                    HasShadow = false,
                    BorderColor = Color.Black,
                    InputTransparent = true,
                    Padding = new Thickness(App.IsPhone ? 10 : 20),
                    Content = new Label
                    {
                        BackgroundColor = Color.Transparent,
                        Text = "If all icons are not visible, scroll down.",
                        FontSize = helpFontSize,
                    }
                };

                AbsoluteLayout.SetLayoutFlags(scrollPopupHelpContent, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                // Placed 5% from the left and 90% down the page, at half the page width, with the
                // height sized to the text.
                AbsoluteLayout.SetLayoutBounds(scrollPopupHelpContent, new Rectangle(0.05, 0.9, 0.5, AbsoluteLayout.AutoSize));
                _rootAbsoluteLayout.Children.Add(scrollPopupHelpContent);
            }

            // Both tips can be shown together when this is the first visit and the saved version
            // is older than the help version.
            if (helpVersionCheck)
            {
                mobileLinksHelpContent = new Frame
                {
                    BackgroundColor = ConstantColors.BackgroundColor,
                    HasShadow = false,
                    BorderColor = Color.Black,
                    InputTransparent = true,
                    Padding = new Thickness(App.IsPhone ? 10 : 20),
                    Content = new Label
                    {
                        BackgroundColor = Color.Transparent,
                        Text = "Mobile Links has now replaced Resources/Debriefs. If you cannot find something, please contact the IT Help Desk.",
                        FontSize = helpFontSize,
                    }
                };

                AbsoluteLayout.SetLayoutFlags(mobileLinksHelpContent, AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional);
                // Centered on the page at 70% of its width, with the height fitting the message.
                AbsoluteLayout.SetLayoutBounds(mobileLinksHelpContent, new Rectangle(0.5, 0.5, 0.7, AbsoluteLayout.AutoSize));
                _rootAbsoluteLayout.Children.Add(mobileLinksHelpContent);
            }
        }

        /// <summary>
        /// Loads fresh tile data, has the view model sort it, and swaps the grid contents on the
        /// main thread. It is also triggered by the DashboardIconSorting message.
        /// </summary>
        private async Task ArrangeIconsAsync()
        {
            // Uses a fresh copy of the tile data instead of _dashIconCollection, so the stored
            // collection keeps the constructor's order.
            List<DashBoardSquare> dashBoardSquares = await DashboardViewModel.ArrangeSquaresAsync(DashBoardData.GetDashBoardData(_pageName));
            // The grid is only posted to the main thread, so this method may return before the
            // grid has been replaced.
            Device.BeginInvokeOnMainThread(() =>
            {
                _dashboard.Children.Clear();
                foreach (var square in dashBoardSquares)
                {
                    _dashboard.Children.Add(new Views.DashWidgetView(square), square.Column, square.Row);
                }
            });
            // Clears App.AppResumed after each arrangement.
            App.AppResumed = false;
        }

        /// <summary>
        /// Consumes a launch parameter left by a notification, so each parameter is handled once.
        /// </summary>
        private void CheckForNotificationAppParams()
        {
            Log.Info(() => $"Checking app parameter: {App.ParameterValue ?? "null"}");

            if (App.ParameterValue != null)
            {
                // Clears the list of surveys currently shown, then notifies NewHotelNotification
                // subscribers with a placeholder sender string.
                App.CurrentlyDisplayedSurveys.Clear();

                MessagingCenter.Send("nothing", "NewHotelNotification");

                // Nulling the parameter stops later appearances from repeating the steps above.
                App.ParameterValue = null;
            }
        }

        /// <summary>
        /// Checks the stored credentials against the auth service without blocking the page, at
        /// most once per app run.
        /// </summary>
        private void ValidateAccountPassword()
        {
            if (App.HasAccountBeenValidatedAtStartup)
            {
                return;
            }
            // The flag is set before the task starts, so a failed or slow check is not repeated on
            // later appearances.
            App.HasAccountBeenValidatedAtStartup = true;

            // Runs on a pool thread and is not awaited, so OnAppearing goes on while the check is
            // in flight.
            Task.Run(async () =>
            {
                var account = await App.AccountRepo.GetAsync(App.AccountId);
                string message = "Please check your Employee Number and DALVINOR Password in the Account Settings.";
                bool isAccountInvalid = false;

                // Without a stored account for App.AccountId, no request is made and no alert is
                // shown.
                if (account != null)
                {
                    //We use cancellation token here so that this API call doesn't hang if the API is down/ unreachable
                    using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                    {
                        isAccountInvalid = await AuthServices.IsDalvinorAccountInvalidAsync(cts.Token, account.EmployeeNumber, account.DalvinorPassword);
                    }

                    // Only a positive invalid result raises the alert. The alert is posted to the
                    // main thread because this code runs off the UI thread.
                    if (isAccountInvalid)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlert("Incorrect DALVINOR Login", message, "OK");
                        });
                    }
                }


            });
        }

        /// <summary>
        /// Builds the title bar: the hidden stage tag on the left, the centered title, and on the
        /// right the bell with its badge and the menu button with the hotel badge.
        /// </summary>
        private View CreateDashboardNavigationBar()
        {
            // The badge frames get their labels here, which is why the constructor builds the
            // title bar before calling UpdateBellBadge.
            notificationCountControl.Content = notificationCountLabel;
            hotelNotificationCountControl.Content = hotelNotificationCountLabel;

            // The image ignores input, so taps fall through to the recognizer on the grid that
            // contains the bell and its badge.
            var bellImage = new Xamarin.Forms.ImageButton
            {
                Opacity = 1,
                BackgroundColor = Color.Transparent,
                InputTransparent = true,
                Margin = new Thickness(0, 5, 15, 5),
                Source = new FontImageSource
                {
                    Glyph = "\uE7F4",
                    FontFamily = "RoundMaterial",
                    Color = Color.White
                }
            };

            var bellImageTapGestureRecognizer = new TapGestureRecognizer();
            bellImageTapGestureRecognizer.Tapped += async (s, e) =>
            {
                // Fades to half opacity and back, 50 ms each way, as tap feedback before any
                // navigation.
                await bellImage.FadeTo(0.5, 50);
                await bellImage.FadeTo(1, 50);

                // Does nothing if NotificationsPage is already on top of the app's navigation
                // stack.
                if (App.AppNavPage.Navigation.NavigationStack.LastOrDefault().GetType() == typeof(NotificationsPage))
                {
                    return;
                }

                // Until onboarding is turned off, the bell opens the onboarding overlay in its
                // non-startup form instead of the notifications list.
                var shouldShowOnboardingPage = App.SettingsInstance.GetValueOrDefault(nameof(App.SettingsInstance.ShowOnboardingPagePage), true);
                if (shouldShowOnboardingPage)
                {
                    await PopupNavigation.Instance.PushAsync(new ScreenOverlayPage(false), true);
                }
                else
                {
                    Account currentAccount = await App.AccountRepo.GetAsync(App.AccountId);

                    // Without a stored account for App.AccountId, the bell does nothing.
                    if (currentAccount == null)
                    {
                        return;
                    }

                    // The notifications page is opened for the stored account's employee number.
                    await App.AppNavPage.Navigation.PushAsync(new NotificationsPage(currentAccount.EmployeeNumber));
                }
                
            };
            
            // The three children share a single grid cell; their horizontal options keep them at
            // the start, center and end.
            return new Grid
            {
                Children =
                {
                    // Stage Tag
                    stageTag,
                    // Title
                    new Label
                    {
                        Text = "Dashboard",
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        TextColor = Color.White,
                        FontAttributes = FontAttributes.Bold,
                    },

                    // Buttons
                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.End,
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 15,
                        Children =
                        {
                            // Bell Button Icon
                            new Grid()
                            {
                                // The badge frame sits in the same cell as the bell and, by its
                                // options, in the top-right corner.
                                Children =
                                {
                                    bellImage,
                                    notificationCountControl
                                },
                                GestureRecognizers =
                                {
                                    bellImageTapGestureRecognizer
                                }
                            },

                            // Right Toolbar Buttons
                            new Grid
                            {
                                Children =
                                {
                                    // Settings Button
                                   new Xamarin.Forms.ImageButton
                                    {
                                        BackgroundColor = Color.Transparent,
                                        Margin = new Thickness(0, 5, 10, 5),
                                        Source = new FontImageSource
                                        {
                                            Glyph = "\uE5D4",
                                            FontFamily = "RoundMaterial",
                                            Color = Color.White
                                        },
                                       
                                        Command = new Command(async () =>
                                        {
                                            // The settings record decides which menu is offered;
                                            // hotel survey options appear only when
                                            // EnableHotelTransportSurveys is true.
                                            var settings = await _generalSettingsRepo.GetAsync();

                                            if (settings.EnableHotelTransportSurveys)
                                            {
                                                var choice = await App.AppNavPage.CurrentPage.DisplayActionSheet("Dashboard Menu", "Cancel", null, new string[]
                                                {
                                                    "Remind Me Later Hotel Surveys",
                                                    "Messages & Hotel Surveys",
                                                    "Settings",
                                                    "Feedback"
                                                });

                                                // Cancel or dismissing the sheet matches no case, so
                                                // nothing happens. Only the messages and settings
                                                // choices record a tracking event.
                                                switch (choice)
                                                {
                                                    case "Remind Me Later Hotel Surveys":
                                                        await App.AppNavPage.Navigation.PushAsync(new HotelSurveySubscriptionListPage());
                                                        break;
                                                    case "Messages & Hotel Surveys":
                                                        await TrackingEventHelper.SaveTrackingEventAsync(pageName: "Dashboard", elementName: $"{nameof(App.AppNavPage.CurrentPage.DisplayActionSheet)}_1", typeName: ElementType.DisplayActionSheet);
                                                        await App.AppNavPage.Navigation.PushAsync(new NotificationListPage());
                                                        break;
                                                    case "Settings":
                                                        await TrackingEventHelper.SaveTrackingEventAsync(pageName: "Dashboard", elementName: $"{nameof(App.AppNavPage.CurrentPage.DisplayActionSheet)}_2", typeName: ElementType.DisplayActionSheet);
                                                        await App.AppNavPage.Navigation.PushAsync(new ApplicationSettingsTabbedPage());
                                                        break;
                                                    // This choice pushes onto App.Current.MainPage's
                                                    // navigation, while the other choices use
                                                    // App.AppNavPage.
                                                    case "Feedback":
                                                        await App.Current.MainPage.Navigation.PushAsync(new FeedbackPage());
                                                        break;
                                                }
                                            }
                                            else
                                            {
                                                // Shorter menu used when hotel surveys are off; its
                                                // entries share tracking element names with the
                                                // hotel menu.
                                                var choice = await App.AppNavPage.CurrentPage.DisplayActionSheet("Dashboard Menu", "Cancel", null, new string[]
                                                {
                                                    "Notification Messages",
                                                    "Settings",
                                                });

                                                // As in the hotel menu, any choice that is not
                                                // listed leaves the page unchanged.
                                                switch(choice)
                                                {
                                                    case "Notification Messages":
                                                        await TrackingEventHelper.SaveTrackingEventAsync(pageName: "Dashboard", elementName: $"{nameof(App.AppNavPage.CurrentPage.DisplayActionSheet)}_1", typeName: ElementType.DisplayActionSheet);
                                                        await App.AppNavPage.Navigation.PushAsync(new NotificationListPage());
                                                        break;
                                                    case "Settings":
                                                        await TrackingEventHelper.SaveTrackingEventAsync(pageName: "Dashboard", elementName: $"{nameof(App.AppNavPage.CurrentPage.DisplayActionSheet)}_2", typeName: ElementType.DisplayActionSheet);
                                                        await App.AppNavPage.Navigation.PushAsync(new ApplicationSettingsTabbedPage());
                                                        break;
                                                }
                                            }
                                        })
                                    },
            
                                    // Hotel Notifications count badge
                                    hotelNotificationCountControl
                                }
                            }
                        }
                    }
                }
            };
        }
    }
}
