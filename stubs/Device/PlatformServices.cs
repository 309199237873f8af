// Stand-in for Xamarin.Forms' Android platform (Forms.Init): the platform services of an Android phone
// (main thread, timers, animation ticker, named font sizes, opening URIs) and the system resources
// (the Device.Styles that XAML may name).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DALVINOR.MAP.StandInDevice
{
    public class PlatformServices : IPlatformServices
    {
        readonly MainThread _mainThread;

        public PlatformServices(MainThread mainThread)
        {
            _mainThread = mainThread;
        }

        public bool IsInvokeRequired => !_mainThread.IsCurrent;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Xamarin.Forms.Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _mainThread.Post(action);

        public Ticker CreateTicker() => new DeviceTicker(_mainThread);

        /// <summary>The loaded assemblies and the app's references: the phone's package holds them all, loaded or not.</summary>
        public Assembly[] GetAssemblies()
        {
            var references = typeof(App).Assembly.GetReferencedAssemblies().Select(Assembly.Load);
            return AppDomain.CurrentDomain.GetAssemblies().Concat(references).Distinct().ToArray();
        }

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
        }

        /// <summary>Android's text sizes in dp.</summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var client = new HttpClient(new Xamarin.Android.Net.AndroidClientHandler());
            var response = await client.GetAsync(uri, cancellationToken);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync() : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException("The stand-in device has no image cache.");

        public void OpenUriAction(Uri uri)
        {
            Android.App.Application.Context.StartActivity(new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.AbsoluteUri)));
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => _mainThread.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        public void QuitApplication() => Environment.Exit(0);

        /// <summary>No native views: a view measures as its requests, or nothing.</summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(Math.Max(view.WidthRequest, 0), Math.Max(view.HeightRequest, 0)));
        }

        /// <summary>Animation frames every 16 ms on the main thread while an animation runs.</summary>
        class DeviceTicker : Ticker
        {
            readonly MainThread _mainThread;
            Timer _timer;

            public DeviceTicker(MainThread mainThread)
            {
                _mainThread = mainThread;
            }

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => _mainThread.PostFrame(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }

    /// <summary>Android's system styles, as Xamarin.Forms' Android platform gives them.</summary>
    public class SystemResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            var dictionary = new ResourceDictionary();
            dictionary[Xamarin.Forms.Device.Styles.TitleStyleKey] = TextStyle(24);
            dictionary[Xamarin.Forms.Device.Styles.SubtitleStyleKey] = TextStyle(16);
            dictionary[Xamarin.Forms.Device.Styles.BodyStyleKey] = TextStyle(16);
            dictionary[Xamarin.Forms.Device.Styles.CaptionStyleKey] = TextStyle(12);
            dictionary[Xamarin.Forms.Device.Styles.ListItemTextStyleKey] = TextStyle(16);
            dictionary[Xamarin.Forms.Device.Styles.ListItemDetailTextStyleKey] = TextStyle(14);
            return dictionary;
        }

        static Style TextStyle(double fontSize)
        {
            return new Style(typeof(Label)) { Setters = { new Setter { Property = Label.FontSizeProperty, Value = fontSize } } };
        }
    }
}
