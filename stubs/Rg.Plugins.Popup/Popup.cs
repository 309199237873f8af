// Stand-in for Rg.Plugins.Popup's Popup class: the platform's start call, which makes the popup stack ready.
using Rg.Plugins.Popup.Services;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static void Init()
        {
            _ = PopupNavigation.Instance;
        }
    }
}
