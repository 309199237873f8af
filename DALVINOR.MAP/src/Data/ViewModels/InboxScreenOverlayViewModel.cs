/*
 * Drives a three-step inbox onboarding overlay: the page flags choose the visible step, and
 * ActivateInboxCommand moves from step one to two, asks the notification API to enable the
 * feature, and on success clears the local inbox caches, waits for messages to be reported, and
 * shows step three. On failure it closes open popups and shows an alert. IsStartup and a stored
 * setting decide whether the "don't show at startup" option is offered.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class InboxScreenOverlayViewModel : ObservableObject
    {
        private int _activePage;
        private bool _isFirstPage;
        private bool _isSecondPage;
        private bool _isThirdPage;
        private readonly NotificationAPIHelper _notificationAPIHelper = new NotificationAPIHelper();
        private readonly InboxNotificationMessagesService _notificationLocalStore = new InboxNotificationMessagesService();
        private readonly InboxSubscriptionService _subscriptionLocalStore = new InboxSubscriptionService();

        public InboxScreenOverlayViewModel(bool isStartup)
        {

            // Starts on step one; IsThirdPage keeps its default false, so exactly one page flag is
            // true until the command runs.
            ActivePage = 1;
            IsFirstPage = true;
            IsSecondPage = false;
            IsStartup = isStartup;
        }



        public int ActivePage
        {
            get => _activePage;
            set => SetProperty(ref _activePage, value);
        }

        public bool IsFirstPage
        {
            get => _isFirstPage;
            set => SetProperty(ref _isFirstPage, value);
        }

        public bool IsSecondPage
        {
            get => _isSecondPage;
            set => SetProperty(ref _isSecondPage, value);
        }
        public bool IsThirdPage
        {
            get => _isThirdPage;
            set => SetProperty(ref _isThirdPage, value);
        }

        public bool IsStartup { get; private set; }

        /// <summary>
        /// Recomputed on every read: true only for an overlay opened at startup when
        /// "DontShowOnboardingAtStartup" is false or missing.
        /// </summary>
        public bool DontShowAtStartupVisible => !(bool)App.SettingsInstance.GetValueOrDefault("DontShowOnboardingAtStartup", false) && IsStartup;

        /// <summary>
        /// The getter builds a new Command on every read.
        /// </summary>
        public Command ActivateInboxCommand => new Command(async () =>
        {

            #region MOVE TO PAGE 2

            // Hiding step one before the 500 ms delay keeps two page flags from being true
            // together.
            IsFirstPage = false;
            await Task.Delay(500);
            IsSecondPage = true;
            #endregion
            
            // Only the exact state "OK" counts as success; anything else shows the response's
            // error text.
            ResponseBool activationResponse = await _notificationAPIHelper.SetFeatureStatus(1);


            if (activationResponse.state == "OK")
            {
                App.SettingsInstance.AddOrUpdateValue("ShowOnboardingPagePage", false);
                await _subscriptionLocalStore.ClearInboxSubscriptionCacheAsync();
                await _notificationLocalStore.ClearNotificationMessagesCacheAsync();

                NotificationMessageCount inboxCounts = new NotificationMessageCount();
                Account account = await App.AccountRepo.GetAsync(App.AccountId);


                if (App.AccountId > -1)
                {

                    #region TIMER LOOP WAIT TIL INBOX ACTIVATED IN AZURE

                    // call azure for inbox notifications counts - wait for 
                    Stopwatch sw = new Stopwatch();
                    // The stopwatch starts before the registration update, so that call's time
                    // counts toward the 90 second limit.
                    sw.Start();
                    int counter = 0;
                    var c = new GeneralSettingsViewModel();
                    await c.UpdateNotificationRegistrationsAsync();

                    // Polls until a message is unseen, 90 seconds pass, or 46 calls are made;
                    // since 45 rounds of 2 second delays already reach 90 seconds, the time limit
                    // usually ends the loop first.
                    while (sw.Elapsed.TotalSeconds < 90 && inboxCounts.unseenMsgCount == 0 && counter < 46)
                    {
                        inboxCounts = await _notificationAPIHelper.GetNotificationCounts(account.EmployeeNumber);
                        await Task.Delay(2000);
                        ++counter;
                    }
                    sw.Stop();
                    #endregion

                }

                // Runs whether or not polling saw messages, and also when no account is set.
                SharedNotificationHelper.UpdateForegroundDashboard();

                #region MOVE TO PAGE 3
                IsSecondPage = false;
                await Application.Current.MainPage.Navigation.PopToRootAsync();
                await Task.Delay(500);
                IsThirdPage = true;
                #endregion
            }
            else
            {
                // Errors from closing popups are swallowed so the alert is still shown.
                try
                {
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        await PopupNavigation.Instance.PopAllAsync(true);
                }
                catch
                {
                }

                await Application.Current.MainPage.DisplayAlert("ERROR", $"Failed to activate the requested feature.\n " + activationResponse.error, "Dismiss");
            }
        });
    }
}
