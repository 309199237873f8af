/*
 * Keeps one shared set of font sizes for notification views and lets every size move together from
 * a stored preference. The manager owns a single FontSizes object whose constructor fills each
 * size from a fixed default. RefreshFactorAsync reads the preferences repository, adds the same
 * factor to each default, and then raises a change notification for each size so bound views pick
 * up the new values. Only RefreshFactorAsync raises those notifications.
 */
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Infrastructure
{
    public sealed class NotificationThemeManager : ObservableObject
    {
        /// <summary>
        /// Returns the one object built by the static field; the constructor is private, so code
        /// outside the class cannot make another instance.
        /// </summary>
        public static NotificationThemeManager Instance => instance;

        /// <summary>
        /// Get-only, so the same FontSizes object lives as long as the manager, and anything bound
        /// to it sees each refresh.
        /// </summary>
        public FontSizes Fontsizes { get; }

        private NotificationThemeManager()
        {
            Fontsizes = new FontSizes();
        }

        /// <summary>
        /// Built during type initialization, before the first read of Instance.
        /// </summary>
        private static readonly NotificationThemeManager instance = new NotificationThemeManager();

        public class FontSizes : ObservableObject
        {
            private const double DefaultSenderFontSize = 17;
            private const double DefaultSubjectFontSize = 17;
            private const double DefaultBodyFontSize = 17;
            /// <summary>
            /// Not const because it depends on the runtime platform: 15 on Android and 17
            /// elsewhere. Field initializers run before the constructor body, so the value is ready
            /// when ButtonFontSize is assigned.
            /// </summary>
            private double DefaultButtonFontSize = Device.RuntimePlatform == "Android" ? 15 : 17;
            private const double DefaultTimestampFontSize = 13;
            private const double DefaultDetailViewSubjectFontSize = 22;
            private const double DefaultDetailViewSenderFontSize = 17;
            private const double DefaultDetailViewNotificationContentTypeFontSize = 17;
            private const double DefaultDetailViewTimestampFontSize = 15;
            private const double DefaultDetailViewLabelFontSize = 20;
            private const double DefaultDetailViewParagraphFontSize = 18;
            private const double DefaultDetailViewPhoneDialerFontSize = 18;
            private const double DefaultDetailViewHyperlinkFontSize = 14;
            private const double DefaultDetailViewTitleFontSize = 16;

            /// <summary>
            /// Plain auto-properties: assigning one of them directly raises no change notification,
            /// so bound views keep showing the old value.
            /// </summary>
            public double SenderFontSize { get; set; }

            public double SubjectFontSize { get; set; }

            public double BodyFontSize { get; set; }

            public double ButtonFontSize { get; set; }

            public double TimestampFontSize { get; set; }

            public double DetailViewSubjectFontSize { get; set; }

            public double DetailViewSenderFontSize { get; set; }

            public double DetailViewNotificationContentTypeFontSize { get; set; }

            public double DetailViewTimestampFontSize { get; set; }

            public double DetailViewLabelFontSize { get; set; }

            public double DetailViewParagraphFontSize { get; set; }

            public double DetailViewPhoneDialerFontSize { get; set; }

            public double DetailViewHyperlinkFontSize { get; set; }

            public double DetailViewTitleFontSize { get; set; }

            /// <summary>
            /// Starts each size at its default, which matches the result of a factor of 0.
            /// </summary>
            public FontSizes()
            {
                SenderFontSize = DefaultSenderFontSize;
                SubjectFontSize = DefaultSubjectFontSize;
                BodyFontSize = DefaultBodyFontSize;
                ButtonFontSize = DefaultButtonFontSize;
                TimestampFontSize = DefaultTimestampFontSize;
                DetailViewSubjectFontSize = DefaultDetailViewSubjectFontSize;
                DetailViewSenderFontSize = DefaultDetailViewSenderFontSize;
                DetailViewNotificationContentTypeFontSize = DefaultDetailViewNotificationContentTypeFontSize;
                DetailViewTimestampFontSize = DefaultDetailViewTimestampFontSize;
                DetailViewLabelFontSize = DefaultDetailViewLabelFontSize;
                DetailViewParagraphFontSize = DefaultDetailViewParagraphFontSize;
                DetailViewPhoneDialerFontSize = DefaultDetailViewPhoneDialerFontSize;
                DetailViewHyperlinkFontSize = DefaultDetailViewHyperlinkFontSize;
                DetailViewTitleFontSize = DefaultDetailViewTitleFontSize;
            }


            /// <summary>
            /// The factor is added, not multiplied. With a factor of 3, the sender size goes from
            /// 17 to 20, the timestamp from 13 to 16, and the Android button from 15 to 18. Each
            /// call starts again from the defaults, so repeated calls with the same factor do not
            /// stack. A negative factor lowers every size by the same amount.
            /// </summary>
            public async Task RefreshFactorAsync()
            {
                // If this call throws, no size has been changed yet, because all assignments come
                // after it.
                var preferences = await App.NotificationPreferencesRepo.GetAsync();
                var factor = preferences.FontSizeFactor;

                SenderFontSize = DefaultSenderFontSize + factor;
                SubjectFontSize = DefaultSubjectFontSize + factor;
                BodyFontSize = DefaultBodyFontSize + factor;
                ButtonFontSize = DefaultButtonFontSize + factor;
                TimestampFontSize = DefaultTimestampFontSize + factor;
                DetailViewSubjectFontSize = DefaultDetailViewSubjectFontSize + factor;
                DetailViewSenderFontSize = DefaultDetailViewSenderFontSize + factor;
                DetailViewNotificationContentTypeFontSize = DefaultDetailViewNotificationContentTypeFontSize + factor;
                DetailViewTimestampFontSize = DefaultDetailViewTimestampFontSize + factor;
                DetailViewLabelFontSize = DefaultDetailViewLabelFontSize + factor;
                DetailViewParagraphFontSize = DefaultDetailViewParagraphFontSize + factor;
                DetailViewPhoneDialerFontSize = DefaultDetailViewPhoneDialerFontSize + factor;
                DetailViewHyperlinkFontSize = DefaultDetailViewHyperlinkFontSize + factor;
                DetailViewTitleFontSize = DefaultDetailViewTitleFontSize + factor;

                // Notifications are raised only after all fourteen values are set, so a handler
                // that reads one size already sees the others updated.
                OnPropertyChanged(nameof(SenderFontSize));
                OnPropertyChanged(nameof(SubjectFontSize));
                OnPropertyChanged(nameof(BodyFontSize));
                OnPropertyChanged(nameof(ButtonFontSize));
                OnPropertyChanged(nameof(TimestampFontSize));
                OnPropertyChanged(nameof(DetailViewSubjectFontSize));
                OnPropertyChanged(nameof(DetailViewSenderFontSize));
                OnPropertyChanged(nameof(DetailViewNotificationContentTypeFontSize));
                OnPropertyChanged(nameof(DetailViewTimestampFontSize));
                OnPropertyChanged(nameof(DetailViewLabelFontSize));
                OnPropertyChanged(nameof(DetailViewParagraphFontSize));
                OnPropertyChanged(nameof(DetailViewPhoneDialerFontSize));
                OnPropertyChanged(nameof(DetailViewHyperlinkFontSize));
                OnPropertyChanged(nameof(DetailViewTitleFontSize));
            }
        }
    }
}
