using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using DALVINOR.MAP.Pages;
using System.Timers;
using DALVINOR.MAP.Infrastructure.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Element = DALVINOR.MAP.Data.Models.Inbox.Element;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class NotificationDetailViewModel : ObservableObject
    {
        readonly DALVINOR.MAP.Helpers.NotificationAPIHelper api = new DALVINOR.MAP.Helpers.NotificationAPIHelper();
        readonly string regExPattern = $"<a[^>]*>([^<]+)<\\/a>";

        private enum Direction 
        {
            Previous = -1,
            None = 0,
            Next = 1
        }

        ObservableRangeCollection<NotificationMessage> _msgs;
        int _msgIndex;

        System.Timers.Timer _markMsgReadDelayTimer;
        INativeHelper _nativeHelper;

        const string _inboxWelcomeMessageSubCategory = "InboxWelcomeMessage";

        bool isBusy;
        List<HyperLink> links;

        /// <summary>
        /// The _msgs null check matters because this is evaluated by the NavigateNext command. The
        /// last valid index is Count - 1; for 3 messages, Next is allowed only at index 0 or 1.
        /// </summary>
        bool _canNavigateNext => _msgs != null && _msgIndex < _msgs.Count - 1;
        bool _canNavigatePrevious => _msgIndex > 0;

        public string Priority => _msgs[_msgIndex].Priority;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                SetProperty(ref isBusy, value);
                RefreshCanExecutes();
            }
        }
        public bool IsFlagged => _msgs[_msgIndex].IsFlagged;
        public bool IsDeleted => _msgs[_msgIndex].IsDeleted;
        public bool IsNotDeleted => !IsDeleted;
        public string FlaggedLabel => _msgs[_msgIndex].IsFlagged ? "Unflag" : "Flag";
        public string DeletedLabel => _msgs[_msgIndex].IsDeleted ? "Undelete" : "Delete";
        public long MessageId => _msgs[_msgIndex].MsgID;
        public string Subject => _msgs[_msgIndex].Subject;

        public string MsgFrom => _msgs[_msgIndex].MsgFrom;
        public DateTime Timestamp => _msgs[_msgIndex].CreateDateTime;
        public string MsgReadMarkerColor => _msgs[_msgIndex].MessageRead == false ? "#007bf8" : "Transparent";
        public string UnreadReadLabel => _msgs[_msgIndex].MessageRead == false ? "Read" : "Unread";

        public string AvatarViewColor => _msgs[_msgIndex].AvatarViewColor;
        public string AvatarFirstCharacter => _msgs[_msgIndex].AvatarFirstCharacter;
        public string SubCategory => _msgs?[_msgIndex]?.SubCategory;

        public string Category => _msgs?[_msgIndex]?.Category;
        public IList<Element> ElementList { get; set; }

        public NotificationThemeManager ThemeManager { get; }

        NotificationMessageOEX _notificationMessageOEX;
        InboxNotificationMessagesService notificationLocalStore;

        public Command<string> FollowHyperLink { get; }

        public Command MarkReadUnreadNotification { get; }

        public Command DeleteNotification { get; }

        public Command TapPhoneDialerCommand { get; }

        public Command TapEmailCommand { get; }

        public Command SnoozeNotification { get; }

        public Command FlagNotification { get; }

        public Command NavigateNext { get; }

        public Command NavigatePrevious { get; }

        public Command ExecuteActionButton { get; }

        public NotificationDetailViewModel(ObservableRangeCollection<NotificationMessage> notifications, NotificationMessageOEX notificationOEX)
        {
            _nativeHelper = DependencyService.Get<INativeHelper>();
            ThemeManager = NotificationThemeManager.Instance;

            // The list is the shared collection from the caller. Flag, read and delete changes are
            // made on its items, so the caller sees them.
            _msgs = notifications ?? throw new ArgumentNullException("Notifications list is null when passed to NotificationDetailViewModel", nameof(notifications));
            // IndexOf on a null message returns -1, so both a null OEX and a message absent from
            // the list end in the exception below.
            _msgIndex = notifications.IndexOf(notificationOEX?.Message);

            if (_msgIndex < 0)
            {
                TrackingEventHelper.TrackActivityAsync($"Null or Notification not found in the list when passed to {nameof(NotificationDetailViewModel)} - MsgID: {notificationOEX?.Message?.MsgID}");
                throw new ArgumentException($"Null or Notification not found in the list when passed to {nameof(NotificationDetailViewModel)}", nameof(notificationOEX));
            }

            _notificationMessageOEX = notificationOEX;
            notificationLocalStore = new InboxNotificationMessagesService();

            FollowHyperLink = new Command<String>
                (
                  async (string href) => await OnFollowHyperLink(href),
                  CanCommandExecute
                );

            SnoozeNotification = new Command
                (
                  OnSnoozeNotification,
                  CanCommandExecute
                );

            MarkReadUnreadNotification = new Command
                (
                  OnMarkNotificationReadUnread,
                  CanCommandExecute
                );

            TapPhoneDialerCommand = new Command<string>
               (
                 async (string href) => await OnTapPhoneDialer(href),
                 CanCommandExecute
               );

            TapEmailCommand = new Command<string>
              (
                async (string href) => await OnTapEmail(href),
                CanCommandExecute
              );

            DeleteNotification = new Command
                (
                  OnDeleteNotification,
                  CanCommandExecute
                );

            FlagNotification = new Command
                (
                  OnFlagNotification,
                  CanCommandExecute
                );

            NavigateNext = new Command((object d) =>
            {
                OnNavigation(Direction.Next);
            }, (object x) => _canNavigateNext);

            NavigatePrevious = new Command((object d) =>
            {
                OnNavigation(Direction.Previous);
            }, (object x) => _canNavigatePrevious);

            /// This command is a helper command to handle AlertCTA and AlertCTAStructured action buttons
            /// To execute a function on the PAGE (which needs access to the NotificationOEX object -i.e. OnTapEmail(url) function asking user to email an DALVINOR Safety Dept.), 
            /// we need to create a custom command to execute a function back on the PAGE side.
            /// Please see NotificationDetailPage.xaml.cs for reference, OnActionButtonTapped(object sender, EventArgs e)
            /// which calls the PAGE's ViewModel function OnExecutingActionButtonTapped
            /// 
            ExecuteActionButton = new Command<Action>((Action a) =>
            {
                OnExecutingActionButton(a);
            });

            // The timer starts disabled and is only started by ViewCurrentNotification, for unread
            // messages. Interval is in milliseconds, so this is one second.
            _markMsgReadDelayTimer = new System.Timers.Timer();
            _markMsgReadDelayTimer.Enabled = false;
            _markMsgReadDelayTimer.Interval = 1000;
            _markMsgReadDelayTimer.Elapsed += MarkMsgReadDelayTimerElapsed;

            // Runs last because it calls RefreshCanExecutes, which needs every command above to
            // already exist.
            ViewCurrentNotification();
        }

        private void OnExecutingActionButton(Action a)
        {
            a(); //execute the passed Action function on the PAGE, 
        }

        /// <summary>
        /// Rebuilds all per-message state for the message at _msgIndex. It must run after every
        /// index change. Stopping the timer first keeps a pending read-mark from firing against the
        /// newly shown message.
        /// </summary>
        void ViewCurrentNotification()
        {
            _markMsgReadDelayTimer.Stop();

            // Links are extracted before the body is built because the fallback below reuses them
            // when the body yields no elements.
            links = SharedNotificationHelper.ExtractHyperLinks(_msgs[_msgIndex].MsgBody);

            ElementList = SharedNotificationHelper.BuildMessageBody(_msgs[_msgIndex].MsgBody);

            // An empty element list means MsgBody could not be parsed into elements. The raw body
            // is then shown as one paragraph, followed by any hyperlinks as separate elements.
            if (ElementList.Count == 0)
            {
                //failsafe in case MsgBody wasn't delivered properly (i.e. not an XML string payload)
                //Create a paragraph element with MsgBody text
                string messageBody = _msgs[_msgIndex].MsgBody;

                //rebuild message-text field after removing <a> tags in messagebody, leaving the hyperlink section (display string) in the text, 
                //so the display field below can display the hyperlink text 
                if (links.Count > 0)
                {
                    //create list of hyperlinks
                    ElementList = links.Select(x => new Element
                    {
                        type = Constants.MsgBodyElements.hyperlink,
                        display = x.display,
                        href = x.href
                    }).ToList();


                    //strip-out all <a> and </a> hyperlink tags including anything in between
                    messageBody = Regex.Replace(messageBody, regExPattern, string.Empty);

                    //then remove the paragraph tags so we are left with plain message-text in between the <a> and </a> tags. this element will then be displayed as a label (i.e. see below)
                    messageBody = messageBody.Replace("<p>", string.Empty).Replace("</p>", string.Empty);
               }

                // The text paragraph always goes first, ahead of any hyperlink elements built
                // above. With 2 links the list becomes paragraph, link, link.
                ElementList.Insert(0, new Element
                {
                    type = Constants.MsgBodyElements.paragraph,
                    display = messageBody
                });
            }

            // add a button after all content is built above
            // until we have an actual model response from NotificationManager with the correct
            // content to denote this structure; hardcode special rules for certain logins
            if((SubCategory == _inboxWelcomeMessageSubCategory) || Constants.ShowFeedbackButtonOnAllMessages)
            {

                // The first element is bolded only for the welcome message, not when the feedback
                // button is shown on all messages. The Count check guards against an empty list.
                if(ElementList.Count > 0 && SubCategory == _inboxWelcomeMessageSubCategory)   
                {
                    // first and only element in the welcome message when it's shown
                    // should be bolded since it's the "heading" or title to the mesage
                    ElementList[0].format = new ElementFormatting() { IsBold = true };
                }

                // add a button/cell for the feedback buttons
                ElementList.Add(new Element()
                {
                    type = Constants.MsgBodyElements.feedback,
                    optionalTitle = "Mobile App Experience",
                    optionalText = "You can enrich your DALVINOR Mobile experience by reporting technical issues and providing suggestions.  We welcome your feedback.",
                    display = "Submit Feedback",
                    actionIcon = new FontImageSource{
                        Glyph = "\ue163", // message icon
                        FontFamily = "RoundMaterial",
                        Color = SubCategory == _inboxWelcomeMessageSubCategory ? Color.White : Color.CornflowerBlue
                    },
                    action = async () => {
                        // Welcome-message feedback carries no message reference. Other messages
                        // pass their MsgID so the feedback can be tied back to them.
                        string refMessageId = SubCategory == _inboxWelcomeMessageSubCategory ? null : $" - Reference Message Id: {MessageId}";

                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new FeedbackPage(refMessageId, Category, SubCategory));
                    }});
            }

            // Navigation availability depends on _msgIndex, so CanExecute is refreshed before the
            // bound properties are raised.
            RefreshCanExecutes();

            OnPropertyChanged(nameof(MsgReadMarkerColor));
            OnPropertyChanged(nameof(UnreadReadLabel));
            OnPropertyChanged(nameof(AvatarViewColor));
            OnPropertyChanged(nameof(AvatarFirstCharacter));
            OnPropertyChanged(nameof(Subject));
            OnPropertyChanged(nameof(MsgFrom));
            OnPropertyChanged(nameof(Timestamp));
            OnPropertyChanged(nameof(Category));
            OnPropertyChanged(nameof(IsFlagged));
            OnPropertyChanged(nameof(Priority));
            OnPropertyChanged(nameof(IsDeleted));
            OnPropertyChanged(nameof(IsNotDeleted));
            OnPropertyChanged(nameof(ElementList));
            OnPropertyChanged(nameof(DeletedLabel));
            OnPropertyChanged(nameof(FlaggedLabel));
            OnPropertyChanged(nameof(SubCategory));

            // Only unread messages start the one-second delay. Stepping away within that second
            // stops the timer and leaves the message unread.
            if (_msgs[_msgIndex].MessageRead == false)
            {
                _markMsgReadDelayTimer.Start();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread one second after an unread message is shown. It marks the
        /// message read, saves it locally and then tries to sync. Any exception is only logged, so
        /// a failure leaves the in-memory flags set but may leave the server unsynced.
        /// </summary>
        private async void MarkMsgReadDelayTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                _markMsgReadDelayTimer.Stop();

                _msgs[_msgIndex].MessageRead = true;
                _msgs[_msgIndex].MobileReceived = true; //always mark mobile received

                OnPropertyChanged(nameof(MsgReadMarkerColor));
                OnPropertyChanged(nameof(UnreadReadLabel));

                if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                {
                    // The decrement is posted to the main thread because the badge count is bound
                    // to UI. The in-sync flag is cleared so the count is later reconciled with the
                    // server.
                    Device.BeginInvokeOnMainThread(() => App.NotificationBadgeCount--);
                    App.IsNotificationCountInSync = false;
                }

                //always save notification to local storage regardless of online status
                await notificationLocalStore.SaveNotificationMessageToStorageAsync(_msgs[_msgIndex]);

                // The flags envelope is built after the local save, so the server receives the
                // same MessageRead and MobileReceived values that were just stored.
                var env = new ModifiedNotificationDto(_msgs[_msgIndex]).flagsEnvelope;
                // Count stays 0 when offline, so the block below runs whenever there is no
                // connection.
                int count = 0;
                if (App.IsConnected)
                {
                    //sync message flags to webserver
                    count = await api.SyncSingleMessageFlags(env); /*current unread msg count for this user in global NotificationBadgeCount*/

                    // The server's unread count replaces the locally adjusted badge count,
                    // overwriting the earlier decrement.
                    App.NotificationBadgeCount = count;

                    _nativeHelper.SetAppBadge(count);
                }

                //tag the message so it will be saved to webservice next time a flags batch is saved
                if (count < 0 || !App.IsConnected)
                {
                    _msgs[_msgIndex].IsModified = true;
                    _msgs[_msgIndex].MobileReceived = true; //always mark mobile received

                    await notificationLocalStore.SaveNotificationMessageToStorageAsync(_msgs[_msgIndex]);

                    var storedMessages = await notificationLocalStore.GetAllNotificationMessageFromStorageAsync();
                    // While offline, the badge is recomputed from storage as the number of
                    // messages not yet MobileReceived. For example, 5 stored messages with 2 not
                    // received gives a badge of 2.
                    App.NotificationBadgeCount = storedMessages.Count(msg => !msg.MobileReceived);

                    _nativeHelper.SetAppBadge(App.NotificationBadgeCount);
                }

            }
            catch (Exception ex)
            {
                await TrackingEventHelper.TrackActivityAsync($"EXCEPTION: NotificationDetailViewModel.MarkMsgReadDelayTimerElapsed - {ex.Message}");
            }
        }

        /// <summary>
        /// Callers must check _canNavigateNext or _canNavigatePrevious first. A move past either
        /// end, or Direction.None, throws.
        /// </summary>
        void OnNavigation(Direction direction)
        {
            if (direction == Direction.Next && _msgIndex < _msgs.Count - 1)
            {
                _msgIndex += 1;
                ViewCurrentNotification();
            }
            else if (direction == Direction.Previous && _msgIndex > 0)
            {
                _msgIndex -= 1;
                ViewCurrentNotification();
            }
            else
                throw new ArgumentOutOfRangeException("Incorrect direction passed to OnNavigation", nameof(direction));
        }

        async void OnFlagNotification()
        {
            try
            {
                //this command will not execute while this pages is busy which is technically
                //irrelevant as long as there are no async/concurrency methods being called
                IsBusy = true;

                // The shared list may have changed while this page was open. The index is
                // re-resolved from the OEX message before it is used to modify anything.
                ConfirmIndexInNotificationList();

                _msgs[_msgIndex].IsFlagged = !_msgs[_msgIndex].IsFlagged;
                _msgs[_msgIndex].IsModified = true;
                OnPropertyChanged(nameof(IsFlagged));
                OnPropertyChanged(nameof(FlaggedLabel));

                await notificationLocalStore.SaveNotificationMessageToStorageAsync(_msgs[_msgIndex]);
            }
            catch
            {
                //concurrency exceptions are tolerable as is
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async Task OnTapEmail(string href)
        {
            try
            {
                IsBusy = true;

                var matchingElement = FindEmailRecipientName(ElementList, href);

                string namecolname = $"\"{matchingElement}\" <{href}>";

                List<string> recipients = new List<string>
                {
                    namecolname
                };

                var message = new EmailMessage
                {
                    Subject = "Email from DALVINOR Mobile App",
                    To = recipients,
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException ex)
            {
                await TrackingEventHelper.SaveTrackingEventAsync(Constants.NotificationDetailPageName, nameof(TapEmailCommand), ElementType.TapGestureRecognizer, $"An email client was not found on this device: {ex.Message}: {href}");
                return;
            }
            catch (Exception ex)
            {
                await TrackingEventHelper.SaveTrackingEventAsync(Constants.NotificationDetailPageName, nameof(TapEmailCommand), ElementType.TapGestureRecognizer, $"Email error occured: {ex.Message}: {href}");
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Uses the display text of the first element whose href matches, and falls back to a fixed
        /// name when no match has display text.
        /// </summary>
        private string FindEmailRecipientName(IList<Element> elementList, string href)
        {
            var match = ElementList.Where(x => x.href == href).FirstOrDefault();

            if (match?.display != null)
                return match.display;

            return "DALVINOR Mobile Mail";
        }

        async Task OnTapPhoneDialer(string href)
        {
            try
            {
                IsBusy = true;

                PhoneDialer.Open(href);
            }
            catch (FeatureNotSupportedException)
            {
                await Application.Current.MainPage.DisplayAlert("Error", "Sorry, this device does not support this feature.", "Got it");
                return;
            }
            catch (Exception)
            {
                await TrackingEventHelper.SaveTrackingEventAsync(Constants.NotificationDetailPageName, nameof(TapPhoneDialerCommand), ElementType.TapGestureRecognizer, $"Error occured. device may not have access to phone dialer:{href}");
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void OnDeleteNotification()
        {
            try
            {
                //this command will not execute while this pages is busy which is technically
                //irrelevant as long as there are no async/concurrency methods being called
                IsBusy = true;

                ConfirmIndexInNotificationList();

                _msgs[_msgIndex].IsDeleted = !_msgs[_msgIndex].IsDeleted;
                _msgs[_msgIndex].IsModified = true;

                await notificationLocalStore.SaveNotificationMessageToStorageAsync(_msgs[_msgIndex]);

                // The OEX object is updated so the previous page receives the message with its new
                // deleted state.
                _notificationMessageOEX.Message = _msgs[_msgIndex];

                if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                {
                    // if the message is deleted then reduce app count by 1 else increase app count by 1
                    App.NotificationBadgeCount = _msgs[_msgIndex].IsDeleted ? App.NotificationBadgeCount - 1 : App.NotificationBadgeCount + 1;
                    App.IsNotificationCountInSync = false;
                }

                await Application.Current.MainPage.Navigation.PopAsync();
            }
            catch
            {
                //concurrency exceptions are tolerable as is
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Manual read/unread toggles set IsModified, so the change is picked up by the next flags
        /// batch sync rather than being synced immediately here.
        /// </summary>
        async void OnMarkNotificationReadUnread()
        {
            try
            {
                //this command will not execute while this pages is busy which is technically
                //irrelevant as long as there are no async/concurrency methods being called
                IsBusy = true;

                ConfirmIndexInNotificationList();

                _msgs[_msgIndex].MessageRead = !_msgs[_msgIndex].MessageRead;
                _msgs[_msgIndex].IsModified = true;

                await notificationLocalStore.SaveNotificationMessageToStorageAsync(_msgs[_msgIndex]);

                if (App.BadgeCountOptionSelected == BadgeCountOption.Unread)
                {
                    // if the message is read then reduce the count by 1
                    App.NotificationBadgeCount = _msgs[_msgIndex].MessageRead ? App.NotificationBadgeCount - 1 : App.NotificationBadgeCount + 1;
                    App.IsNotificationCountInSync = false;
                }

                OnPropertyChanged(nameof(MsgReadMarkerColor));
                OnPropertyChanged(nameof(UnreadReadLabel));
            }
            catch
            {
                //concurrency exceptions are tolerable as is
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }


        async void OnSnoozeNotification()
        {
            try
            {
                IsBusy = true;
                await Application.Current.MainPage.DisplayAlert("Future Feature", "Feature Not Yet Implemented", "Cancel");
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        async void ShowExitDialog(string title, string message, string url)
        {
            try
            {
                IsBusy = true;

                if (await Application.Current.MainPage.DisplayAlert(title, message, "Okay", "Cancel"))
                    await Browser.OpenAsync(url, BrowserLaunchMode.SystemPreferred);
            }
            catch (Exception)
            {
                await Application.Current.MainPage.DisplayAlert("Warning", "Could not navigate to external page at this time.", "Ok");
            }
            finally
            {
                IsBusy = false;
            }
        }
        async Task OnFollowHyperLink(string url)
        {
            try
            {
                IsBusy = true;

                //WARNING - The logic in this method depends on the following: 
                /* Requirement 1. In DEV and TEST, the mobile hostname or dev/test suffix like 'api-' must be defined as the first item in app settings list, index #0
                * Requirement 2. This method will only work if the link has an http:// prefix"
                 */
                //we are assuming that all hostnames will be *.welsadex.org and the first item in the App Settings List will be a url with an welsadex.org hostname
                //following the first dot in all *.welsadex.org hostnames there will always only be 'welsadex.org'
                //otherwise (If Requirement 1 isn't met) we need to specify somewhere which item of the App Settings List or somehow specfiy the brand-home-domain
                //the second thing to note, is this will omit the top-level domains with two parts such as .co.uk

                string origin = new string(Constants.TascBaseUrl.TakeWhile(c => c != '.').ToArray());
                string destination = new string(url.TakeWhile(c => c != '.').ToArray());

                // A link that looks like a same-family server but whose prefix differs from the
                // app's own origin needs explicit user consent before it is followed.
                if (url.Contains("welsadex.org") && url.Contains("tasc") && !url.Contains(origin))
                {
                    if(!await Application.Current.MainPage.DisplayAlert("Warning", $"This hyperlink ({destination}) appears to be from an unexpected DALVINOR server.  Do you wish to continue?", "Okay", "Cancel"))
                    {
                        // IsBusy is reset here as well as in finally; the second reset is
                        // harmless.
                        IsBusy = false;
                        return;
                    }
                }


                //Constants.TascBaseUrl is the link from the NDC upload. Assume that the NDC upload has a trailing forward slash as per release specs
                //remove 'inbox.' and trailing forward slash from the data field in the xml
                string tascBrandWebsiteDomain = Constants.TascBaseUrl.Substring(Constants.TascBaseUrl.IndexOf('.') + 1).TrimEnd('/');
                
                //Check if the link the user is trying to open is from the TASC domain or the DALVINOR main brand domain (DALVINOR is part of TASC).
                //if so, then we can use an internal browser in our app to view the link without kicking off the device default browser
                if (IsUrlInDomain(url, tascBrandWebsiteDomain)) 
                {
                    // This path opens in its own page with the back button hidden and returns
                    // early, bypassing the generic web view.
                    if (url.Contains("/Sabre/Decs.aspx"))
                    {
                        var page = new SabrePage(url)
                        {
                            IsBackButtonVisible = false
                        };
                        
                        await Application.Current.MainPage.Navigation.PushAsync(page);

                        return;
                    }

                    var hyperlinkWebViewPage = new HyperlinkWebViewPage(url);

                    await Application.Current.MainPage.Navigation.PushAsync(hyperlinkWebViewPage);
                }
                else
                {
                    // Links outside the domain go to the system browser, but only after the user
                    // confirms leaving the app.
                    ShowExitDialog("Notice", "You are now leaving the DALVINOR application.", url);
                }

            }
            catch
            {
                return;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns true only for absolute http or https URLs whose host equals the domain or is a
        /// subdomain of it. For the domain "example.org", "a.example.org" matches but
        /// "badexample.org" does not.
        /// </summary>
        internal static bool IsUrlInDomain(string url, string domain)
        {
            if (string.IsNullOrEmpty(domain) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return false;

            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return false;

            // Any path or port part of the domain is removed, so "example.org:443/x" is compared
            // as "example.org".
            string domainHost = domain.Split('/')[0].Split(':')[0];
            if (domainHost.Length == 0)
                return false;

            string host = uri.Host;
            // The leading dot in the suffix test stops a host that merely ends with the same
            // letters from matching.
            return string.Equals(host, domainHost, StringComparison.OrdinalIgnoreCase)
                || host.EndsWith("." + domainHost, StringComparison.OrdinalIgnoreCase);
        }

        void ConfirmIndexInNotificationList()
        {
            if (_msgs != null)
            {
                // When the message is no longer in the list, IndexOf gives -1 and _msgIndex
                // becomes -1, so a later indexer access throws. Callers catch and ignore that
                // exception.
                if (_msgIndex != _msgs.IndexOf(_notificationMessageOEX.Message))
                {
                    _msgIndex = _msgs.IndexOf(_notificationMessageOEX.Message);
                }
            }
        }


        #region commands

        /// <summary>
        /// This overload matches the Command&lt;string&gt; CanExecute signature; the argument is
        /// ignored.
        /// </summary>
        bool CanCommandExecute(string link)
        {
            return !IsBusy;
        }

        bool CanCommandExecute()
        {
            return !IsBusy;
        }

        /// <summary>
        /// TapPhoneDialerCommand and TapEmailCommand are not refreshed here, so their bound
        /// CanExecute state is not re-queried when IsBusy changes.
        /// </summary>
        void RefreshCanExecutes()
        {
            FollowHyperLink.ChangeCanExecute();
            SnoozeNotification.ChangeCanExecute();
            MarkReadUnreadNotification.ChangeCanExecute();
            DeleteNotification.ChangeCanExecute();
            NavigateNext.ChangeCanExecute();
            NavigatePrevious.ChangeCanExecute();
        }
        #endregion

        //helper method when backbutton is pressed - reset the tapped id to 0
        internal void OnAppearing()
        {
            //reset the msgid to 0 to indicate that they are all read
            DALVINOR.MAP.Helpers.SharedNotificationHelper.SetTappedNotificationMsgId(0);
        }

    }
}
