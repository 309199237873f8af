// Stand-in for the phone's screen (what Xamarin.Forms' Android renderers draw): the page on top as
// text: title, title bar (NavigationPage.TitleView), toolbar items, tabs, then the visible views in
// order (labels, entries, switches, steppers, sliders, buttons, list headers, rows and footers, a list's empty view,
// a web view's text, the busy indicator), the open popups (Rg.Plugins.Popup), pending alerts
// (Page.DisplayAlert / DisplayActionSheet, Acr.UserDialogs), toasts, the notification tray and what
// was opened outside the app. It also does the renderers' part of a page's life: a page that comes
// on top is platform-enabled and gets Appearing, the one that goes gets Disappearing.
//
// What a finger can touch is found as Android finds it: a touch on something drawn goes to the
// innermost view around it that takes touches (a button, a switch, a view with a tap recognizer or
// the toolkit's TouchEffect, a list row, a table cell), skipping input-transparent views; a view that
// covers its layout over earlier children (an overlay, a popup layout's background) takes the
// touches meant for them. Each such spot is named by what it shows (texts, image file names, font
// glyphs) and by its StyleId, AutomationId or ClassId; a switch also by the label beside it, an
// entry by the label above it. Where two spots show the same name, the later ones are numbered
// ("Save #2"). A list's rows are made once per item and kept, as a list's renderer keeps its cells.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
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

        /// <summary>The list row whose context actions are shown (after a long press on it), if any.</summary>
        public static Cell ContextRow { get; set; }

        Page _mainPage, _root, _leaf;
        string _lastPrinted;
        int _toastsShown;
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
            // A page that pushes or pops in its Appearing has changed what is on top.
            if (Root != root || Leaf(Root) != leaf)
                Follow();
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
            var top = Top;
            sb.AppendLine($"==== {(top == null ? "(no page)" : top.Title)} [{top?.GetType().Name}]{(DALVINOR.MAP.Droid.MainActivity.IsMinimized ? " (app in background)" : string.Empty)}");
            foreach (var line in Draw().Lines)
                sb.AppendLine(line);

            foreach (var alert in PageAlerts)
            {
                if (alert is AlertArguments a)
                    sb.AppendLine($"!! alert: {a.Title} | {a.Message} [{string.Join("] [", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]");
                else if (alert is ActionSheetArguments s)
                    sb.AppendLine($"!! choose: {s.Title} [{string.Join("] [", new[] { s.Destruction }.Concat(s.Buttons ?? Enumerable.Empty<string>()).Append(s.Cancel).Where(b => b != null))}]");
            }

            if (Dialogs.PendingAlert is UserDialogs.Alert dialog)
                sb.AppendLine($"!! alert: {dialog.Title} | {dialog.Message} [{dialog.OkText}]");

            // Each toast shown since the last screen, a repeated text too.
            var toasts = Dialogs.Toasts;
            foreach (var toast in toasts.Skip(toasts.Count - Math.Min(toasts.Count, Dialogs.ToastCount - _toastsShown)))
                sb.AppendLine("toast: " + toast);
            _toastsShown = Dialogs.ToastCount;

            var tray = (Android.App.NotificationManager)Android.App.Application.Context?.GetSystemService(Android.Content.Context.NotificationService);
            foreach (var notification in tray?.GetActiveNotifications() ?? new Android.Service.Notification.StatusBarNotification[0])
                sb.AppendLine("tray: " + string.Join(": ", Phone.Texts(notification.Notification)));

            lock (DeviceRuntime.Opened)
            {
                foreach (var intent in DeviceRuntime.Opened.Skip(_openedShown))
                    sb.AppendLine("opened: " + intent);
                _openedShown = DeviceRuntime.Opened.Count;
            }

            if (MainThread.Instance?.RequestsOnTheirWay > 0)
                sb.AppendLine("(waiting for the network…)");

            return sb.ToString();
        }

        public static IEnumerable<ToolbarItem> ToolbarItems(Page root)
        {
            return PagesShown(root).SelectMany(p => p.ToolbarItems).Where(t => t.IsEnabled || t.Text != null);
        }

        public static string ItemText(ToolbarItem item) => item.Text ?? ImageName(item.IconImageSource) ?? item.StyleId;

        /// <summary>The spots a finger can touch or type into now: those of the top popup if one is open, else the page's.</summary>
        public static List<Spot> Spots() => Draw().Spots;

        /// <summary>The screen's lines (below its "====" head) and its spots, numbered.</summary>
        public static Drawing Draw()
        {
            var drawing = new Drawing();
            var root = Root;
            var top = Leaf(root);
            var popups = PopupNavigation.Instance.PopupStack;
            if (top != null)
            {
                drawing.Touchable = popups.Count == 0;
                if (ContextRow != null && drawing.Touchable && Views(top).Contains(ContextRow))
                {
                    var line = drawing.NewLine("  context actions: ");
                    foreach (var item in ContextRow.ContextActions.Where(i => i.IsEnabled))
                        drawing.Add(line, item.Text, drawing.NewSpot(item, () => { ContextRow = null; ((IMenuItemController)item).Activate(); }, item.Text, item.StyleId, item.AutomationId));
                }
                else
                {
                    ContextRow = null;
                    if (NavigationPage.GetTitleView(top) is View titleView)
                    {
                        var line = drawing.NewLine("  title bar: ");
                        line.Separator = " | ";
                        drawing.Join(line, titleView, new Context());
                    }

                    var toolbar = ToolbarItems(root).ToList();
                    if (toolbar.Count > 0)
                    {
                        var line = drawing.NewLine("  toolbar: ");
                        line.Separator = " | ";
                        foreach (var item in toolbar)
                            drawing.Add(line, (item.Order == ToolbarItemOrder.Secondary ? "⋮ " : string.Empty) + ItemText(item),
                                item.IsEnabled ? drawing.NewSpot(item, ((IMenuItemController)item).Activate, ItemText(item), item.StyleId, item.AutomationId) : null);
                    }
                }

                if (top.Parent is TabbedPage tabs)
                {
                    var line = drawing.NewLine("  tabs: ");
                    line.Separator = " | ";
                    foreach (var child in tabs.Children)
                        drawing.Add(line, child == tabs.CurrentPage ? $"[{child.Title}]" : child.Title, drawing.NewSpot(child, () => tabs.CurrentPage = child, child.Title));
                }

                drawing.Walk(top, new Context { Indent = "  " });
            }

            for (var i = 0; i < popups.Count; i++)
            {
                drawing.Touchable = i == popups.Count - 1;
                drawing.Add(drawing.NewLine("-- popup "), $"[{popups[i].GetType().Name}] {popups[i].Title}", null);
                drawing.Walk(popups[i], new Context { Indent = "    " });
            }

            drawing.Number();
            return drawing;
        }

        /// <summary>The element and everything visible inside it, in order; lists come as their header, rows (cells or item views) and footer.</summary>
        public static IEnumerable<Element> Views(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in Children(element).Where(c => c != null).ToList())
                foreach (var view in Views(child))
                    yield return view;
        }

        static IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case TableView tableView:
                    return tableView.Root.SelectMany(section => section);
                case ViewCell viewCell:
                    return new[] { viewCell.View };
                case ListView listView:
                    return new[] { listView.HeaderElement }.Concat(ListRows(listView).Select(r => r.cell)).Append(listView.FooterElement);
                case ItemsView itemsView:
                    return ItemViews(itemsView).Select(v => v.view);
                case ContentPage page:
                    return new[] { page.Content };
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        /// <summary>A ListView's rows as its renderer gets them from TemplatedItems: group headers (inGroup -1) and items.</summary>
        static IEnumerable<(Cell cell, int group, int inGroup)> ListRows(ListView listView)
        {
            var rows = (ITemplatedItemsList<Cell>)listView.TemplatedItems;
            if (!listView.IsGroupingEnabled)
                return Cells(listView, listView, rows).Select((cell, i) => (cell, -1, i));
            return Enumerable.Range(0, rows.Count).SelectMany(i =>
            {
                var group = rows.GetGroup(i);
                return new[] { (group.HeaderContent, i, -1) }.Concat(Cells(listView, group.BindingContext ?? group, group).Select((cell, j) => (cell, i, j)));
            }).ToList();
        }

        /// <summary>
        /// A list's cells: those TemplatedItems keeps, or, where the list recycles its cells (TemplatedItems
        /// then makes a new one each time), one made per item and kept while the item stays, as the
        /// renderer's recycled cells are.
        /// </summary>
        static IEnumerable<Cell> Cells(ListView listView, object owner, ITemplatedItemsList<Cell> list)
        {
            if (listView.CachingStrategy == ListViewCachingStrategy.RetainElement)
                return list.ToList();
            return Kept(owner, list.ListProxy, (i, item) => list.ActivateContent(i, item));
        }

        static readonly ConditionalWeakTable<object, List<(object item, BindableObject row)>> KeptRows = new ConditionalWeakTable<object, List<(object, BindableObject)>>();

        /// <summary>The rows made for a list's items: one made per item and kept while the item stays in the list.</summary>
        static List<T> Kept<T>(object list, IEnumerable items, Func<int, object, T> make) where T : BindableObject
        {
            var kept = KeptRows.GetOrCreateValue(list);
            var rows = new List<(object item, BindableObject row)>();
            var index = 0;
            foreach (var item in items)
            {
                var at = kept.FindIndex(k => Equals(k.item, item));
                if (at >= 0)
                {
                    rows.Add(kept[at]);
                    kept.RemoveAt(at);
                }
                else
                {
                    rows.Add((item, make(index, item)));
                }

                index++;
            }

            kept.Clear();
            kept.AddRange(rows);
            return rows.Select(r => (T)r.row).ToList();
        }
        static readonly ConditionalWeakTable<View, object> LogicalChildren = new ConditionalWeakTable<View, object>();

        /// <summary>
        /// A CollectionView's header, its items' views (each made once from its template, with the item as
        /// binding context, and kept while the item stays), or its empty view when it has no items, and its footer.
        /// </summary>
        static List<(Element view, bool isItem)> ItemViews(ItemsView itemsView)
        {
            var structured = itemsView as StructuredItemsView;
            var views = Kept(itemsView, itemsView.ItemsSource ?? new object[0], (index, item) =>
            {
                var template = itemsView.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, itemsView) : itemsView.ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.Parent = itemsView;
                return view;
            });

            var shown = new List<(Element, bool)>();
            if (structured?.Header is View header)
                shown.Add((Adopted(itemsView, header), false));
            if (views.Count > 0)
                shown.AddRange(views.Select(v => ((Element)v, true)));
            else if (itemsView.EmptyView is View emptyView)
                shown.Add((Adopted(itemsView, emptyView), false));
            else if (itemsView.EmptyView is string emptyText)
                shown.Add((Adopted(itemsView, EmptyLabels.GetValue(itemsView, _ => new Label { Text = emptyText })), false));
            if (structured?.Footer is View footer)
                shown.Add((Adopted(itemsView, footer), false));
            return shown;
        }

        static readonly ConditionalWeakTable<ItemsView, Label> EmptyLabels = new ConditionalWeakTable<ItemsView, Label>();

        /// <summary>A view the list's renderer shows for it (header, footer, empty view) joins the list's logical children, so it binds to the list's context.</summary>
        static View Adopted(ItemsView itemsView, View view)
        {
            if (!LogicalChildren.TryGetValue(view, out _))
            {
                LogicalChildren.Add(view, null);
                if (view.Parent == null)
                    itemsView.AddLogicalChild(view);
            }

            return view;
        }

        /// <summary>The name of an image a user can type: its file's name, a font glyph's code, an address's last part.</summary>
        public static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file when !string.IsNullOrEmpty(file.File):
                    return Path.GetFileName(file.File);
                case FontImageSource font when !string.IsNullOrEmpty(font.Glyph):
                    return "glyph " + string.Join(" ", font.Glyph.Select(c => ((int)c).ToString("X4")));
                case UriImageSource uri when uri.Uri != null:
                    return Path.GetFileName(uri.Uri.AbsolutePath);
                default:
                    return null;
            }
        }

        /// <summary>Whether a view takes taps: a tap recognizer, or the toolkit's TouchEffect command or long-press command.</summary>
        public static bool Tappable(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || TouchEffect.GetCommand(view) != null || TouchEffect.GetLongPressCommand(view) != null;

        /// <summary>A tap on a view: its tap recognizers and its TouchEffect command.</summary>
        public static void SendTap(View view)
        {
            foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                recognizer.SendTapped(view);
            var command = TouchEffect.GetCommand(view);
            var parameter = TouchEffect.GetCommandParameter(view);
            if (command?.CanExecute(parameter) == true)
                command.Execute(parameter);
        }

        /// <summary>A long press on a view: its TouchEffect long-press command.</summary>
        static Action LongPress(View view)
        {
            var command = TouchEffect.GetLongPressCommand(view);
            if (command == null)
                return null;
            return () =>
            {
                var parameter = TouchEffect.GetLongPressCommandParameter(view);
                if (command.CanExecute(parameter))
                    command.Execute(parameter);
            };
        }

        /// <summary>Something on screen a finger can touch (Tap, Hold) or type into (Type), with the names a user can type for it.</summary>
        public sealed class Spot
        {
            public Element Element { get; set; }

            public List<string> Names { get; } = new List<string>();

            public Action Tap { get; set; }

            public Action Hold { get; set; }

            public Action<string> Type { get; set; }

            /// <summary>The name shown for it: the first text shown in it, else its first name.</summary>
            public string ShownName { get; set; }

            /// <summary>1 for the first spot showing its name, 2 for the next, ...</summary>
            public int Number { get; set; } = 1;

            /// <summary>Under an overlay: a touch on it goes to the overlay; it is not numbered, and found after the others.</summary>
            public bool Covered { get; set; }

            public void Name(params string[] names)
            {
                foreach (var name in names)
                    if (!string.IsNullOrWhiteSpace(name) && !Names.Contains(name.Trim()))
                        Names.Add(name.Trim());
            }
        }

        /// <summary>One printed line: a lead ("  label: ") and its parts, or the lines it joins (the title bar).</summary>
        public sealed class Line
        {
            public string Lead { get; set; }

            public string Separator { get; set; } = " · ";

            public List<Part> Parts { get; } = new List<Part>();

            public List<Line> Joined { get; } = new List<Line>();

            public bool IsEmpty => Parts.Count == 0 && Joined.All(l => l.IsEmpty);

            public override string ToString() =>
                Lead + string.Join(Separator, Parts.Select(p => p.ToString()).Concat(Joined.Where(l => !l.IsEmpty).Select(l => l.ToString().Trim())));
        }

        /// <summary>A text on a line; the first text shown for a spot carries its number if it has one ("Save #2").</summary>
        public sealed class Part
        {
            public string Text { get; set; }

            /// <summary>What is shown before and after the text ("switch \"", "\": on").</summary>
            public string Before { get; set; }

            public string After { get; set; }

            public Spot Spot { get; set; }

            public bool Numbered { get; set; }

            public override string ToString() => Before + (Numbered && Spot.Number > 1 ? $"{Text} #{Spot.Number}" : Text) + After;
        }

        /// <summary>Where the walk is: the spot that takes touches here, the one that takes them under an overlay, the indent.</summary>
        public sealed class Context
        {
            public string Indent { get; set; } = string.Empty;

            /// <summary>The innermost spot around that takes touches (null: none).</summary>
            public Spot Handler { get; set; }

            /// <summary>Set under a view that covers its layout: what a touch here reaches instead.</summary>
            public Spot Cover { get; set; }

            public bool Covered { get; set; }

            public bool Transparent { get; set; }

            public Context With(Action<Context> change)
            {
                var copy = (Context)MemberwiseClone();
                change(copy);
                return copy;
            }
        }

        public sealed class Drawing
        {
            readonly List<Line> _lines = new List<Line>();

            public List<Spot> Spots { get; } = new List<Spot>();

            public IEnumerable<string> Lines => _lines.Where(l => !l.IsEmpty).Select(l => l.ToString());

            /// <summary>Whether what is drawn now can be touched (the top popup, or the page when no popup is open).</summary>
            public bool Touchable { get; set; } = true;

            /// <summary>The line of a row or tappable view being drawn: what is inside it goes on it.</summary>
            public Line Composite { get; set; }

            Label _lastLabel;
            List<Line> _sink;

            public Line NewLine(string lead)
            {
                var line = new Line { Lead = lead };
                (_sink ?? _lines).Add(line);
                return line;
            }

            /// <summary>Draws the element's lines joined on one line (the title bar).</summary>
            public void Join(Line line, Element element, Context context)
            {
                _sink = line.Joined;
                Walk(element, context);
                _sink = null;
            }

            /// <summary>A text on the line; the first one shown for a spot gives the spot its shown name.</summary>
            public void Add(Line line, string text, Spot spot, string before = "", string after = "")
            {
                if (string.IsNullOrWhiteSpace(text) && before.Length == 0)
                    return;
                var first = spot != null && spot.ShownName == null && !string.IsNullOrWhiteSpace(text);
                line.Parts.Add(new Part { Text = text, Before = before, After = after, Spot = spot, Numbered = first });
                if (first)
                    spot.ShownName = text;
            }

            public Spot NewSpot(Element element, Action tap, params string[] names)
            {
                var spot = new Spot { Element = element, Tap = tap };
                spot.Name(names);
                if (Touchable)
                    Spots.Add(spot);
                return spot;
            }

            /// <summary>Numbers the spots that show the same name, in screen order: the second is "NAME #2".</summary>
            public void Number()
            {
                var seen = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
                foreach (var spot in Spots)
                {
                    spot.ShownName = spot.ShownName ?? spot.Names.FirstOrDefault();
                    if (spot.ShownName == null || spot.Covered)
                        continue;
                    seen.TryGetValue(spot.ShownName, out var count);
                    seen[spot.ShownName] = spot.Number = count + 1;
                    if (spot.Number > 1)
                        spot.Name($"{spot.ShownName} #{spot.Number}");
                }
            }

            /// <summary>A text drawn here: on the line of the row or tappable view around it, else a line of its own; it names the spot a touch on it reaches.</summary>
            void Text(Context context, string lead, string text, Spot own = null)
            {
                if (string.IsNullOrWhiteSpace(text))
                    return;
                var spot = own ?? Reached(context);
                spot?.Name(text);
                Add(Composite ?? NewLine(context.Indent + lead), text, spot);
            }

            /// <summary>The spot a touch here reaches: through a transparent view what is beneath it, under an overlay the overlay.</summary>
            static Spot Reached(Context context) => context.Transparent && context.Cover != null ? context.Cover : context.Handler ?? (context.Covered ? context.Cover : null);

            /// <summary>A spot for an element that takes touches; under an overlay a touch on it goes to the overlay.</summary>
            Spot Handler(Context context, Element element, Action tap, Action hold, params string[] names)
            {
                var spot = NewSpot(element, context.Covered ? context.Cover?.Tap ?? (() => { }) : tap, names);
                spot.Hold = context.Covered ? null : hold;
                spot.Covered = context.Covered;
                return spot;
            }

            public void Walk(Element element, Context context)
            {
                if (element == null || element is VisualElement visual && !visual.IsVisible)
                    return;
                if (element is View view && view.InputTransparent && !context.Transparent)
                    context = context.With(c => c.Transparent = !(view is Layout layout) || layout.CascadeInputTransparent);
                var takesTouches = !context.Transparent;

                switch (element)
                {
                    case Label label:
                        LabelLine(label, context, takesTouches);
                        _lastLabel = label;
                        return;
                    case Button button:
                    {
                        var name = !string.IsNullOrWhiteSpace(button.Text) ? button.Text : ImageName(button.ImageSource) ?? Ids(button).FirstOrDefault();
                        if (name == null)
                            return;
                        var spot = takesTouches && button.IsEnabled ? Handler(context, button, () => { button.SendClicked(); SendTap(button); }, null, new[] { name }.Concat(Ids(button)).ToArray()) : null;
                        if (Composite != null)
                            Add(Composite, name, spot, "[", "]");
                        else
                            Add(NewLine(context.Indent + "[button] "), name, spot, string.Empty, Disabled(button));
                        return;
                    }
                    case ImageButton imageButton:
                    {
                        var names = Ids(imageButton).Append(ImageName(imageButton.Source)).Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
                        if (!takesTouches)
                        {
                            // Drawn only: a touch goes to what is around or beneath it.
                            foreach (var name in names.Take(1))
                                Text(context, "image: ", name);
                            return;
                        }

                        var spot = imageButton.IsEnabled ? Handler(context, imageButton, () => { imageButton.SendClicked(); SendTap(imageButton); }, LongPress(imageButton), names) : null;
                        if (Composite != null)
                            Add(Composite, names.FirstOrDefault() ?? "(image)", spot, "[", "]");
                        else
                            Add(NewLine(context.Indent + "[button] "), names.FirstOrDefault() ?? "(image)", spot);
                        return;
                    }
                    case Image image:
                    {
                        var name = ImageName(image.Source);
                        if (takesTouches && Tappable(image))
                            Text(context, "[tap] ", name ?? Ids(image).FirstOrDefault() ?? "(image)", image.IsEnabled ? Handler(context, image, () => SendTap(image), LongPress(image), Ids(image)) : null);
                        else if (Composite != null)
                            Text(context, "image: ", name);
                        return;
                    }
                    case Switch @switch:
                        Field(context, @switch, "switch", @switch.IsToggled ? "on" : "off",
                            takesTouches && @switch.IsEnabled ? () => @switch.IsToggled = !@switch.IsToggled : (Action)null, null);
                        return;
                    case CheckBox checkBox:
                        Field(context, checkBox, "checkbox", checkBox.IsChecked ? "on" : "off",
                            takesTouches && checkBox.IsEnabled ? () => checkBox.IsChecked = !checkBox.IsChecked : (Action)null, null);
                        return;
                    case Entry entry:
                        Field(context, entry, "entry", Masked(entry.Text, entry.IsPassword) + Disabled(entry), null, Typing(takesTouches && entry.IsEnabled, text => entry.Text = text), entry.Placeholder);
                        return;
                    case Editor editor:
                        Field(context, editor, "editor", editor.Text + Disabled(editor), null, Typing(takesTouches && editor.IsEnabled, text => editor.Text = text), editor.Placeholder);
                        return;
                    case SearchBar searchBar:
                        Field(context, searchBar, "search", searchBar.Text, null, Typing(takesTouches && searchBar.IsEnabled, text => searchBar.Text = text), searchBar.Placeholder);
                        return;
                    case Picker picker:
                        Field(context, picker, "picker", picker.SelectedItem?.ToString(), null, Typing(takesTouches && picker.IsEnabled, text =>
                        {
                            // Only one of its items can be chosen.
                            var index = picker.Items.ToList().FindIndex(i => string.Equals(i.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase));
                            if (index < 0)
                                Console.WriteLine($"?? \"{text}\" is not an item of the picker: {string.Join(" | ", picker.Items)}");
                            else
                                picker.SelectedIndex = index;
                        }), picker.Title);
                        return;
                    case Stepper stepper:
                        Field(context, stepper, "stepper", stepper.Value + Disabled(stepper), null,
                            Typing(takesTouches && stepper.IsEnabled, text => stepper.Value = double.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                        return;
                    case Slider slider:
                        Field(context, slider, "slider", slider.Value + Disabled(slider), null,
                            Typing(takesTouches && slider.IsEnabled, text => slider.Value = double.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                        return;
                    case DatePicker datePicker:
                        Field(context, datePicker, "date", datePicker.Date.ToString("d"), null,
                            Typing(takesTouches && datePicker.IsEnabled, text => datePicker.Date = DateTime.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                        return;
                    case TimePicker timePicker:
                        Field(context, timePicker, "time", timePicker.Time.ToString(), null,
                            Typing(takesTouches && timePicker.IsEnabled, text => timePicker.Time = TimeSpan.Parse(text, System.Globalization.CultureInfo.CurrentCulture)));
                        return;
                    case WebView webView:
                        WebLines(webView, context);
                        return;
                    case ActivityIndicator indicator:
                        if (indicator.IsRunning)
                            Text(context, string.Empty, "(busy…)");
                        return;
                    case ListView listView:
                        ListLines(listView, context);
                        return;
                    case ItemsView itemsView:
                        foreach (var (child, isItem) in ItemViews(itemsView))
                        {
                            if (!isItem)
                                Walk(child, context);
                            else
                                Row(child, context, itemsView is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None
                                    ? () => ((SelectableItemsView)itemsView).SelectedItem = child.BindingContext : (Action)null, "row: ", null);
                        }

                        return;
                    case TableView tableView:
                        foreach (var section in tableView.Root)
                        {
                            if (!string.IsNullOrWhiteSpace(section.Title))
                                Add(NewLine(context.Indent + "section: "), section.Title, null);
                            foreach (var cell in section)
                                Walk(cell, context);
                        }

                        return;
                    case SwitchCell switchCell:
                        Field(context, switchCell, "switch", switchCell.On ? "on" : "off", takesTouches && switchCell.IsEnabled ? () => switchCell.On = !switchCell.On : (Action)null, null, switchCell.Text);
                        return;
                    case EntryCell entryCell:
                        Field(context, entryCell, "entry", entryCell.Text, null, Typing(takesTouches && entryCell.IsEnabled, text => entryCell.Text = text), entryCell.Placeholder, entryCell.Label);
                        return;
                    case TextCell textCell when textCell.Parent is TableView:
                        Row(textCell, context, CellTap(textCell), "cell: ", null);
                        return;
                    case ViewCell viewCell when viewCell.Parent is TableView:
                    {
                        // A table's cell is drawn as its view's lines; a touch not taken inside goes to the cell, if it is enabled.
                        var tap = viewCell.IsEnabled ? CellTap(viewCell) : null;
                        Walk(viewCell.View, tap == null || context.Transparent ? context : context.With(c => c.Handler = Handler(context, viewCell, tap, null, Ids(viewCell))));
                        return;
                    }
                    case View tappable when takesTouches && Tappable(tappable) && Composite == null:
                    {
                        var line = NewLine(context.Indent + "[tap] ");
                        Composite = line;
                        Inside(tappable, context);
                        Composite = null;
                        if (line.Parts.Count == 0)
                            Add(line, "(view)", context.Handler);
                        return;
                    }
                    case View tappable when takesTouches && Tappable(tappable):
                        Inside(tappable, context);
                        return;
                }

                Children(element, context);
            }

            /// <summary>A view that takes taps itself: a spot, and what is inside it is drawn on its line and names it.</summary>
            void Inside(View view, Context context)
            {
                var spot = Handler(context, view, view.IsEnabled ? () => SendTap(view) : (Action)(() => { }), view.IsEnabled ? LongPress(view) : null, Ids(view));
                Children(view, context.With(c => c.Handler = spot));
            }

            /// <summary>
            /// The children, back to front: a later child that covers an earlier one and takes touches (an
            /// overlay, a popup layout's background, a tap view laid on an entry) takes those meant for it,
            /// and what a transparent child lets through goes to the child beneath it.
            /// </summary>
            void Children(Element element, Context context)
            {
                var children = Screen.Children(element).Where(c => c != null).ToList();
                var overlays = new Dictionary<Element, Spot>();
                Spot OverlaySpot(int index)
                {
                    if (index < 0)
                        return null;
                    var overlay = (View)children[index];
                    if (!overlays.TryGetValue(overlay, out var spot))
                    {
                        overlays[overlay] = spot = new Spot
                        {
                            Element = overlay,
                            Covered = context.Covered,
                            Tap = context.Covered ? context.Cover?.Tap ?? (() => { }) : Tappable(overlay) && overlay.IsEnabled ? () => SendTap(overlay) : (Action)(() => { })
                        };
                        spot.Name(Ids(overlay));
                        spot.ShownName = spot.Names.FirstOrDefault() ?? (Covers(element, overlay, null) ? "overlay" : null);
                    }

                    return spot;
                }

                var overlaid = context.Transparent ? new Spot[children.Count]
                    : children.Select((c, i) => OverlaySpot(children.FindLastIndex(children.Count - 1, children.Count - 1 - i, o => Covers(element, o, c)))).ToArray();
                var beneath = context.Transparent ? new Spot[children.Count]
                    : children.Select((c, i) => i == 0 ? null : OverlaySpot(children.FindLastIndex(i - 1, i, o => Covers(element, o, c)))).ToArray();
                for (var i = 0; i < children.Count; i++)
                {
                    var child = children[i];
                    if (overlaid[i] != null)
                        Walk(child, context.With(c => { c.Covered = true; c.Cover = overlaid[i]; }));
                    else if (overlays.TryGetValue(child, out var spot) && Tappable((View)child))
                        Overlay((View)child, context, spot);
                    else
                        Walk(child, beneath[i] == null ? context : context.With(c => c.Cover = beneath[i]));
                }
            }

            /// <summary>An overlay that takes taps: drawn as a tappable view, its spot the one the views under it use.</summary>
            void Overlay(View overlay, Context context, Spot spot)
            {
                if (Touchable)
                    Spots.Add(spot);
                var line = Composite ?? NewLine(context.Indent + "[tap] ");
                var count = line.Parts.Count;
                var outer = Composite;
                Composite = line;
                Children(overlay, context.With(c => c.Handler = spot));
                Composite = outer;
                if (line.Parts.Count == count)
                    Add(line, spot.ShownName ?? "(view)", spot);
                spot.Name(spot.ShownName);
            }

            /// <summary>
            /// Whether a child lies over another (or over the whole layout, if none is given) and takes the
            /// touches there: one that takes taps, or a layout with a background, filling the other's place.
            /// </summary>
            static bool Covers(Element parent, Element over, Element under)
            {
                if (over == under || !(over is View view) || !view.IsVisible || view.InputTransparent)
                    return false;
                if (!Tappable(view) && !(view is Layout && view.BackgroundColor != Color.Default))
                    return false;
                switch (parent)
                {
                    case AbsoluteLayout _:
                        return AbsoluteLayout.GetLayoutFlags(view) == AbsoluteLayoutFlags.All && AbsoluteLayout.GetLayoutBounds(view) == new Rectangle(0, 0, 1, 1);
                    case RelativeLayout relative:
                        return Compute(relative, RelativeLayout.GetXConstraint(view)) == 0 && Compute(relative, RelativeLayout.GetYConstraint(view)) == 0
                            && Compute(relative, RelativeLayout.GetWidthConstraint(view)) == relative.Width && Compute(relative, RelativeLayout.GetHeightConstraint(view)) == relative.Height;
                    case Grid grid:
                        if (view.HorizontalOptions.Alignment != LayoutAlignment.Fill || view.VerticalOptions.Alignment != LayoutAlignment.Fill || view.WidthRequest >= 0 || view.HeightRequest >= 0)
                            return false;
                        if (under == null)
                            return Grid.GetRow(view) == 0 && Grid.GetColumn(view) == 0
                                && Grid.GetRowSpan(view) >= Math.Max(1, grid.RowDefinitions.Count) && Grid.GetColumnSpan(view) >= Math.Max(1, grid.ColumnDefinitions.Count);
                        return Grid.GetRow(view) <= Grid.GetRow(under) && Grid.GetRow(under) + Grid.GetRowSpan(under) <= Grid.GetRow(view) + Grid.GetRowSpan(view)
                            && Grid.GetColumn(view) <= Grid.GetColumn(under) && Grid.GetColumn(under) + Grid.GetColumnSpan(under) <= Grid.GetColumn(view) + Grid.GetColumnSpan(view);
                    default:
                        return false;
                }
            }

            /// <summary>A RelativeLayout constraint's value for the layout as it is (NaN if it can't be had without a layout pass).</summary>
            static double Compute(RelativeLayout layout, Constraint constraint)
            {
                var compute = typeof(Constraint).GetMethod("Compute", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                try
                {
                    return constraint == null || compute == null ? double.NaN : (double)compute.Invoke(constraint, new object[] { layout });
                }
                catch (Exception)
                {
                    return double.NaN;
                }
            }

            void LabelLine(Label label, Context context, bool takesTouches)
            {
                var text = (label.FormattedText?.ToString() ?? label.Text)?.Trim().Replace("\n", " / ");
                if (string.IsNullOrWhiteSpace(text))
                    return;
                Spot own = null;
                if (takesTouches && Tappable(label))
                    own = label.IsEnabled ? Handler(context, label, () => SendTap(label), LongPress(label), Ids(label)) : null;
                Text(context, own != null ? "[tap] " : "label: ", text, own);

                // Spans with a tap recognizer (links in a text) are spots of their own.
                foreach (var span in label.FormattedText?.Spans.Where(s => s.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) ?? Enumerable.Empty<Span>())
                {
                    if (!takesTouches || string.IsNullOrWhiteSpace(span.Text))
                        continue;
                    var spot = Handler(context, span, () => { foreach (var r in span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) r.SendTapped(label); }, null, span.Text.Trim(), span.StyleId, span.AutomationId);
                    Add(Composite ?? NewLine(context.Indent + "[link] "), span.Text.Trim(), spot);
                }
            }

            /// <summary>A switch, entry, picker ...: a line "KIND "NAME": VALUE", named by its ids, its placeholder or title, and the label beside or above it.</summary>
            void Field(Context context, Element element, string kind, string value, Action tap, Action<string> type, params string[] names)
            {
                var beside = _lastLabel != null && Near(_lastLabel, element) ? (_lastLabel.FormattedText?.ToString() ?? _lastLabel.Text)?.Trim() : null;
                // Else the label that follows it in its layout (a switch with its text on the right).
                if (beside == null && element.Parent is Layout<View> layout && layout.Children.SkipWhile(c => c != element).Skip(1).FirstOrDefault() is Label next)
                    beside = (next.FormattedText?.ToString() ?? next.Text)?.Trim();
                var spot = tap != null ? Handler(context, element, tap, null) : type != null && !context.Covered ? NewSpot(element, null) : null;
                var allNames = names.Concat(Ids(element)).Append(beside).Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim()).ToArray();
                var shown = allNames.FirstOrDefault() ?? string.Empty;
                if (spot != null)
                {
                    spot.Name(allNames);
                    spot.Type = type;
                }
                else
                {
                    // One that takes no touches (disabled, transparent, covered) names what a touch on it reaches.
                    spot = Reached(context);
                    spot?.Name(allNames);
                }

                Add(Composite ?? NewLine(context.Indent), shown, spot, kind + " \"", "\": " + value);
            }

            static Action<string> Typing(bool enabled, Action<string> type) => enabled ? type : null;

            /// <summary>What a tap on a table's cell does: its Tapped handlers and command, if it has any.</summary>
            static Action CellTap(Cell cell)
            {
                var tapped = typeof(Cell).GetField(nameof(Cell.Tapped), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)?.GetValue(cell);
                return tapped != null || (cell as TextCell)?.Command != null ? () => OnTapped(cell) : (Action)null;
            }

            /// <summary>Whether a label is beside or above a control: their parents are the same, or one level apart.</summary>
            static bool Near(Label label, Element element)
            {
                var parents = new[] { element.Parent, element.Parent?.Parent };
                return parents.Contains(label.Parent) || parents.Contains(label.Parent?.Parent) && label.Parent?.Parent != null;
            }

            /// <summary>A list row (a cell, or an item's view): one line with what is in it; a touch on it goes to the row unless something inside takes it.</summary>
            void Row(Element row, Context context, Action tap, string lead, Action hold)
            {
                var line = Composite ?? NewLine(context.Indent + lead);
                var outer = Composite;
                Composite = line;
                var rowContext = context;
                if (tap != null && !context.Transparent)
                {
                    var enabled = !(row is Cell cell) || cell.IsEnabled;
                    var spot = Handler(context, row, enabled ? tap : () => { }, hold, Ids(row));
                    rowContext = context.With(c => c.Handler = spot);
                }

                switch (row)
                {
                    case TextCell textCell:
                        Text(rowContext, string.Empty, textCell.Text);
                        Text(rowContext, string.Empty, textCell.Detail);
                        break;
                    case ViewCell viewCell:
                        Walk(viewCell.View, rowContext);
                        break;
                    case Cell other:
                        Walk(other, rowContext);
                        break;
                    default:
                        Walk(row, rowContext);
                        break;
                }

                Composite = outer;
            }

            void ListLines(ListView listView, Context context)
            {
                Walk(listView.HeaderElement, context);
                foreach (var (cell, group, inGroup) in ListRows(listView).ToList())
                {
                    if (inGroup < 0)
                    {
                        Row(cell, context, null, "group: ", null);
                        continue;
                    }

                    Action tap = group < 0 ? () => listView.NotifyRowTapped(inGroup, cell) : (Action)(() => listView.NotifyRowTapped(group, inGroup, cell));
                    Action hold = cell.ContextActions.Count > 0 ? () => ContextRow = cell : (Action)null;
                    Row(cell, context, tap, "row: ", hold);
                }

                Walk(listView.FooterElement, context);
            }

            /// <summary>A web view: its address and the text of what it loaded (the native web view's page, else the HTML source); a PDF view its file's address.</summary>
            void WebLines(WebView webView, Context context)
            {
                if (webView is DALVINOR.MAP.Views.WebViews.PDFWebView pdf)
                {
                    Text(context, "pdf: ", pdf.Uri ?? "(none)");
                    return;
                }

                var native = NativeWebView(webView);
                var address = native?.Url ?? (webView.Source is UrlWebViewSource url ? url.Url : webView.Source is HtmlWebViewSource source ? source.BaseUrl ?? "(page)" : null);
                var html = native != null ? native.Content : (webView.Source as HtmlWebViewSource)?.Html;
                Add(NewLine(context.Indent + "web: "), address ?? "(nothing loaded)", null);
                foreach (var text in PageText(html))
                    Add(NewLine(context.Indent + "  | "), text, null);
            }

            static string[] Ids(Element element) =>
                new[] { element.AutomationId, element.StyleId, element.ClassId }.Where(n => !string.IsNullOrWhiteSpace(n)).ToArray();
        }

        /// <summary>The native web view Forms' renderer made for a WebView on screen, if any.</summary>
        public static Android.Webkit.WebView NativeWebView(WebView webView) =>
            Platform.GetRenderer(webView)?.View is Android.Views.ViewGroup renderer && renderer.ChildCount > 0 ? renderer.GetChildAt(0) as Android.Webkit.WebView : null;

        /// <summary>The text a page shows, line by line: scripts, styles and tags dropped, a link's text in brackets.</summary>
        public static IEnumerable<string> PageText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return Enumerable.Empty<string>();
            if (html.StartsWith("%PDF", StringComparison.Ordinal))
                return new[] { "(a PDF document)" };
            var text = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>|<!--.*?-->", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<a\b[^>]*>(.*?)</a\s*>", m => "[" + Regex.Replace(m.Groups[1].Value, "<[^>]*>", string.Empty).Trim() + "]", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"</?(p|div|br|li|tr|h[1-6]|table|ul|ol|section|article|header|footer|nav|form|title|dt|dd|blockquote|pre)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", string.Empty));
            return text.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0).ToList();
        }

        /// <summary>The links of a page: each &lt;a&gt;'s text (tags dropped) and its href.</summary>
        public static IEnumerable<(string text, string href)> PageLinks(string html)
        {
            if (string.IsNullOrEmpty(html))
                yield break;
            foreach (Match link in Regex.Matches(html, @"<a\b([^>]*)>(.*?)</a\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                var href = Regex.Match(link.Groups[1].Value, @"href\s*=\s*(""([^""]*)""|'([^']*)'|([^\s>]+))", RegexOptions.IgnoreCase);
                if (!href.Success)
                    continue;
                var text = Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(link.Groups[2].Value, "<[^>]*>", string.Empty)), @"\s+", " ").Trim();
                yield return (text, WebUtility.HtmlDecode(href.Groups[2].Success ? href.Groups[2].Value : href.Groups[3].Success ? href.Groups[3].Value : href.Groups[4].Value));
            }
        }

        static void OnTapped(Cell cell)
        {
            typeof(Cell).GetMethod("OnTapped", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(cell, null);
        }

        static string Disabled(VisualElement element) => element.IsEnabled ? string.Empty : " (disabled)";

        static string Masked(string text, bool isPassword) => isPassword ? new string('•', text?.Length ?? 0) : text;
    }
}
