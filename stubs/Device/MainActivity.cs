// Stand-in for 003's MainApplication.OnCreate and the app's missing MainActivity: what Android and
// they do to start the app, for this device. OnCreate: App Center, the repositories' Init, the
// notification manager, the resilience policies, the HTTP client factory. Then, as the activity:
// Forms.Init (the platform services), the plugins' Init, the app's platform interfaces, the alarms
// kept (the boot broadcast), LoadApplication(new App(...)) and OnStart. Going to the background and
// coming back are Sleep and Resume; back is OnBackPressed.
using System;
using System.Linq;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure;
using DALVINOR.MAP.Infrastructure.Repositories;
using DALVINOR.MAP.Infrastructure.Services.Factories;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Interfaces.UI_Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.StandInDevice
{
    public static class MainActivity
    {
        public static bool IsMinimized { get; private set; }

        public static App App { get; private set; }

        /// <summary>MainApplication.OnCreate.</summary>
        public static void OnCreateApplication()
        {
            // The phone's locale: the app writes and reads amounts with "$".
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            AppCenter.Start("<appcenter-app-secret>", typeof(Analytics), typeof(Crashes));

            AccessTokenRepository.Init();
            AccountRepository.Init();
            GeneralSettingsRepository.Init();
            NotificationSettingsRepository.Init();
            HotelTransAnsweredSurveyRepository.Init();
            InboxNotificationRepository.Init();
            InboxNotificationPreferencesRepository.Init();
            RemoteNotificationRepository.Init();
            TrackingEventRepository.Init();

            Infrastructure.NotificationManager.Init(new NotificationManager_Device());
            DependencyService.RegisterSingleton<INotificationManager>(Infrastructure.NotificationManager.Instance);

            ResiliencePolicyRegistry.Instance = new ResiliencePolicyRegistry();
            HttpClientFactory.Init(new NativeHttpMessageHandlerFactory_Device());

            // Firebase gives a new installation its push token (DALVINORFirebaseMessagingService.OnNewToken).
            if (string.IsNullOrEmpty(NotificationSettingsRepository.Instance.Get().NotificationAppHandle))
                OnNewToken("device-" + Guid.NewGuid().ToString("N"));
        }

        /// <summary>DALVINORFirebaseMessagingService.OnNewToken: a changed token is kept and registration is asked for.</summary>
        static async void OnNewToken(string refreshedToken)
        {
            if (refreshedToken != NotificationSettingsRepository.Instance.Get().NotificationAppHandle)
            {
                NotificationSettingsRepository.Instance.Update(s => s.NotificationAppHandle = refreshedToken);
                SettingsImplementation_Device.Instance.AddOrUpdateValue("ShouldRegisterForNotifications", true);
                await TrackingEventHelper.TrackActivityAsync("PNS token received.");
            }
        }

        /// <summary>MainActivity.OnCreate: starts the app on the main thread and shows its first page.</summary>
        public static App OnCreate(MainThread mainThread, string parameterValue = null)
        {
            Xamarin.Forms.Device.PlatformServices = new PlatformServices(mainThread);
            Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
            Xamarin.Forms.Device.Info = new PhoneInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Rg.Plugins.Popup.Popup.Init();

            var nativeHelper = new NativeHelper_Device();
            DependencyService.RegisterSingleton<INativeHelper>(nativeHelper);
            DependencyService.RegisterSingleton<ISettingsImplementation>(SettingsImplementation_Device.Instance);
            DependencyService.RegisterSingleton<IFileHelper>(new FileHelper_Device());
            DependencyService.RegisterSingleton<IWebHelper>(new WebHelper_Device());
            DependencyService.RegisterSingleton<INativeHttpMessageHandlerFactory>(new NativeHttpMessageHandlerFactory_Device());
            DependencyService.RegisterSingleton<INotificationHelper>(new NotificationHelper_Device());
            NotificationHelper_Device.SetSavedAlarms();

            IsMinimized = false;
            App = new App(nativeHelper, SettingsImplementation_Device.Instance, parameterValue);
            App.SendStart();
            return App;
        }

        public static void Sleep()
        {
            IsMinimized = true;
            App.SendSleep();
        }

        public static void Resume()
        {
            IsMinimized = false;
            App.SendResume();
        }

        /// <summary>
        /// Back: closes the top popup, else lets the page on top override or handle it, else pops;
        /// at the first page the activity goes to the background.
        /// </summary>
        public static void OnBackPressed()
        {
            var popups = PopupNavigation.Instance.PopupStack;
            if (popups.Count > 0)
            {
                if (!popups.Last().SendBackButtonPressed())
                    PopupNavigation.Instance.PopAsync();
                return;
            }

            if (Screen.Top is IBackButtonOverride backOverride && backOverride.EnableBackButtonOverride)
            {
                backOverride.CustomBackButtonAction?.Invoke();
                return;
            }

            var root = Screen.Root;
            if (root.SendBackButtonPressed())
                return;
            if (root.Navigation.ModalStack.Contains(root))
                root.Navigation.PopModalAsync();
            else
                Sleep();
        }

        /// <summary>A phone of 1080 × 1920 pixels at density 3, in portrait.</summary>
        class PhoneInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }
    }
}
