// Stand-in for Xamarin.Essentials (Browser, Email, PhoneDialer, Launcher, AppInfo.ShowSettingsUI): as on
// Android, each asks another app to open an address ("https://...", "mailto:...", "tel:...",
// "package:..." for the app's settings) with an intent; the stand-in phone lists those it opened.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Essentials
{
    static class OpenedUris
    {
        internal static void Add(string uri)
        {
            global::Android.App.Application.Context.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse(uri)).SetFlags(ActivityFlags.NewTask));
        }
    }

    public class FeatureNotSupportedException : NotSupportedException { }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(uri, BrowserLaunchMode.SystemPreferred);

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode)
        {
            OpenedUris.Add(new Uri(uri).AbsoluteUri);
            return Task.CompletedTask;
        }
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            var fields = new List<string>();
            if (message.Subject != null)
                fields.Add("subject=" + Uri.EscapeDataString(message.Subject));
            if (message.Body != null)
                fields.Add("body=" + Uri.EscapeDataString(message.Body));
            fields.AddRange(message.Attachments.Select(a => "attachment=" + Uri.EscapeDataString(a.FullPath)));
            var to = string.Join(",", (message.To ?? new List<string>()).Select(Uri.EscapeDataString));
            OpenedUris.Add("mailto:" + to + (fields.Count > 0 ? "?" + string.Join("&", fields) : string.Empty));
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(string uri)
        {
            OpenedUris.Add(uri);
            return Task.CompletedTask;
        }

        public static Task<bool> TryOpenAsync(string uri)
        {
            OpenedUris.Add(uri);
            return Task.FromResult(true);
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
                throw new ArgumentNullException(nameof(number));
            OpenedUris.Add("tel:" + number);
        }
    }
}
