/*
 * Draws a text badge on a toolbar menu item of the current activity. SetBadge runs on the main
 * thread and finds the toolbar view. It maps the Forms item's position to a menu position and
 * passes that item, the text and the converted colours to BadgeDrawable.SetBadgeText.
 */
using Android.Content;
using AndroidX.AppCompat.Widget;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Plugin.CurrentActivity;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DALVINOR.MAP.Droid.Implementations.Controls;


namespace DALVINOR.MAP.Droid.Implementations
{
    public class ToolbarItem_Android : IToolbarItem
    {
        public void SetBadge(Page page, global::Xamarin.Forms.ToolbarItem item, string value, Color backgroundColor, Color textColor)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var child = CrossCurrentActivity.Current.Activity.FindViewById(Resource.Id.toolbar) as Toolbar;

                // Nothing happens when the toolbar isn't found or the text is null or empty.
                if (child != null && !string.IsNullOrEmpty(value))
                {
                    // The menu holds items in reverse order; with 3 toolbar items, the item at
                    // index 0 maps to menu index 2.
                    var index = page.ToolbarItems.Count - page.ToolbarItems.IndexOf(item) - 1;
                    if (child.Menu.Size() > index)
                    {
                        var view = child.Menu.GetItem(index);
                        BadgeDrawable.SetBadgeText(CrossCurrentActivity.Current.Activity, view, value, backgroundColor.ToAndroid(), textColor.ToAndroid());
                    }
                }
            });
        }
    }
}
