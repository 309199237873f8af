/*
 * Builds the list of help items for a notification help screen and routes taps on its links and
 * action buttons. OnAppearing fetches raw JSON strings from NotificationAPIHelper, deserializes
 * each into an Elements item and splits question-and-answer entries into separate question and
 * answer rows in the bound Elements collection. Link taps go through OnFollowHyperLink, which can
 * warn about an unexpected server and opens links on the crewportal.example domain inside the app.
 * Any other link goes to ShowExitDialog, which asks before opening the system browser. Button taps
 * look up an action by key in Constants.ButtonCommands.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <inheritdoc />
    /// <summary>
    ///     NotificationHelpViewModel
    /// </summary>
    public class NotificationHelpViewModel
    {
        private readonly NotificationAPIHelper _notificationAPIHelper;

        public NotificationHelpViewModel()
        {
            _notificationAPIHelper = new NotificationAPIHelper();
        }

        // Collection of help items built from the help context data
        public ObservableCollection<Elements> Elements { get; } =
            new ObservableCollection<Elements>();

        /// <summary>
        /// A new Command is created each time the property is read, and it passes the bound string
        /// parameter to OnFollowHyperLink as the URL.
        /// </summary>
        public Command FollowHyperlinkCommand =>
            new Command<string>(OnFollowHyperLink);

        public Command LaunchHelpButtonCommand => new Command<string>(a =>
        {
            OnExecutingActionButton(a);
        });

        private void OnExecutingActionButton(string a)
        {
            // A key with no registered action is ignored, so an unknown command string does
            // nothing.
            if (Constants.ButtonCommands.ContainsKey(a)) Constants.ButtonCommands[a].Invoke();
        }

        /// <summary>
        ///     Populate our collection of Help Context message data
        /// </summary>
        internal async void OnAppearing()
        {
            // Each returned item is a JSON string for one help element, and the loop below parses
            // them one at a time.
            var getElementInfoTask = await _notificationAPIHelper.GetHelpContext();

            // The list is cleared after the await, so appearing again rebuilds it instead of
            // adding duplicates.
            Elements.Clear();

            foreach (var element in getElementInfoTask)
                try
                {
                    // If we find data type that has QA test it and use it for what we need
                    var jsonElement = JsonConvert.DeserializeObject<Elements>(element);
                    // QA and answer elements are not added themselves: a QA becomes a copied
                    // question row followed by its answers, while an answer element adds only its
                    // answer list.
                    if (jsonElement.type == Constants.NotificationHelpElements.QA ||
                        jsonElement.type == Constants.NotificationHelpElements.answer)
                    {
                        if (jsonElement.type == Constants.NotificationHelpElements.QA)
                        {
                            var qQuestion = new Elements
                            {
                                type = Constants.NotificationHelpElements.question,
                                display = jsonElement.display,
                                command = jsonElement.command,
                                format = jsonElement.format,
                                href = jsonElement.href,
                                items = jsonElement.items
                            };

                            Elements.Add(qQuestion);
                        }

                        // If there are any answers add them to the collection
                        jsonElement.answer?.ForEach(el =>
                        {
                            try
                            {
                                // Each answer is wrapped by the Elements copy constructor, and an
                                // answer that fails to convert is skipped without stopping the
                                // rest.
                                Elements.Add(new Elements(el));
                            }
                            catch
                            {
                            }
                        });
                    }
                    else
                    {
                        // Every other type is added as deserialized, and a string that fails to
                        // parse is skipped by the outer catch.
                        Elements.Add(jsonElement);
                    }
                }
                catch (Exception e)
                {
                }
        }

        #region Methods

        private async void OnFollowHyperLink(string url)
        {
            try
            {
                var tascBaseUrl = Constants.TascBaseUrl;
                var match1 = new String(tascBaseUrl.TakeWhile(c => c != '.').ToArray());
                var match2 = new String(url.TakeWhile(c => c != '.').ToArray());

                // The warning appears only for tasc links on crewportal.example whose text does
                // not contain match1, and choosing Cancel stops the navigation.
                if (url.Contains("crewportal.example") && url.Contains("tasc") && !url.Contains(match1))
                    if (await Application.Current.MainPage.DisplayAlert("Warning",
                            $"This hyperlink ({match2}) appears to be from an unexpected DALVINOR server.  Do you wish to continue?",
                            "Okay",
                            "Cancel") == false)
                        return;

                // IndexOf('.') is 5, so Substring(6) yields "crewportal.example", and TrimEnd('/')
                // leaves it unchanged.
                var inboxPath = "inbox.crewportal.example".Substring(
                    "inbox.crewportal.example".IndexOf('.') + 1);
                var inboxRoute = inboxPath.TrimEnd('/');

                // The host must equal the domain or end with it after a dot, so
                // "inbox.crewportal.example" matches but "othercrewportal.example" does not.
                // Relative or unparsable URLs go to the exit dialog.
                if (Uri.TryCreate(url, UriKind.Absolute, out var linkUri) &&
                    (linkUri.Host.Equals(inboxRoute, StringComparison.OrdinalIgnoreCase) ||
                     linkUri.Host.EndsWith("." + inboxRoute, StringComparison.OrdinalIgnoreCase)))
                {
                    if (url.Contains(@"/Sabre/Decs.aspx"))
                    {
                        var navPage = new SabrePage(url);
                        // Decs pages open in SabrePage with its back button hidden, and other
                        // links on the domain use HyperlinkWebViewPage.
                        navPage.IsBackButtonVisible = false;
                        await Application.Current.MainPage.Navigation.PushAsync(navPage);
                    }
                    else
                    {
                        var navPage = new HyperlinkWebViewPage(url);
                        await Application.Current.MainPage.Navigation.PushAsync(navPage);
                    }
                }
                else
                {
                    ShowExitDialog("Notice", "You are now leaving the DALVINOR application.", url);
                }
            }
            catch
            {
                //ignored
            }
        }

        /// <summary>
        /// OnFollowHyperLink calls this without awaiting it, and the browser opens only when the
        /// user picks Okay.
        /// </summary>
        private async void ShowExitDialog(string title, string message, string url)
        {
            try
            {
                var choice = await Application.Current.MainPage.DisplayAlert(title, message, "Okay", "Cancel");
                if (choice)
                    await Browser.OpenAsync(url);
            }
            catch (Exception e)
            {
                // This runs in an async void method, so the exception is handled here rather than
                // reaching the synchronization context.
                //ignored
            }
        }

        #endregion
    }
}
