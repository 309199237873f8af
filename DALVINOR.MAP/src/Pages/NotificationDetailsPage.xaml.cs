/*
 * Shows one remote notification's type, title, send date and HTML message, and lets the user
 * delete it or leave it marked as read. The constructor fills the labels and shows a busy popup.
 * OnAppearing dismisses the popup, pops the page at once when the message is null or empty, and
 * then allows deleting. Leaving the page runs CustomBackButtonAction, which OnDisappearing calls
 * on Android. Both reading and deleting an unread notification lower the app badge by one and send
 * "NotificationSeen" with the notification.
 */
using System;
using System.Globalization;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.UI_Interfaces;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationDetailsPage : ContentPage, IBackButtonOverride
    {
        public Action CustomBackButtonAction { get; set; }

        public static readonly BindableProperty EnableBackButtonOverrideProperty = 
            BindableProperty.Create(nameof(EnableBackButtonOverride),
                typeof(bool),
                typeof(NotificationDetailsPage), 
                false, 
                BindingMode.TwoWay);

        public bool EnableBackButtonOverride
        {
            get => (bool)this.GetValue(EnableBackButtonOverrideProperty);
            set => this.SetValue(EnableBackButtonOverrideProperty, value);
        }

        private RemoteNotification _remoteNotification;
        private INotificationHelper _notificationHelper;
        /// <summary>
        /// True when the notification or its message is null or empty; the labels then stay unset
        /// and OnAppearing pops the page.
        /// </summary>
        private bool _popOut;
        /// <summary>
        /// Set in the constructor and cleared at the end of OnAppearing, so a delete tap before the
        /// page has appeared, or while it is popping out, is ignored.
        /// </summary>
        private bool _isBusy;

        public NotificationDetailsPage(RemoteNotification remoteNotification)
        {
            InitializeComponent();
            _isBusy = true;
            _remoteNotification = remoteNotification;

            _popOut = string.IsNullOrEmpty(remoteNotification?.Message);

            _notificationHelper = DependencyService.Get<INotificationHelper>();

            var converter = new HtmlLabelConverter();
            var cultureInfo = CultureInfo.CurrentCulture;

            if (!_popOut)
            {
                NotificationTypeText.Text = remoteNotification.NotificationType;
                // Only the type "emergency", in any letter case, is shown in red; every other type
                // uses the default color.
                NotificationTypeText.TextColor = remoteNotification.NotificationType.Equals("emergency", StringComparison.OrdinalIgnoreCase) ? ConstantColors.DalvinorRedColor : Color.Default;
                NotificationTitleText.Text = remoteNotification.Title ?? string.Empty;
                NotificationDateSentText.Text = remoteNotification.FormattedDateSent;
                // The message is treated as HTML and turned into formatted label text using the
                // current culture.
                NotificationMessageText.FormattedText = (FormattedString)converter.Convert(remoteNotification.Message, typeof(FormattedString), null, cultureInfo);
            }
            
            EnableBackButtonOverride = true;

            CustomBackButtonAction = async () =>
            {
                try
                {
                    // Clearing New before saving stores the read state, and ensures the badge and
                    // message below happen once for this notification even if the action runs
                    // again.
                    if (_remoteNotification.New)
                    {
                        _remoteNotification.New = false;
                        await App.RemoteNotificationRepo.ExecuteSafeAsync(async () => await App.RemoteNotificationRepo.UpdateAsync(_remoteNotification));
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            _notificationHelper.IncreaseNotificationBadge(-1);
                        });
                        MessagingCenter.Instance.Send((BaseNotification)_remoteNotification, "NotificationSeen");
                    }

                    // On Android the action runs from OnDisappearing while the page is already
                    // leaving, so it pops the page only on iOS.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        await Navigation.PopAsync();
                    }
                }
                catch(Exception e)
                {
                    // Failures are reported to App Center and not shown to the user.
                    Crashes.TrackError(e);
                }
            };

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });

            // Nothing was shown for a missing message, so the page leaves as soon as it appears.
            if (_popOut)
            {
                await Navigation.PopAsync();
            }

            _isBusy = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // On Android, leaving the page marks the notification read here.
            if (Device.RuntimePlatform == Device.Android)
            {
                CustomBackButtonAction.Invoke();
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        async void OnDeleteClicked(object sender, EventArgs e)
        {
            if (_isBusy)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });
            await App.RemoteNotificationRepo.DeleteAsync(_remoteNotification);
            // The notification is already deleted, but an unread one must still lower the badge.
            // Clearing New also means the Android call from OnDisappearing after the pop below
            // skips the update and a second badge change.
            if (_remoteNotification.New)
            {
                _remoteNotification.New = false;
                Device.BeginInvokeOnMainThread(() =>
                {
                    _notificationHelper.IncreaseNotificationBadge(-1);
                });
                MessagingCenter.Instance.Send((BaseNotification)_remoteNotification, "NotificationSeen");
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
            await Navigation.PopAsync();
        }

    }
}
