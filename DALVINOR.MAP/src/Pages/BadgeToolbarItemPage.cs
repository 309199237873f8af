using DALVINOR.MAP.Logging;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// Base of pages that show count badges (the Dashboard's bell), with the page's logger.
    /// </summary>
    public class BadgeToolbarItemPage : ContentPage
    {
        public BadgeToolbarItemPage(ILogger logger)
        {
            Log = logger;
        }

        protected ILogger Log { get; }
    }
}
