using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Util;
using Android.Views.InputMethods;
using DALVINOR.MAP.Droid.Implementations;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Microsoft.AppCenter.Crashes;
using Plugin.Badge;
using Plugin.CurrentActivity;

[assembly: Xamarin.Forms.Dependency(typeof(NativeHelper_Android))]
namespace DALVINOR.MAP.Droid.Implementations
{
    /// <summary>
    /// Android implementation of INativeHelper, registered with the Xamarin.Forms DependencyService
    /// so shared code can resolve it by interface.
    /// </summary>
    class NativeHelper_Android : INativeHelper
    {
        const string TAG = "NativeHelper_Android";

        /// <summary>
        /// The parameterless constructor is the one DependencyService uses; it captures whatever
        /// activity is current at resolve time, so a later activity change is not picked up.
        /// </summary>
        public NativeHelper_Android() : this(CrossCurrentActivity.Current.Activity) { }

        /// <summary>
        ///     Initializes a new instance of the <see cref="NativeHelper_Android"/> class.
        /// </summary>
        /// <param name="context">Context object that is needed to accomplish task completion.</param>
        public NativeHelper_Android(Context context)
        {
            Context = context;

        }
        /// <summary>
        ///     Gets or sets the context object instance the native helper will need.
        /// </summary>
        protected Context Context { get; private set; }


