using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using DALVINOR.MAP.Droid.Helpers;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.UI_Interfaces;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.Droid
{
    /// <summary>
    /// The app's one activity: it starts Xamarin.Forms and the plugins and loads the app, with the
    /// notification type of a tapped notification as the launch parameter.
    /// </summary>
    [Activity(Label = "DALVINOR Mobile", Icon = "@mipmap/appicon", MainLauncher = true, LaunchMode = LaunchMode.SingleTop,
        ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : FormsAppCompatActivity
    {
        /// <summary>
        /// The intent extra that names the kind of a tapped notification.
        /// </summary>
        private const string NotificationTypeKey = "notificationTypeString";

        private readonly Dictionary<int, Action<int, Result, Intent>> _resultCallbacks = new Dictionary<int, Action<int, Result, Intent>>();

        /// <summary>
        /// Whether the app is in the background; a survey reminder then goes to the tray.
        /// </summary>
        public static bool IsMinimized { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Forms.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            UserDialogs.Init(this);

            // Neither has a Dependency attribute: the app finds them through these registrations.
            DependencyService.RegisterSingleton<ISettingsImplementation>(SettingsImplementation_Android.Instance);
            var notificationHelper = new NotificationHelper_Android(this);
            DependencyService.RegisterSingleton<INotificationHelper>(notificationHelper);
            // Android's start: the Play services check and the notification channels, before anything is posted.
            notificationHelper.NativeRegisterForPushNotifications();

            LoadApplication(new App(new NativeHelper_Android(this), SettingsImplementation_Android.Instance, Intent?.GetStringExtra(NotificationTypeKey)));

            _ = FileMoverHelper.MoveFilesFromDownloadFolderToAppFolderIfNeededAsync();
        }

        /// <summary>
        /// A notification tapped while the app runs.
        /// </summary>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            App.ParameterValue = intent.GetStringExtra(NotificationTypeKey) ?? App.ParameterValue;
        }

        protected override void OnResume()
        {
            base.OnResume();
            IsMinimized = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            IsMinimized = true;
        }

        /// <summary>
        /// Back goes to an open popup first; a page that overrides it gets its action run, and then, as
        /// every page, goes to Xamarin.Forms, which pops it (its action, which pops only on iOS, runs
        /// again from OnDisappearing on Android).
        /// </summary>
        public override void OnBackPressed()
        {
            if (Rg.Plugins.Popup.Popup.SendBackPressed())
                return;

            if (App.AppNavPage?.CurrentPage is IBackButtonOverride page && page.EnableBackButtonOverride)
                page.CustomBackButtonAction?.Invoke();

            base.OnBackPressed();
        }

        /// <summary>
        /// Starts an activity for a result that goes to the callback.
        /// </summary>
        public void StartActivity(Intent intent, int requestCode, Action<int, Result, Intent> onResult)
        {
            _resultCallbacks[requestCode] = onResult;
            StartActivityForResult(intent, requestCode);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (_resultCallbacks.TryGetValue(requestCode, out var onResult))
            {
                _resultCallbacks.Remove(requestCode);
                onResult(requestCode, resultCode, data);
            }
        }
    }
}
