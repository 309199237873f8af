/*
 * Builds one transparent 125 by 125 view with a running activity indicator in the constructor, and
 * hands that same instance to the inherited popup methods on every show. The async show and
 * dismiss methods start a thread-pool task that queues the popup call onto the main thread. This
 * lets callers on any thread use them. The returned task finishes once the call is queued, not
 * once the popup has appeared or closed.
 */
using DALVINOR.MAP.Views;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DALVINOR.MAP.Views
{
    /// <summary>
    /// Shows an activity indicator in a transparent background so the user can't interact with the screen.
    /// </summary>
    public class ActivityIndicatorPopup : PopupLayout
    {
        /// <summary>
        /// Built once and reused, so every show displays the same indicator instance rather than a
        /// new one.
        /// </summary>
        private readonly ContentView _loadingIndicator;

        public ActivityIndicatorPopup()
        {
            _loadingIndicator = new ContentView()
            {
                BackgroundColor = Color.Transparent,
                WidthRequest = 125,
                HeightRequest = 125,
                Content = new ActivityIndicator()
                {
                    Scale = 1.5,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Color = ConstantColors.DalvinorBlueColor,
                    IsEnabled = true,
                    IsRunning = true,
                    IsVisible = true,
                    InputTransparent = true,
                }
            };
        }

        /// <summary>
        /// Calls the inherited show directly, so it is meant for callers already on the main
        /// thread; use the async variant elsewhere.
        /// </summary>
        public void ShowIndicatorPopup()
        {
            ShowPopup(_loadingIndicator);
        }

        public async Task ShowIndicatorPopupAsync()
        {
            await Task.Run(() =>
            {
                Device.BeginInvokeOnMainThread(() => { ShowPopup(_loadingIndicator); });
            });
        }

        /// <summary>
        /// Forwards any view and its layout constraints unchanged; width and height constraints
        /// default to null when left out.
        /// </summary>
        public void ShowCustomPopup(View view, Constraint xConstraint, Constraint yConstraint, Constraint widthConstraint = null, Constraint heightConstraint = null)
        {
            ShowPopup(view, xConstraint, yConstraint, widthConstraint, heightConstraint);
        }

        /// <summary>
        /// Hides currently display loading indicator.
        /// </summary>
        /// <returns></returns>
        public async Task DismissPopupAsync()
        {
            await Task.Run(() =>
            {
                // Queued rather than run inline, so a later show that is queued behind it still
                // runs in order on the main thread.
                Device.BeginInvokeOnMainThread(() => { DismissPopup(); });
            });
        }
    }
}
