// Stand-in for the phone's touch screen and keyboard: a tap, a long press or a typed text goes to
// the spot on screen the user names (see Screen: what a touch there reaches, as the Android
// renderers pass touches and keys on to Xamarin.Forms); a pull refreshes the list on screen, a
// scroll takes it to its end, a link in a loaded page is followed as the page's own navigation.
// Taps go to the top popup if one is open, else to the page's title bar, toolbar, tabs and views.
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Commands
    {
        public static void Tap(string text)
        {
            var spot = Find(Screen.Spots().Where(s => s.Tap != null), text);
            Screen.ContextRow = null;
            if (spot == null)
                Console.WriteLine($"?? nothing to tap called \"{text}\"");
            else
                spot.Tap();
        }

        /// <summary>A long press: the toolkit's long-press command, or a list row's context actions (shown until the next touch).</summary>
        public static void Hold(string text)
        {
            var spot = Find(Screen.Spots().Where(s => s.Hold != null), text);
            Screen.ContextRow = null;
            if (spot == null)
                Console.WriteLine($"?? nothing to hold called \"{text}\"");
            else
                spot.Hold();
        }

        public static void Type(string name, string text)
        {
            var spot = Find(Screen.Spots().Where(s => s.Type != null), name);
            if (spot == null)
                Console.WriteLine($"?? no entry called \"{name}\"");
            else
                spot.Type(text);
        }

        /// <summary>Pull to refresh on the list on screen: a RefreshView (as its renderer, by setting IsRefreshing) or a ListView that allows it.</summary>
        public static void Pull()
        {
            Screen.ContextRow = null;
            foreach (var view in OnScreen())
            {
                if (view is RefreshView refreshView && refreshView.IsEnabled)
                {
                    refreshView.IsRefreshing = true;
                    return;
                }

                if (view is ListView listView && listView.IsPullToRefreshEnabled && listView.RefreshAllowed)
                {
                    listView.SendRefreshing();
                    return;
                }
            }

            Console.WriteLine("?? nothing on screen to pull down");
        }

        /// <summary>Scrolls the list on screen to its end: a CollectionView then asks for its remaining items.</summary>
        public static void Scroll()
        {
            Screen.ContextRow = null;
            var list = OnScreen().OfType<ItemsView>().FirstOrDefault(l => l.ItemsSource?.Cast<object>().Any() == true);
            if (list == null)
                Console.WriteLine("?? no list on screen to scroll");
            else if (list.RemainingItemsThreshold >= 0)
                list.SendRemainingItemsThresholdReached();
        }

        /// <summary>Follows the link of a loaded page by its text, as a touch on it: the app's WebViewClient decides, as on Android.</summary>
        public static void Link(string text)
        {
            var pages = OnScreen().OfType<WebView>().Select(Screen.NativeWebView).Where(w => w?.Content != null).ToList();
            var links = pages.SelectMany(w => Screen.PageLinks(w.Content).Select(l => (page: w, l.text, l.href))).ToList();
            var link = links.FirstOrDefault(l => Same(l.text, text));
            if (link.page == null)
                link = links.FirstOrDefault(l => l.text.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);
            if (link.page == null)
            {
                Console.WriteLine($"?? no link \"{text}\" in a page on screen");
                return;
            }

            var address = Uri.TryCreate(link.page.Url, UriKind.Absolute, out var baseUrl) && Uri.TryCreate(baseUrl, link.href, out var url) ? url.AbsoluteUri : link.href;
            link.page.FollowLink(address);
        }

        /// <summary>The views that can be touched now: the top popup's, else the page's.</summary>
        static IEnumerable<Element> OnScreen() => Screen.Views((Element)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Screen.Top);

        /// <summary>
        /// A finger stroke through the points ("x,y" in dp, from the view's top left) on the view on
        /// screen that takes touches (a drawing surface); the view is laid out at the phone's width
        /// and a quarter of its height if nothing laid it out yet.
        /// </summary>
        public static void Draw(string points)
        {
            var stroke = points.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split(',').Select(c => float.Parse(c, System.Globalization.CultureInfo.InvariantCulture) * 3).ToArray()).ToList();
            var surfaces = Screen.Views(Screen.Top).OfType<VisualElement>()
                .Select(e => Platform.GetRenderer(e)?.View as Android.Views.ViewGroup)
                .Where(r => r != null && r.ChildCount > 0)
                .Select(r => r.GetChildAt(0));
            foreach (var surface in surfaces)
            {
                if (surface.Width == 0)
                    surface.Layout(0, 0, 1080, 480);
                if (!surface.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Down, stroke[0])))
                    continue;
                foreach (var point in stroke.Skip(1))
                    surface.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Move, point));
                surface.DispatchTouchEvent(Touch(Android.Views.MotionEventActions.Up, stroke[stroke.Count - 1]));
                return;
            }

            Console.WriteLine("?? nothing on screen to draw on");
        }

        static Android.Views.MotionEvent Touch(Android.Views.MotionEventActions action, float[] point) => Android.Views.MotionEvent.Obtain(0, 0, action, point[0], point[1], 0);

        public static void Answer(Screen screen, string text)
        {
            if (screen.PageAlerts.FirstOrDefault() is object alert)
            {
                if (alert is AlertArguments a && (Same(a.Accept, text) || Same(a.Cancel, text)))
                {
                    screen.PageAlerts.Remove(alert);
                    a.SetResult(Same(a.Accept, text));
                    return;
                }

                if (alert is ActionSheetArguments s)
                {
                    var choice = new[] { s.Destruction, s.Cancel }.Concat(s.Buttons ?? Enumerable.Empty<string>()).FirstOrDefault(b => Same(b, text));
                    if (choice != null)
                    {
                        screen.PageAlerts.Remove(alert);
                        s.SetResult(choice);
                        return;
                    }
                }

                Console.WriteLine($"?? the alert has no button \"{text}\"");
                return;
            }

            if (Screen.Dialogs.PendingAlert is Acr.UserDialogs.UserDialogs.Alert dialog && Same(dialog.OkText, text))
                dialog.Answer();
            else
                Console.WriteLine($"?? no alert with a button \"{text}\"");
        }

        /// <summary>Back while an alert is open: Android cancels a page's alert (its answer false) or action sheet (null); the app's own dialogs' alert can't be cancelled.</summary>
        public static void Dismiss(Screen screen)
        {
            switch (screen.PageAlerts.FirstOrDefault())
            {
                case AlertArguments a:
                    screen.PageAlerts.Remove(a);
                    a.SetResult(false);
                    break;
                case ActionSheetArguments s:
                    screen.PageAlerts.Remove(s);
                    s.SetResult(null);
                    break;
                default:
                    Console.WriteLine("?? the alert can't be dismissed: answer it");
                    break;
            }
        }

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// The first spot named exactly so (numbered names included: "Save #2"), else the first whose name
        /// holds the text; those under an overlay only when no other is so named.
        /// </summary>
        static Screen.Spot Find(IEnumerable<Screen.Spot> spots, string text)
        {
            var list = spots.OrderBy(s => s.Covered).ToList();
            return list.FirstOrDefault(s => s.Names.Any(n => Same(n, text)))
                ?? list.FirstOrDefault(s => s.Names.Any(n => n.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }
    }
}
