// Stand-in for Xamarin.Essentials (Browser, Email, PhoneDialer, AppInfo.ShowSettingsUI): the device
// has no other apps, so each request to open something is written down in OpenedUris.All, in order,
// as a URI ("https://...", "mailto:...", "tel:...", "app-settings:"), for the device's screen to show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class OpenedUris
    {
        static readonly List<string> Uris = new List<string>();

        /// <summary>Everything asked to be opened so far, oldest first.</summary>
        public static IReadOnlyList<string> All
        {
            get { lock (Uris) return Uris.ToArray(); }
        }

        internal static void Add(string uri)
        {
            lock (Uris) Uris.Add(uri);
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
