// Stand-in for the phone's screen (what Xamarin.Forms' Android renderers draw): the page on top as
// text: title, tabs, toolbar items, then the visible views in order (labels, entries, switches,
// buttons, list rows, web view addresses, the busy indicator), the open popups (Rg.Plugins.Popup),
// pending alerts (Page.DisplayAlert / DisplayActionSheet, Acr.UserDialogs), toasts, the notification
// tray and what was opened outside the app. It also does the renderers' part of a page's life: a page
// that comes on top is platform-enabled and gets Appearing, the one that goes gets Disappearing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Runtime.CompilerServices;
using Acr.UserDialogs;
using DeviceRuntime = Android.App.DeviceRuntime;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.StandInDevice
{
    public class Screen
    {
        /// <summary>Alerts and action sheets the app's pages are waiting on, oldest first.</summary>
        public List<object> PageAlerts { get; } = new List<object>();

        Page _mainPage, _root, _leaf;
        string _lastPrinted;
        readonly HashSet<string> _toastsShown = new HashSet<string>();
        int _openedShown;

        public Screen()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => PageAlerts.Add(args));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => PageAlerts.Add(args));
        }

        public static UserDialogs Dialogs => (UserDialogs)UserDialogs.Instance;

        /// <summary>The page the user sees (under any popup): the top modal page or MainPage, down through its navigation.</summary>
        public static Page Root => Application.Current?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? Application.Current?.MainPage;

        public static Page Leaf(Page page)
        {
            while (true)
            {
                switch (page)
                {
                    case NavigationPage navigationPage when navigationPage.CurrentPage != null:
                        page = navigationPage.CurrentPage;
                        break;
                    case TabbedPage tabbedPage when tabbedPage.CurrentPage != null:
                        page = tabbedPage.CurrentPage;
                        break;
                    case FlyoutPage flyoutPage:
                        page = flyoutPage.Detail;
                        break;
                    default:
                        return page;
                }
            }
        }

        public static Page Top => Leaf(Root);

        /// <summary>Sends Appearing/Disappearing as the page on top changes; run after each piece of main-thread work.</summary>
        public void Follow()
        {
            // A new MainPage replaces everything shown, modal pages included, as Android's platform does.
            var mainPage = Application.Current?.MainPage;
            if (mainPage != _mainPage)
            {
                _mainPage = mainPage;
                while (mainPage?.Navigation.ModalStack.Count > 0)
                    mainPage.Navigation.PopModalAsync(false);
            }

            var root = Root;
            var leaf = Leaf(root);
            if (leaf != _leaf)
                _leaf?.SendDisappearing();
            if (root != _root)
                _root?.SendDisappearing();
            _root = root;
            _leaf = leaf;
            if (root == null)
                return;

            foreach (var page in PagesShown(Application.Current.MainPage).Concat(PagesShown(root)))
                page.IsPlatformEnabled = true;
            root.SendAppearing();
            leaf.SendAppearing();
            Render(leaf);
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                popup.IsPlatformEnabled = true;
        }

        /// <summary>Makes a renderer, as Xamarin.Forms' Android platform does, for each element on screen whose renderer the app exports.</summary>
        static void Render(Page page)
        {
            foreach (var element in Views(page).Concat(PopupNavigation.Instance.PopupStack.SelectMany(Views)).OfType<VisualElement>())
            {
                if (Rendered.TryGetValue(element, out _))
                    continue;
                Rendered.Add(element, null);
                Platform.CreateRendererWithContext(element, Phone.Activity);
            }
        }

        static readonly ConditionalWeakTable<VisualElement, object> Rendered = new ConditionalWeakTable<VisualElement, object>();

        static IEnumerable<Page> PagesShown(Page page)
        {
            for (; page != null; page = page is IPageContainer<Page> container ? container.CurrentPage : null)
                yield return page;
        }

        /// <summary>Prints the screen if it differs from what was printed last, or always if asked.</summary>
        public void Print(bool always)
        {
            var text = Render();
            if (!always && text == _lastPrinted)
                return;
            _lastPrinted = text;
            Console.Write(text);
            Console.Out.Flush();
        }

        string Render()
        {
            var sb = new StringBuilder();
            var root = Root;
            var top = Leaf(root);
            sb.AppendLine($"==== {top?.Title ?? "(no page)"} [{top?.GetType().Name}]{(DALVINOR.MAP.Droid.MainActivity.IsMinimized ? " (app in background)" : string.Empty)}");
            if (top != null)
            {
                if (top.Parent is TabbedPage tabs)
                    sb.AppendLine("tabs: " + string.Join(" | ", tabs.Children.Select(p => p == tabs.CurrentPage ? $"[{p.Title}]" : p.Title)));
                var toolbar = ToolbarItems(root).ToList();
                if (toolbar.Count > 0)
                    sb.AppendLine("toolbar: " + string.Join(" | ", toolbar.Select(t => (t.Order == ToolbarItemOrder.Secondary ? "⋮ " : string.Empty) + ItemText(t))));
                foreach (var line in Lines(top))
                    sb.AppendLine("  " + line);
            }

            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                sb.AppendLine($"-- popup [{popup.GetType().Name}] {popup.Title}");
                foreach (var line in Lines(popup))
                    sb.AppendLine("    " + line);
            }

            foreach (var alert in PageAlerts)
            {
                if (alert is AlertArguments a)
                    sb.AppendLine($"!! alert: {a.Title} | {a.Message} [{string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]");
                else if (alert is ActionSheetArguments s)
                    sb.AppendLine($"!! choose: {s.Title} [{string.Join("] [", new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Append(s.Cancel).Where(b => b != null))}]");
            }

            if (Dialogs.PendingAlert is UserDialogs.Alert dialog)
                sb.AppendLine($"!! alert: {dialog.Title} | {dialog.Message} [{dialog.OkText}]");

            foreach (var toast in Dialogs.Toasts.Where(t => _toastsShown.Add(t)))
                sb.AppendLine("toast: " + toast);

            var tray = (Android.App.NotificationManager)Android.App.Application.Context?.GetSystemService(Android.Content.Context.NotificationService);
            foreach (var notification in tray?.GetActiveNotifications() ?? new Android.Service.Notification.StatusBarNotification[0])
                sb.AppendLine("tray: " + string.Join(": ", Phone.Texts(notification.Notification)));

            lock (DeviceRuntime.Opened)
            {
                foreach (var intent in DeviceRuntime.Opened.Skip(_openedShown))
                    sb.AppendLine("opened: " + intent);
                _openedShown = DeviceRuntime.Opened.Count;
            }

            return sb.ToString();
        }

        public static IEnumerable<ToolbarItem> ToolbarItems(Page root)
        {
            return PagesShown(root).SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled || t.Text != null);
        }

        public static string ItemText(ToolbarItem item) => item.Text ?? item.IconImageSource?.ToString() ?? item.StyleId;

        /// <summary>The visible views of an element, in order, as lines of text.</summary>
        static IEnumerable<string> Lines(Element element)
        {
            foreach (var view in Views(element))
            {
                var line = Describe(view);
                if (line != null)
                    yield return line;
            }
        }

        /// <summary>The element and everything visible inside it, in order; list rows come as their items' views.</summary>
        public static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;

            IEnumerable<Element> children;
            switch (element)
            {
                case TableView tableView:
                    children = tableView.Root.SelectMany(section => section);
                    break;
                case ViewCell viewCell:
                    children = new[] { viewCell.View };
                    break;
                case ItemsView<Cell> listView:
                    children = Rows(listView.ItemsSource, listView.ItemTemplate, listView).OfType<Element>();
                    break;
                case ItemsView itemsView:
                    children = Rows(itemsView.ItemsSource, itemsView.ItemTemplate, itemsView).OfType<Element>();
                    break;
                // The navigation bar's title view (e.g. the dashboard's bell and menu), then the content.
                case ContentPage page:
                    children = new[] { NavigationPage.GetTitleView(page), page.Content };
                    break;
                default:
                    children = ((IElementController)element).LogicalChildren;
                    break;
            }

            foreach (var child in children.Where(c => c != null).ToList())
                foreach (var view in Views(child))
                    yield return view;
        }

        /// <summary>Each list's rows as last made, by item: a list keeps the cells it made, as Android's does.</summary>
        static readonly ConditionalWeakTable<BindableObject, Dictionary<object, (DataTemplate template, BindableObject row)>> MadeRows = new();

        /// <summary>A list's rows: each item made into its template's cell or view, with the item as binding context.</summary>
        public static IEnumerable<object> Rows(IEnumerable items, DataTemplate template, BindableObject list)
        {
            if (items == null)
                yield break;
            var made = MadeRows.TryGetValue(list, out var earlier) ? earlier : new();
            var kept = new Dictionary<object, (DataTemplate template, BindableObject row)>();
            MadeRows.AddOrUpdate(list, kept);
            foreach (var item in items)
            {
                var itemTemplate = template is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : template;
                BindableObject row;
                if (item != null && made.TryGetValue(item, out var cell) && cell.template == itemTemplate)
                    row = cell.row;
                else
                {
                    row = itemTemplate?.CreateContent() as BindableObject ?? new TextCell { Text = item?.ToString() };
                    row.BindingContext = item;
                }
                if (item != null)
                    kept[item] = (itemTemplate, row);
                var listElement = list as Element;
                if (row is Element rowElement)
                    rowElement.Parent = listElement;
                yield return new Row(item, row) { Parent = listElement };
            }
        }

        static string Describe(Element view)
        {
            switch (view)
            {
                case Row row:
                    return "row: " + string.Join(" · ", Views((Element)row.View).Select(Describe).Where(d => d != null).Select(d => d.Substring(d.IndexOf(':') + 2)));
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    return string.IsNullOrWhiteSpace(text) ? null : (Tappable(label) ? "[tap] " : "label: ") + text.Trim().Replace("\n", " / ");
                case Entry entry:
                    return $"entry \"{entry.Placeholder ?? entry.StyleId}\"{Disabled(entry)}: {Masked(entry.Text, entry.IsPassword)}";
                case Editor editor:
                    return $"editor \"{editor.Placeholder ?? editor.StyleId}\"{Disabled(editor)}: {editor.Text}";
                case Switch @switch:
                    return $"switch \"{@switch.StyleId}\"{Disabled(@switch)}: {(@switch.IsToggled ? "on" : "off")}";
                case CheckBox checkBox:
                    return $"checkbox \"{checkBox.StyleId}\": {(checkBox.IsChecked ? "on" : "off")}";
                case Button button:
                    return string.IsNullOrWhiteSpace(button.Text) && button.ImageSource == null ? null : $"[button] {button.Text ?? button.ImageSource.ToString()}{Disabled(button)}";
                case ImageButton imageButton when !imageButton.InputTransparent:
                    return $"[button] {imageButton.StyleId ?? SourceName(imageButton.Source)}";
                case Image image when Tappable(image):
                    return $"[tap] {image.StyleId ?? image.Source?.ToString()}";
                case Picker picker:
                    return $"picker \"{picker.Title ?? picker.StyleId}\": {picker.SelectedItem}";
                case DatePicker datePicker:
                    return $"date \"{datePicker.StyleId}\": {datePicker.Date:d}";
                case TimePicker timePicker:
                    return $"time \"{timePicker.StyleId}\": {timePicker.Time}";
                case WebView webView when Platform.GetRenderer(webView)?.View is Android.Views.ViewGroup renderer && renderer.ChildCount > 0 && renderer.GetChildAt(0) is Android.Webkit.WebView nativeWebView:
                    return "web: " + nativeWebView.Url;
                case WebView webView:
                    return "web: " + (webView.Source is UrlWebViewSource url ? url.Url : webView.Source is HtmlWebViewSource html ? "(page) " + html.BaseUrl : string.Empty);
                case ActivityIndicator indicator when indicator.IsRunning:
                    return "(busy…)";
                case SwitchCell switchCell:
                    return $"switch \"{switchCell.Text}\": {(switchCell.On ? "on" : "off")}";
                case EntryCell entryCell:
                    return $"entry \"{entryCell.Placeholder ?? entryCell.Label}\": {entryCell.Text}";
                case TextCell textCell:
                    return $"row: {textCell.Text}{(string.IsNullOrEmpty(textCell.Detail) ? string.Empty : " · " + textCell.Detail)}";
                default:
                    return null;
            }
        }

        /// <summary>An image's name: a font icon by its glyph's code point (e.g. "icon E7F4"), else its source.</summary>
        public static string SourceName(ImageSource source) =>
            source is FontImageSource font && !string.IsNullOrEmpty(font.Glyph) ? $"icon {char.ConvertToUtf32(font.Glyph, 0):X4}" : source?.ToString();

        /// <summary>A view that takes taps: a tap recognizer, or the toolkit's TouchEffect command.</summary>
        public static bool Tappable(View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || TouchEffect.GetCommand(view) != null;

        public static void SendTap(View view)
        {
            foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                recognizer.SendTapped(view);
            var command = TouchEffect.GetCommand(view);
            var parameter = TouchEffect.GetCommandParameter(view);
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }

        static string Disabled(VisualElement element) => element.IsEnabled ? string.Empty : " (disabled)";

        static string Masked(string text, bool isPassword) => isPassword ? new string('•', text?.Length ?? 0) : text;

        /// <summary>A list row: the item and the cell or view its template made for it.</summary>
        public class Row : Element
        {
            public Row(object item, BindableObject view)
            {
                Item = item;
                View = view;
            }

            public object Item { get; }

            public BindableObject View { get; }
        }
    }
}
