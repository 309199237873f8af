// Stand-in for the phone's touch screen and keyboard: a tap or a typed text goes to the view the
// user names by its text, as the Android renderers pass touches and keys on to Xamarin.Forms.
// Taps go to the top popup if one is open, else to the page's tabs, toolbar and views.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace DALVINOR.MAP.StandInDevice
{
    public static class Commands
    {
        public static void Tap(string text)
        {
            var targets = Tappables().ToList();
            var target = Find(targets, text);
            if (target.tap == null)
                Console.WriteLine($"?? nothing to tap called \"{text}\"");
            else
                target.tap();
        }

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

        /// <summary>A long press on the view or list row named by its text: the toolkit's LongPressCommand.</summary>
        public static void Hold(string text)
        {
            var targets = Screen.Views(Screen.Top)
                .SelectMany(e => e is Screen.Row row ? Screen.Views((Element)row.View) : new[] { e }).OfType<View>()
                .Where(v => TouchEffect.GetLongPressCommand(v) != null)
                .Select(v => (Texts(v).Append(v.StyleId), (Action)(() => TouchEffect.GetLongPressCommand(v).Execute(TouchEffect.GetLongPressCommandParameter(v)))))
                .ToList();
            var target = Find(targets, text);
            if (target.tap == null)
                Console.WriteLine($"?? nothing to hold called \"{text}\"");
            else
                target.tap();
        }

        public static void Type(string name, string text)
        {
            var fields = Screen.Views(Screen.Top).Select(Field).Where(f => f.set != null).ToList();
            var field = Find(fields.Select(f => (f.names, f.set == null ? (Action)null : () => f.set(text))).ToList(), name);
            if (field.tap == null)
                Console.WriteLine($"?? no entry called \"{name}\"");
            else
                field.tap();
        }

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

        static bool Same(string a, string b) => a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        /// <summary>The first target named exactly so, else the first whose name starts with or contains the text.</summary>
        static (IEnumerable<string> names, Action tap) Find(List<(IEnumerable<string> names, Action tap)> targets, string text)
        {
            var exact = targets.FirstOrDefault(t => t.names.Any(n => Same(n, text)));
            return exact.tap != null ? exact : targets.FirstOrDefault(t => t.names.Any(n => n != null && n.IndexOf(text.Trim(), StringComparison.OrdinalIgnoreCase) >= 0));
        }

        static IEnumerable<(IEnumerable<string> names, Action tap)> Tappables()
        {
            var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (popup != null)
            {
                var popupViews = Screen.Views(popup).Select(Tappable).Where(t => t.tap != null).ToList();
                foreach (var t in popupViews.Where(t => !t.container).Concat(popupViews.Where(t => t.container)))
                    yield return (t.names, t.tap);
                yield break;
            }

            var root = Screen.Root;
            var top = Screen.Top;
            if (top?.Parent is TabbedPage tabs)
                foreach (var child in tabs.Children)
                    yield return (new[] { child.Title }, () => tabs.CurrentPage = child);
            foreach (var item in Screen.ToolbarItems(root).Where(i => i.IsEnabled))
                yield return (new[] { Screen.ItemText(item) }, () => ((IMenuItemController)item).Activate());
            // A button in a tappable row or cell is what the finger touches: controls come before rows and cells.
            var views = Screen.Views(top).Select(Tappable).Where(t => t.tap != null).ToList();
            foreach (var t in views.Where(t => !t.container).Concat(views.Where(t => t.container)))
                yield return (t.names, t.tap);
        }

        static (IEnumerable<string> names, Action tap, bool container) Tappable(Element element)
        {
            switch (element)
            {
                case Button button when button.IsEnabled:
                    return (new[] { button.Text, button.StyleId }, button.SendClicked, false);
                case ImageButton imageButton when imageButton.IsEnabled && !imageButton.InputTransparent:
                    return (new[] { imageButton.StyleId, Screen.SourceName(imageButton.Source) }, imageButton.SendClicked, false);
                case Switch @switch when @switch.IsEnabled:
                    return (new[] { @switch.StyleId }, () => @switch.IsToggled = !@switch.IsToggled, false);
                case CheckBox checkBox when checkBox.IsEnabled:
                    return (new[] { checkBox.StyleId }, () => checkBox.IsChecked = !checkBox.IsChecked, false);
                case SwitchCell switchCell when switchCell.IsEnabled:
                    return (new[] { switchCell.Text }, () => switchCell.On = !switchCell.On, false);
                // The finger touches the cell's view: its tap recognizer takes the touch, else the cell.
                case Cell cell when cell.IsEnabled && cell.Parent is TableView:
                    return (Texts(cell), () => { if (cell is ViewCell { View: View view } && Screen.Tappable(view)) Screen.SendTap(view); else OnTapped(cell); }, true);
                case Screen.Row row:
                    return (Texts((Element)row.View), () => TapRow(row), true);
                case View view when view.IsEnabled && Screen.Tappable(view):
                    return (Texts(view).Append(view.StyleId), () => Screen.SendTap(view), !(view is Label || view is Image));
                default:
                    return (null, null, false);
            }
        }

        static void TapRow(Screen.Row row)
        {
            switch (row.Parent)
            {
                case ListView listView:
                    var index = listView.ItemsSource.Cast<object>().ToList().IndexOf(row.Item);
                    listView.NotifyRowTapped(index, listView.TemplatedItems[index]);
                    break;
                case SelectableItemsView collectionView when collectionView.SelectionMode != SelectionMode.None:
                    collectionView.SelectedItem = row.Item;
                    break;
            }

            foreach (var view in Screen.Views((Element)row.View).OfType<View>().Where(Screen.Tappable))
                Screen.SendTap(view);
        }

        static void OnTapped(Cell cell)
        {
            typeof(Cell).GetMethod("OnTapped", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(cell, null);
        }

        /// <summary>The texts shown in an element: its own and its views'.</summary>
        static IEnumerable<string> Texts(Element element)
        {
            return Screen.Views(element).Select(e =>
            {
                switch (e)
                {
                    case Label label: return label.FormattedText?.ToString() ?? label.Text;
                    case Button button: return button.Text;
                    case ImageButton imageButton: return imageButton.StyleId ?? Screen.SourceName(imageButton.Source);
                    case TextCell textCell: return textCell.Text;
                    default: return null;
                }
            }).Where(t => !string.IsNullOrWhiteSpace(t)).ToList();
        }

        /// <summary>An input field: its names and how text goes into it.</summary>
        static (IEnumerable<string> names, Action<string> set) Field(Element element)
        {
            switch (element)
            {
                case InputView input when input.IsEnabled:
                    return (new[] { input.Placeholder, input.StyleId, input.AutomationId }, text => input.Text = text);
                case EntryCell entryCell when entryCell.IsEnabled:
                    return (new[] { entryCell.Placeholder, entryCell.Label }, text => entryCell.Text = text);
                case Picker picker when picker.IsEnabled:
                    return (new[] { picker.Title, picker.StyleId }, text => picker.SelectedIndex = picker.Items.ToList().FindIndex(i => Same(i, text)));
                default:
                    return (null, null);
            }
        }
    }
}