        /// <summary>
        /// Shows the email draft using the default mail app set on the device.
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="html"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        public bool ShowEmailDraft(string subject, string body, bool html, string to)
        {
            // Revised version of Mailer method that uses the built in email methods on each device
            // for sending emails from the device itself, not from the server.
            if (!string.IsNullOrEmpty(to) && !to.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
                to = "mailto:" + to;
            else if (string.IsNullOrEmpty(to))
                to = "mailto:";


            // The address is always a mailto URI by here: an empty recipient becomes a bare
            // "mailto:" so the user can fill it in, and an existing "mailto:" prefix is kept in
            // any letter case.
            try
            {
                // ActionSendto with a mailto URI limits the chooser to email apps, unlike
                // ActionSend, which also offers messaging and sharing apps.
                var email = new Intent(Intent.ActionSendto);
                email.SetData(Android.Net.Uri.Parse(to));

                if (!string.IsNullOrEmpty(subject))
                    email.PutExtra(Intent.ExtraSubject, subject);

                // The html flag is not used; the body is always sent as plain extra text, and a
                // null body becomes an empty string.
                email.PutExtra(Intent.ExtraText, body ?? string.Empty);

                // Without a resolving activity StartActivity would throw
                // ActivityNotFoundException, so the check turns "no mail app" into a plain false.
                if (email.ResolveActivity(Context.PackageManager) != null)
                    Context.StartActivity(email);
                else
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.ShowEmailDraft() - Exception:\n " + ex.GetInnerExceptionsForDebugOrQa() + "\n");
                return false;
            }
        }

        /// <summary>
        /// Dismisses the keyboard asynchronously.
        /// </summary>
        /// <returns>
        /// The keyboard async.
        /// </returns>
        public Task<bool> DismissKeyboardAsync()
        {
            var taskCompletionSource = new TaskCompletionSource<bool>();
            try
            {
                // The cast assumes the stored context is MainActivity; any other context throws
                // here and the error is reported through the faulted task.
                var activity = (MainActivity)Context;
                // Nothing holds focus when CurrentFocus is null, so the keyboard cannot be open
                // and the result is false.
                if (activity.CurrentFocus?.WindowToken != null)
                {
                    var inputMethodManager = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
                    inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
                    taskCompletionSource.TrySetResult(true);
                    return taskCompletionSource.Task;
                }
                taskCompletionSource.TrySetResult(false);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
                Console.WriteLine("\nIn NativeHelper_Android.DismissKeyboardAsync() - Exception:\n{0}\n", exception);
                // Once TrySetException succeeds, the following TrySetResult has no effect, so
                // awaiting callers see the exception rather than false.
                taskCompletionSource.TrySetException(exception);
                taskCompletionSource.TrySetResult(false);
            }
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// This method sets the app badge to the passed in Int32 value.
        /// </summary>
        /// <param name="newAppBadgeNumber">The passed in app badge number to set.</param>
        public void SetAppBadge(int newAppBadgeNumber)
        {
            try
            {
                Log.Info(TAG, $"Setting app badge: {newAppBadgeNumber}");
                CrossBadge.Current.SetBadge(newAppBadgeNumber);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.SetAppBadge() - Exception:\n{0}\n", ex);
            }
        }

        /// <summary>
        /// This method returns the respective app badge number that has been downloaded.
        /// </summary>
        /// <returns></returns>
        public int GetAppBadge()
        {
            // The badge count is read from the shared App state, not from the launcher, so it
            // reflects the last value the app stored there.
            return App.NotificationBadgeCount;
        }

        /// <summary>
        /// This method returns the current app build number.
        /// </summary>
        /// <returns></returns>
        public string GetBuildNumber()
        {
            PackageInfo packageVersion = Context.PackageManager.GetPackageInfo(Context.PackageName, 0);
            // API 28 (Pie) added LongVersionCode, which holds the major version bits; older
            // releases only have the int VersionCode. Example: name "2.1" and code 45 give
            // "2.1-45".
            if ((int)Build.VERSION.SdkInt >= 28)
                return $"{packageVersion.VersionName}-{packageVersion.LongVersionCode}";
            return $"{packageVersion.VersionName}-{packageVersion.VersionCode}";
        }

        public string GetOsVersion()
        {
            return Build.VERSION.Release;
        }

        /// <summary>
        /// Returns a single string containing the OS Version and the app build version.
        /// </summary>
        /// <returns>
        /// Returns a string value for the app build.
        /// </returns>
        public string GetBuildOsString()
        {
            // Each part is fetched in its own try so a failure can be logged with its source;
            // either failure makes the whole result empty.
            string appBuild = string.Empty, osBuild = string.Empty;

            try
            {
                appBuild = GetBuildNumber();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.GetBuildOsString() - Exception getting Build Version:\n{0}\n", ex);
                return string.Empty;
            }

            try
            {
                osBuild = GetOsVersion();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.GetBuildOsString() - Exception getting OS Version:\n{0}\n", ex);
                return string.Empty;
            }

            // A "Beta " marker is removed from the version name, so "Beta 2.1-45" is shown as
            // "DALVINOR Mobile Version: 2.1-45".
            appBuild = appBuild.Length < 1 ? string.Empty : "DALVINOR Mobile Version: " + appBuild.Replace("Beta ", string.Empty);
            osBuild = osBuild.Length < 1 ? string.Empty : "Android Version: " + osBuild;

            // The output always ends with a blank line so it can be placed directly above
            // user-written text, such as an email body.
            if (appBuild.Length > 0 && osBuild.Length > 0)
            {
                return appBuild + "\n" + osBuild + "\n\n";
            }
            if (appBuild.Length > 0)
            {
                return appBuild + "\n\n";
            }
            return osBuild.Length > 0 ? osBuild + "\n\n" : string.Empty;
        }

        /// <summary>
        /// Method that gets the value for the preferences setting that is equivalent to
        /// the standard iOS Reduce Motion Accessibility preference setting.
        /// </summary>
        /// <returns>
        /// The value for the system animation duration setting.
        /// Returns '0' if all animations should be suppressed,
        /// Returns '1' if all animations should be enabled (these are the defaults).
        /// </returns>
        public float GetSystemAnimationDuration()
        {
            try
            {
                // From API 17 the animator scale lives in Settings.Global; before that it is in
                // Settings.System. A missing value reads as 1, the system default.
                if ((int)Build.VERSION.SdkInt >= 17)
        #pragma warning disable CA1416 // Supression required since this is called in a check for the API version that is required and the default return value prevents an exception from occurring anyway.
                    return Android.Provider.Settings.Global.GetFloat(Context.ContentResolver, Android.Provider.Settings.Global.AnimatorDurationScale, 1f);
                return Android.Provider.Settings.System.GetFloat(Context.ContentResolver,
                                                                 Android.Provider.Settings.System.AnimatorDurationScale, 1f);
        #pragma warning restore CA1416
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.GetSystemAnimationDuration() - Exception:\n" + ex.GetInnerExceptionsForDebugOrQa() + "\n");
                // When an error occurs the method returns 0, so callers fall back to suppressing
                // animations.
                return 0f;
            }
        }

        /// <summary>
        /// This method that opens the app's store page that hosts the app being displayed.
        /// </summary>
        /// <returns>
        /// True/False value whether or not the method was able to complete successfully.
        /// </returns>
        public bool OpenAppStorePage()
        {
            string appPackageName = Context.PackageName;
            try
            {
                // Tries the Play Store app first through the market scheme. NewTask is set because
                // the context may not be an activity.
                var intent =
                    new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                var intent =
                    new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Context.StartActivity(intent);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.OpenAppStorePage() - Exception\n{0}\n", ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The task passed in is returned unchanged, with no extra background time requested from
        /// the system.
        /// </summary>
        public Task RunAsBackgroundTaskAsync(Task task)
        {
            // Android does not support multiple simultaneous background tasks, so just run the task.
            return task;
        }

        public Task<T> RunAsBackgroundTaskAsync<T>(Task<T> task)
        {
            return task;
        }

        /// <summary>
        /// Adds the image file to the device's photo gallery (the media store).
        /// </summary>
        public bool AddPhotoGalleryImage(string filePath)
        {
            try
            {
                return Android.Provider.MediaStore.Images.Media.InsertImage(Context.ContentResolver, filePath, System.IO.Path.GetFileName(filePath), null) != null;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                Console.WriteLine("\nIn NativeHelper_Android.AddPhotoGalleryImage() - Exception:\n{0}\n", ex);
                return false;
            }
        }

        public void DeleteAllCookies()
        {
            new WebHelper_Android(Context).DeleteAllCookies();
        }
    }
}
