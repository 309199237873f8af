/*
 * Shows one notification and sends the user on to its settings or person-preferences page. The
 * notification is loaded by id through RestService or taken from the view model's list, then
 * OnNavigateToAnotherLocation opens its link either in the shared HtmlViewPage or in an
 * AppContentView built from an OAuth filter fetch. The shared page's WebView has two Navigating
 * handlers. WebView_Navigating cancels or diverts oauth callbacks, resubmits, login and external
 * links, while the constructor lambda pushes native or web pages for notification, activity and
 * settings URLs. Results come back through the "SettingsSaved" and "PreferencesSaved"
 * MessagingCenter subscriptions, and feedback goes out as NotificationViewModel "Message"
 * broadcasts; the item field holds the current notification and is replaced by resubmit and
 * settings-save results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DALVINOR.MAP.Auth;
using DALVINOR.MAP.Common.Extensions;
using DALVINOR.MAP.Common.Localization;
using DALVINOR.MAP.Data.Services;
using DALVINOR.MAP.Data.Services.Rest;
using DALVINOR.MAP.Data.ViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Model;
using DALVINOR.MAP.NotificationManager.Client;
using DALVINOR.MAP.Pages.LoginPage;
using DALVINOR.MAP.Shared;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailPage : ContentPage
    {
        /// <summary>
        /// Services are resolved by name from ServiceContainer when the page is constructed, and
        /// they are passed on to every AppContentView this page creates.
        /// </summary>
        private CachingService _cachingService = ServiceContainer.Resolve<CachingService>("CachingService");
        private DraftService _draftService = ServiceContainer.Resolve<DraftService>("DraftService");
        private AuthenticationService _authService = ServiceContainer.Resolve<AuthenticationService>(
            "AuthenticationService");
        private ConfigurationService _configurationService =
            ServiceContainer.Resolve<ConfigurationService>("ConfigurationService");
        private ApplicationSettingsService _applicationSettingsService =
            ServiceContainer.Resolve<ApplicationSettingsService>("ApplicationSettingsService"); 
        
        /// <summary>
        /// One HtmlViewPage is reused for every in-app web navigation from this page, so its
        /// WebView keeps the cookies and handlers attached in the constructor across pushes.
        /// </summary>
        private HtmlViewPage _page = new HtmlViewPage();
        private bool pageLoaded = false;
        /// <summary>
        /// The notification currently shown; it is null until OnAppearing or OnDataCompleted fills
        /// it, and it is later replaced by resubmit and settings results.
        /// </summary>
        private Notification item;
        private NotificationDetailViewModel model;

        /// <summary>
        /// Content items whose device lists getDeviceWithActivities updates when an activity editor
        /// reports changes.
        /// </summary>
        List<NotificationDetailContentItem> notificationContent = new List<NotificationDetailContentItem>();

        public NotificationDetailPage()
        {
            InitializeComponent();
            // Only this constructor hides the navigation bar, and it sets no view model, so
            // OnAppearing returns early for pages made this way.
            NavigationPage.SetHasNavigationBar(this, false);

            // WebView_Navigating is subscribed before the lambda below, so both run for each
            // navigation, in that order; the lambda does not read e.Cancel.
            _page.Webview.Navigating += WebView_Navigating;
            _page.Webview.Navigated += WebView_Navigated;
            _page.Webview.Navigating += async (s, e) =>
            {
                // All navigation requests get redirected
                // let them submit and give proper alerts from outside server.
                if (e.Url.Contains("interactive/notification"))
                {
                    // The list and description are hidden and contentView is shown before the
                    // fetch, so the user does not see stale content while the next notification
                    // loads.
                    this.CollectionView.IsVisible = false;
                    contentView.IsVisible = true;
                    this.Description.IsVisible = false;

                    LoadingSpinner.Instance.IsBusy = true;
                    string jsonstring = await RestService.Instance.GetNotification(e.Url);
                    Notification retrievedItem = Notification.FromJson(jsonstring);
                    LoadingSpinner.Instance.IsBusy = false;

                    OpenNotificationPage(retrievedItem.Id);
                }
                else if (e.Url.Contains("activities"))
                {
                    // This branch replaces the cookie collection with the authentication cookies,
                    // whereas the settings branch below adds each cookie to the existing
                    // collection.
                    _page.Webview.Cookies =
                        _authService.GetAuthenticationCookies(_configurationService.BaseMAPEndpoint);
                    
                    string jsonstring = await RestService.Instance.GetActivityData(e.Url);
                    Activity activity = Activity.FromJson(jsonstring);
                    // The activity's DeviceId arrives as a string and is parsed to match device
                    // ids on the current item; Find yields null when no device matches, and that
                    // null is passed on to AppContentView.
                    var device = this.item.devicesCollection?.Items?.Find(x => x.Id == int.Parse(activity.DeviceId));
                    
                    var view = new AppContentView(_applicationSettingsService,
                        _cachingService, _draftService, _configurationService, device, activity);
                    await Navigation.PushAsync(view);

                    // The handler is attached after the push completes, and the editor's later
                    // ActivityUpdated calls feed getDeviceWithActivities.
                    view.ActivityUpdated += getDeviceWithActivities;
                }
                else if  (e.Url.Contains("support") || e.Url.Contains("settings") || e.Url.Contains("personpreferences") || e.Url.Contains("oidc") || e.Url.Contains("_render") || e.Url.Contains("save_preferences"))
                {
                    LoadingSpinner.Instance.IsBusy = true;
                    var data = _authService.GetAuthenticationCookies(_configurationService.BaseMAPEndpoint);
                    foreach (Cookie cookie in data)
                    {
                        _page.Webview.Cookies.Add(cookie);
                    }
                    
                    // The page is pushed before its Source is set, so the shared WebView begins
                    // loading the new URL only once the page is on the stack.
                    await Navigation.PushAsync(_page);
                    _page.Webview.Source = e.Url;
                    LoadingSpinner.Instance.IsBusy = false;
                }
            };
            
            // Passing null arguments makes WebView_Navigated return straight away through its null
            // check, so this call has no effect on the page.
            WebView_Navigated(null, null);
        }
        
        public NotificationDetailPage(string id)
        {
            InitializeComponent();
            
            // The view model is created from the notification id and set as the binding context;
            // OnAppearing later uses its NotificationId to fetch the full notification.
            BindingContext = this.model = new NotificationDetailViewModel(id);
            
            _page.Webview.Navigating += WebView_Navigating;
            _page.Webview.Navigated += WebView_Navigated;
            // Same URL routing as the parameterless constructor, repeated so that pages opened by
            // id handle notification, activity and settings links in the same way.
            _page.Webview.Navigating += async (s, e) =>
            {
                // All navigation requests get redirected
                // let them submit and give proper alerts from outside server.
                if (e.Url.Contains("interactive/notification"))
                {
                    this.CollectionView.IsVisible = false;
                    contentView.IsVisible = true;
                    this.Description.IsVisible = false;

                    LoadingSpinner.Instance.IsBusy = true;
                    string jsonstring = await RestService.Instance.GetNotification(e.Url);
                    Notification retrievedItem = Notification.FromJson(jsonstring);
                    LoadingSpinner.Instance.IsBusy = false;

                    OpenNotificationPage(retrievedItem.Id);
                }
                else if (e.Url.Contains("activities"))
                {
                    _page.Webview.Cookies =
                        _authService.GetAuthenticationCookies(_configurationService.BaseMAPEndpoint);
                    
                    string jsonstring = await RestService.Instance.GetActivityData(e.Url);
                    Activity activity = Activity.FromJson(jsonstring);
                    var device = this.item.devicesCollection?.Items?.Find(x => x.Id == int.Parse(activity.DeviceId));
                    
                    var view = new AppContentView(_applicationSettingsService,
                        _cachingService, _draftService, _configurationService, device, activity);
                    await Navigation.PushAsync(view);

                    view.ActivityUpdated += getDeviceWithActivities;
                }
                else if  (e.Url.Contains("support") || e.Url.Contains("settings") || e.Url.Contains("personpreferences") || e.Url.Contains("oidc") || e.Url.Contains("_render") || e.Url.Contains("save_preferences"))
                {
                    LoadingSpinner.Instance.IsBusy = true;
                    var data = _authService.GetAuthenticationCookies(_configurationService.BaseMAPEndpoint);
                    foreach (Cookie cookie in data)
                    {
                        _page.Webview.Cookies.Add(cookie);
                    }
                    
                    await Navigation.PushAsync(_page);
                    _page.Webview.Source = e.Url;
                    LoadingSpinner.Instance.IsBusy = false;
                }
            };
            
            WebView_Navigated(null, null);
        }

        /// <summary>
        /// Called when an activity editor reports changes. It marks every matching device in
        /// notificationContent with the new activity list, and the work runs on the main thread
        /// because bound UI reads these items.
        /// </summary>
        public void getDeviceWithActivities(int deviceId, List<Activity> activities)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The count is read once before the loop; the body only changes device entries and
                // never the outer list, so the cached length stays valid.
                for (int i = 0, length = notificationContent.Count; i < length; i++)
                {
                    // Content items without devices are skipped, so a null collection or an empty
                    // Items list does not reach FindIndex.
                    if (notificationContent[i].devicesCollection?.Items == null || notificationContent[i].devicesCollection.Items.Count == 0) continue;
                    var index = notificationContent[i].devicesCollection.Items.FindIndex(d => d.Id == deviceId);
                    if (index >= 0)
                    {
                        // A null activities list gives false here, because the lifted comparison
                        // null > 0 is false. For example, two activities give true and an empty
                        // list gives false.
                        notificationContent[i].devicesCollection.Items[index].HasActivities = activities?.Count > 0;
                        // A missing Activities wrapper is created before its Items is assigned, so
                        // the list can always be stored.
                        if (notificationContent[i].devicesCollection.Items[index].Activities == null) notificationContent[i].devicesCollection.Items[index].Activities = new Collection<Activity>();
                        notificationContent[i].devicesCollection.Items[index].Activities.Items = activities;
                    }
                }
            });
        }

        protected void OpenNotificationPage(string id)
        {
            // Detail navigation is delegated to the view model along with this page's Navigation,
            // so the new page is pushed onto the same stack.
            this.model.NavigateToDetailPage(id, Navigation);
        }        
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Without a view model there is no notification id to load, which is the case for the
            // parameterless constructor.
            if (model == null) return;

            // The full notification is fetched only on the first appearance; after that item is
            // set and later appearances go to the view-model branch below.
            if (item == null) {
                var spinner = new LoadingSpinner();
                spinner.IsBusy = true;
                // This uses a local spinner instance rather than the shared
                // LoadingSpinner.Instance used by the WebView handlers.
                string jsonstring = await RestService.Instance.GetNotificationById(model.NotificationId);
                spinner.IsBusy = false;
                try
                {
                    item = Newtonsoft.Json.JsonConvert.DeserializeObject<Notification>(jsonstring);
                    OnDataCompleted(item);
                    // After a successful load the method stops here, so the view-model fallback
                    // below runs only when deserialisation throws or item was already set.
                    return;
                }
                catch (Exception e)
                {
                    
                }
            }
            
            //When clicking a notification from the notification center, the model will already have some data and then will fetch the rest
            if( model.Notifications.Count > 0 )
            {
                // The entry at model.Index of the view model's list is shown, which requires Index
                // to lie within Notifications.
                OnDataCompleted(model.Notifications[model.Index]);
            }

        }

        // SPR #LT-4053935
        // Once the navigate has completed, we evaluate the current URL. If a login request is detected, we need to attempt
        // login before requesting the HTML again.
        protected async void WebView_Navigated(object s, WebNavigatedEventArgs e)
        {
            // A null argument means there is no navigation to inspect, as in the constructor
            // calls.
            if (e == null) return;

            string navigationUrl = e.Url;
            // A non-empty result from IsUriAnExternalEntity marks the URL as needing a login, so
            // the embedded login page is shown modally for that URI.
            if (!string.IsNullOrEmpty(_authService.IsUriAnExternalEntity(navigationUrl)))
            {
                await Navigation.PushModalAsync(new AEPLoginPage(AEPLoginMode.Embedded, new Uri(navigationUrl), "", Navigation));
            }
        }

        protected void WebView_Navigating(object s, WebNavigatingEventArgs e)
        {
            // Cancel is reset first, so each later branch decides alone whether this navigation
            // goes ahead.
            e.Cancel = false;
            // Empty or blank URLs are always cancelled, which also keeps the later Contains and
            // GetQueryStringParameter calls away from a null URL.
            if (e.Url == null || e.Url.Length == 0 || e.Url.Equals("about:blank"))
            {
                e.Cancel = true;
                return;
            }

            if (pageLoaded)
            {
                LoadingSpinner.Instance.IsBusy = true;
            }
            
            // A login-requiring URL is cancelled and the login page is pushed on the main thread.
            // There is no return, so the URL is still checked against the branches below.
            string token = _authService.IsUriAnExternalEntity(e.Url);
            if (!string.IsNullOrEmpty(token))
            {
                Device.BeginInvokeOnMainThread(()=> Navigation.PushAsync(new AEPLoginPage(AEPLoginMode.Embedded, new Uri(e.Url), "", Navigation))
                );
                e.Cancel = true;
            }

            // The oauth query value from a settings callback is handed to of_settings, and the
            // WebView never loads the callback URL itself.
            if (e.Url.Contains("settings?oauth=",StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                string cookievalue = e.Url.GetQueryStringParameter("oauth");
                of_settings(cookievalue);
            }
            else if (e.Url.Contains("resubmit?oauth=",StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                string cookievalue = e.Url.GetQueryStringParameter("oauth");

                // A local spinner is created here and this method never clears it.
                var spinner = new LoadingSpinner();
                spinner.IsBusy = true;
                // The continuation is scheduled on the current synchronization context, so its
                // MessagingCenter sends, its navigation and its write to item happen on the
                // context that raised the navigation.
                RestService.Instance.ResubmitNotification(item.Id, cookievalue).ContinueWith((task) =>
                {
                    // On a fault or cancellation the user sees a failure message, the modal stays
                    // open and item is left unchanged.
                    if (task.Exception != null || task.IsCanceled)
                    {
                        MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel("Resubmit failed", false, false), "Message");
                        return;
                    }
                    Notification notif = Notification.FromJson(task.Result);
                    // The filters in the returned notification's Filter URL become the cached
                    // filters, and the saved dates are then persisted to preferences.
                    _cachingService.SetFiltersFromUrl(new Uri(notif.Filter), false, retreiveAll: true);
                    _cachingService.SaveDatesToPreferences();
                    MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(LocalizeUtils._localizer["ResubmitSuccess"], true, false), "Message");
                    Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync(true));

                    //Displays a success or failure message depending on the result of the notification parse to the current window.
                    string alert = notif.alerts.FirstOrDefault()?.Message;
                    if (alert != null)
                    {
                        if (notif.alerts.FirstOrDefault().Type == "error")
                        {
                            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(alert, false, false), "Message");
                        }
                        else
                        {
                            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(alert, true, false), "Message");
                        }
                    }

                    // The resubmitted notification replaces item, so a later resubmit uses its id.
                    item = notif;
                }, TaskScheduler.FromCurrentSynchronizationContext());

            }
            else if  (e.Url.Contains("_blank-internal"))
            {
                e.Cancel = true;
                // The real target comes from the url query parameter and is loaded in the shared
                // in-app page rather than in the current WebView.
                string internalUrl = e.Url.GetQueryStringParameter("url");
                _page.Webview.Source = internalUrl;
                Navigation.PushAsync(_page);
            }
            else if (e.Url.Contains("_blank"))
            {
                e.Cancel = true;
                // Links marked "_blank", and the login and API links below, are opened through
                // Device.OpenUri instead of loading inside the WebView.
                Device.OpenUri(new Uri(e.Url));
            }
            else if (e.Url.Contains("servlet/sso-login") || e.Url.Contains("api/maplin487"))
            {
                e.Cancel = true;
                Device.OpenUri(new Uri(e.Url));
            }
        }

        private void of_settings(string cookievalue)
        {
            // The oauth value from the settings callback is decrypted; a null result counts as
            // failure, the user sees a message and the modal is closed.
            var data = Encryption.DecryptSettingsData(cookievalue);
            if (data == null)
            {
                MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel("Failed to save settings", false, false), "Message");
                Navigation.PopModalAsync(true);
                return;
            }

            // The decrypted payload carries the updated notification as JSON, and its Filter URL
            // drives the cached filters in the same way as a resubmit.
            Notification notification = Notification.FromJson(data.Notification);

            _cachingService.SetFiltersFromUrl(new Uri(notification.Filter), false, retreiveAll: true);
            _cachingService.SaveDatesToPreferences();
            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel("Settings saved successfully", true, false), "Message");
            Device.BeginInvokeOnMainThread(() => Navigation.PopModalAsync(true));

            // As with resubmit, only the first alert is shown, and its type picks the failure or
            // the success style.
            string alert = notification.alerts.FirstOrDefault()?.Message;
            if (alert != null)
            {
                if (notification.alerts.FirstOrDefault().Type == "error")
                {
                    MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(alert, false, false), "Message");
                }
                else
                {
                    MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(alert, true, false), "Message");
                }
            }
        }
        
        /// <summary>
        /// The notification is stored before the hop to the main thread, so item is already set
        /// when OnNavigateToAnotherLocation reads its pageLink.
        /// </summary>
        void OnDataCompleted(Notification data)
        {
            item = data;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                OnNavigateToAnotherLocation(item);
            });
        }

        /// <summary>
        /// Opens the notification's settings link, and otherwise its person-preferences link, with
        /// a MessagingCenter subscription that reacts when that page reports a save. It keeps the
        /// view model busy until the awaited pushes finish.
        /// </summary>
        private async void OnNavigateToAnotherLocation (Notification result) 
        {
            this.model.IsBusy = true;
            // it was causing an error x.x.x.x/null when user logs in and clicks on the notification from notification center
            if (model.NotificationId == null)
            {
                model.NotificationId = result.Id;
            }

            // TryGetValue leaves settingsLink null when the key is missing, and that null is what
            // selects the person-preferences branch.
            item.pageLink.TryGetValue("settings", out string settingsLink);
            if (settingsLink != null)
            {
                // The earlier subscription is removed first, so repeated calls for this page,
                // including the re-entry below, leave one "SettingsSaved" handler rather than
                // several.
                MessagingCenter.Unsubscribe<NotificationViewModel>(this, "SettingsSaved");
                MessagingCenter.Subscribe<NotificationViewModel>(this, "SettingsSaved", async (obj) => {
                    // The handler ignores the message payload and reads result, the notification
                    // captured when this subscription was made; havedata must be convertible to a
                    // boolean.
                    bool isSuccess = Convert.ToBoolean(result.havedata);
                    if (isSuccess)
                    {
                        this._cachingService.SetFiltersFromUrl(result.uri, false, retreiveAll: true);

                        var hasAlerts = result.alerts.Count > 0;
                        var alerts = result.alerts;
                        bool isError = result.type == null ? false : result.type.Equals("error");

                        if (!hasAlerts)
                        {
                            // With no alerts, the message depends on result.type being "error"; a
                            // null type counts as success.
                            string message = isError ? "Your settings could not be saved – Please try again later" : "Your settings were saved successfully";
                            // SPR #LT-4025501
                            if (!isError && this._cachingService.UserFilters.RestoreImmediately)
                            {
                                message = "Your settings are being applied – please wait a moment";
                            }
                            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(message, !isError, false), "Message");
                            this._cachingService.SaveDatesToPreferences();
                        }
                        else
                        {
                            Notification notif = item;
                            // Alert merge: existing collects every (Type, Message) pair of
                            // item.alerts that also appears in the new alerts. For example, if
                            // item has (error,"A") and result has (error,"A") and (note,"B"), only
                            // (note,"B") is appended.
                            var existing = new List<Tuple<string, string>>();
                            for (int i = notif.alerts.Count - 1; i >= 0; i--)
                            {
                                Alert alert = notif.alerts[i];
                                for (int j = alerts.Count - 1; j >= 0; j--)
                                {
                                    if (string.Equals(alert.Type, alerts[j].Type) && string.Equals(alert.Message, alerts[j].Message))
                                    {
                                        existing.Add(new Tuple<string, string>(alert.Type, alert.Message));
                                    }
                                }
                            }

                            foreach (Alert alert in alerts)
                            {
                                // Tuple equality compares both strings by value, so a newly built
                                // tuple matches one already in the list.
                                if (!existing.Contains(new Tuple<string, string>(alert.Type, alert.Message)))
                                {
                                    notif.alerts.Add(alert);
                                }
                            }
                            if (!string.IsNullOrEmpty(result.filter))
                            {
                                notif.filter = result.filter;
                            }

                            // The merged notification is routed again on the main thread, which
                            // re-subscribes this handler and reloads the settings data.
                            Device.BeginInvokeOnMainThread(() => OnNavigateToAnotherLocation(notif));
                            // The first new alert is broadcast as a failure message; this branch
                            // only runs when there is at least one alert.
                            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(alerts[0].Message, false), "Message");
                        }

                        // Indexing pageLink directly expects result to have a "settings" link,
                        // unlike the TryGetValue lookups used elsewhere.
                        _page.Webview.Source = result.pageLink["settings"];
                        await Navigation.PushAsync(_page);
                    }
                });
                // The optional settingsMessage link is passed along, and LoadWithOAuth builds
                // extra request data from it only when it is not blank.
                item.pageLink.TryGetValue("settingsMessage", out string settingsMessageLink);
                await LoadWithOAuth(settingsLink, settingsMessageLink, _cachingService.UserFilters, isOnSettingsPage: true);
            }
            else
            {
                item.pageLink.TryGetValue("personpreferences", out string prefsLink);
                if (prefsLink != null)
                {
                    // The preference broadcast carries no data; the selected device is read back
                    // from cached application preferences on the main thread.
                    MessagingCenter.Subscribe<object>(this, "PreferencesSaved", (obj) =>
                    {
                        this.model.Device = null;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            string value = _cachingService.GetApplicationPreference(CachingService.PREFERENCE_DEVICE);
                            if (value != null)
                            {
                                // The stored preference is a string and is converted to the device
                                // id here; a missing preference leaves Device null.
                                this.model.Device = Convert.ToInt32(value);
                            }
                            string message = this._cachingService.UserFilters.RestoreImmediately ?
                            "Your settings are being applied – please wait a moment" :
                            "Your settings have been saved successfully";

                            MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(message, true, false), "Message");
                        });
                    });
                    _page.Webview.Source = prefsLink;
                    await Navigation.PushAsync(_page);
                }

            }
            // Because the awaited pushes above come first, the busy flag is cleared only after the
            // next page has been pushed.
            this.model.IsBusy = false;
        }

        /// <summary>
        /// Fetches the filter page for url with OAuth and opens it in an AppContentView. It sends
        /// an error message instead when the fetch fails, returns nothing or cannot be decrypted,
        /// and isOnSettingsPage switches those messages to the save wording.
        /// </summary>
        private async Task LoadWithOAuth(string url, string settingsMessageLink, DataFilter filter, bool isOnSettingsPage = false)
        {
            this.model.IsBusy = true;
            string retval;
            // A throwaway view model with no id and no notification is used only to turn the
            // settings-message link into request data; a blank link sends null instead.
            var data = !string.IsNullOrWhiteSpace(settingsMessageLink) ? new NotificationDetailViewModel(id: null, notification: null).SaveSettingsFilter(settingsMessageLink) : null;
            try
            {
                retval = await RestService.Instance.GetFiltersFromOAuthGet(filter, url, data);
            }
            catch(Exception e)
            { 
                // On the settings page a fetch exception ends the method after its message;
                // elsewhere retval becomes null and the "Page load Failed" branch below reports
                // the failure.
                if (isOnSettingsPage)
                {
                MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel("Saving Settings Failed", false), "Message");
                return;
            }
            retval = null;
        }
            if (retval != null)
            {
                try
                {
                    // Decryption here serves only as a check: its result is discarded, and an
                    // exception means the response is unusable, so the user gets an error and no
                    // page is pushed.
                    string dummy = string.Copy(retval);
                    Encryption.DecryptFilterData(dummy);
                }
                catch
                {
                    string err_msg = "Loading Settings failed";
                    if (isOnSettingsPage)
                        err_msg = "Saving Settings Failed";
                    MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(err_msg, false), "Message");
                    return;
                }
                if (MAPApplication.IsDebugMode)
                    DebugLogger.LogMessageToConsole($"retVal: {retval}");

                // The sort view model is tied to this notification and its sorts are copied to
                // columns before it is handed, with the raw response and the shared page, to the
                // new view.
                var dropdownVM = new SortDropDownViewModel(_cachingService);
                dropdownVM.NotificationId = model.NotificationId;
                dropdownVM.CopySortsToColumns();

                AppContentView view = new AppContentView(_applicationSettingsService, _cachingService, _draftService, _configurationService, dropdownVM, _page, retval, isOnSettingsPage);
                await Navigation.PushAsync(view);
            }
            else
            {
                string err_msg ="Page load Failed";
                if (isOnSettingsPage)
                    err_msg = "Saving Settings Failed";
                MessagingCenter.Send<NotificationViewModel>(new NotificationViewModel(err_msg, false), "Message");
            }
            this.model.IsBusy = false;
        }

        // Item template for an alert: a framed label whose colours follow the alert level and the app theme.
        private static DataTemplate CreateAlertItemTemplate()
        {
            // The template lambda runs once for each created cell, so every cell gets its own
            // frame, label and triggers, and ThemeColor reads the theme at that moment.
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    CornerRadius = 8f,
                    Padding = new Thickness(10),
                    HasShadow = false,
                    Margin = new Thickness(0, 10)
                };

                // The frame colours follow the item's level value: "caution", "warning" and "note"
                // each set a background and a border, and any other level keeps the frame
                // defaults.
                var cautionFrameTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("level"), Value = "caution" };
                cautionFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeColor(Color.Yellow, Color.Black) });
                cautionFrameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = ThemeColor(Color.Black, Color.Yellow) });
                frame.Triggers.Add(cautionFrameTrigger);

                var warningFrameTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("level"), Value = "warning" };
                warningFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeColor(Color.White, Color.Black) });
                warningFrameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = Color.Red });
                frame.Triggers.Add(warningFrameTrigger);

                var noteFrameTrigger = new DataTrigger(typeof(Frame)) { Binding = new Binding("level"), Value = "note" };
                noteFrameTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = ThemeColor(Color.White, Color.FromHex("#251f2d")) });
                noteFrameTrigger.Setters.Add(new Setter { Property = Frame.BorderColorProperty, Value = ThemeColor(Color.Black, Color.White) });
                frame.Triggers.Add(noteFrameTrigger);

                var label = new Label
                {
                    TextColor = Color.White,
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                label.SetBinding(Label.TextProperty, new Binding("display"));
                // The font size comes from the nearest ancestor whose binding context is a
                // NotificationDetailViewModel, through its ThemeManager path, rather than from the
                // alert item itself.
                label.SetBinding(Label.FontSizeProperty, new Binding("ThemeManager.Fontsizes.DetailViewHyperlinkFontSize",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(NotificationDetailViewModel))));

                // The label triggers mirror the frame triggers, so the text colour contrasts with
                // each level's background; an unlisted level keeps the white text set above.
                var cautionLabelTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("level"), Value = "caution" };
                cautionLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeColor(Color.Black, Color.Yellow) });
                label.Triggers.Add(cautionLabelTrigger);

                var warningLabelTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("level"), Value = "warning" };
                warningLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Red });
                label.Triggers.Add(warningLabelTrigger);

                var noteLabelTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("level"), Value = "note" };
                noteLabelTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = ThemeColor(Color.Black, Color.White) });
                label.Triggers.Add(noteLabelTrigger);

                frame.Content = label;
                return new ViewCell { View = frame };
            });
        }

        /// <summary>
        /// Picks the dark colour only when the app theme is Dark; with no current Application, or
        /// with any other theme, the light colour is returned.
        /// </summary>
        private static Color ThemeColor(Color light, Color dark)
        {
            return Application.Current?.RequestedTheme == OSAppTheme.Dark ? dark : light;
        }
    }
}
