using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.StandInDevice;

namespace DALVINOR.MAP.Tests
{
    /// <summary>
    /// The stand-in device of the whole test run: one main thread (so the platform services and
    /// Application.Current always point at a thread that runs) and one screen. Tests that start the
    /// app in-process run their steps here with <see cref="Do"/>; <see cref="StartApp"/> starts it
    /// afresh on a new phone.
    /// </summary>
    public static class SharedDevice
    {
        /// <summary>Tests that start the app on a phone of their own run alone, not beside the signed-in device's.</summary>
        public const string OwnPhone = "Phone of its own";

        private static readonly BlockingCollection<(Action work, TaskCompletionSource<bool> done)> Steps = new();

        public static MainThread MainThread { get; private set; }

        public static Screen Screen { get; private set; }

        static SharedDevice()
        {
            // The thread must not touch this class's statics before this constructor ends.
            var steps = Steps;
            var started = new TaskCompletionSource<(MainThread, Screen)>();
            new Thread(() =>
            {
                var mainThread = new MainThread();
                var screen = new Screen();
                mainThread.AfterEachWork = screen.Follow;
                started.SetResult((mainThread, screen));
                foreach (var (work, done) in steps.GetConsumingEnumerable())
                {
                    mainThread.Post(work);
                    mainThread.RunUntilQuiet();
                    done.SetResult(true);
                }
            }) { IsBackground = true, Name = "device main thread" }.Start();
            (MainThread, Screen) = started.Task.GetAwaiter().GetResult();
        }

        /// <summary>Runs the step on the device's main thread and waits until the device is quiet.</summary>
        public static void Do(Action work)
        {
            var done = new TaskCompletionSource<bool>();
            Steps.Add((work, done));
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Runs the work on the device's main thread and waits for its result.</summary>
        public static T OnDevice<T>(Func<Task<T>> work)
        {
            var result = new TaskCompletionSource<T>();
            Do(async () =>
            {
                try { result.SetResult(await work()); }
                catch (Exception e) { result.SetException(e); }
            });
            Xunit.Assert.True(result.Task.Wait(TimeSpan.FromSeconds(60)), "the work did not finish");
            return result.Task.Result;
        }

        /// <summary>
        /// A new phone, as far as the process allows: a device folder of its own, the repositories and shown
        /// surveys App keeps in its statics made again, no token of an earlier test's server.
        /// </summary>
        public static void NewPhone(string serverUrl)
        {
            Environment.SetEnvironmentVariable("DALVINOR_DEVICE_DIR", Directory.CreateTempSubdirectory("device").FullName);
            Environment.SetEnvironmentVariable("DALVINOR_SERVER_URL", serverUrl);
            foreach (var field in typeof(App).GetFields(BindingFlags.NonPublic | BindingFlags.Static).Where(f => f.FieldType.Name.Contains("Repository") || f.Name == "_CurrentlyDisplayedSurveys"))
                field.SetValue(null, null);
            App.NotificationRegistrationToken = App.AnalyticsToken = App.TascToken = App.ExpenseToken = null;
        }

        /// <summary>Starts the app on a new phone: DALVINOR.MAP.Droid's MainApplication, then its MainActivity.</summary>
        public static void StartApp(string serverUrl)
        {
            NewPhone(serverUrl);
            Do(() =>
            {
                Screen.PageAlerts.Clear();
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                Phone.Start(MainThread);
            });
        }
    }

    [Xunit.CollectionDefinition(SharedDevice.OwnPhone, DisableParallelization = true)]
    public class OwnPhoneCollection
    {
    }
}
