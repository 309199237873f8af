// Stand-in for Rg.Plugins.Popup's Popup class: the platform's start call, which makes the popup stack
// ready, and Android's back button, which goes to the top popup first.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init(Android.Content.Context context)
        {
            _ = PopupNavigation.Instance;
        }

        /// <summary>
        /// With a popup open, back goes to it: unless it handles back itself, it is closed. Without one,
        /// the handler runs and false is returned.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var top = PopupNavigation.Instance.PopupStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PopAsync());
                return true;
            }

            backPressedHandler?.Invoke();
            return false;
        }
    }
}
