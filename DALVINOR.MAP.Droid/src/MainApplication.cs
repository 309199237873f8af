/*
 * Prepares the Android process before any activity starts: OnCreate starts App Center reporting,
 * initializes the data repositories, registers the Android notification manager, sets up
 * resilience policies and the HTTP client factory, then connects the fingerprint plugin to the
 * current-activity tracker.
 */
using Android.App;
using Android.Runtime;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Fingerprint;
using Plugin.CurrentActivity;
using System;
using Xamarin.Forms;

namespace DALVINOR.MAP.Droid {
    [Application(Debuggable = false)]
    public class MainApplication : Android.App.Application {
        /// <summary>
        /// Android needs this JNI handle constructor to create the application object from Java.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer) {
        }

        public override void OnCreate() {
            base.OnCreate();
            AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes));

            InitDataRepositories();
            InitPlatformDependencies();

            ResiliencePolicyRegistry.Init();
            HttpClientFactory.Init(new NativeHttpMessageHandlerFactory_Android());

            // The lambda reads the current activity each time a fingerprint prompt needs one,
            // rather than capturing one now.
            CrossFingerprint.SetCurrentActivityResolver(() => {
                return CrossCurrentActivity.Current.Activity;
            });

            // Passing the application lets the tracker follow activity lifecycles.
            CrossCurrentActivity.Current.Init(this);
        }

        private void InitDataRepositories() {
            AccessTokenRepository.Init();
            AccountRepository.Init();
            GeneralSettingsRepository.Init();
            NotificationSettingsRepository.Init();
            HotelTransAnsweredSurveyRepository.Init();
            InboxNotificationRepository.Init();
            InboxNotificationPreferencesRepository.Init();
            RemoteNotificationRepository.Init();
            TrackingEventRepository.Init();
        }

        private void InitPlatformDependencies() {
            Infrastructure.NotificationManager.Init(new NotificationManager_Android());
            // Shared code that resolves INotificationManager gets the instance held by
            // Infrastructure.NotificationManager.
            DependencyService.RegisterSingleton<INotificationManager>(Infrastructure.NotificationManager.Instance);
        }
    }
}
