using DALVINOR.MAP.Logging;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    /// <summary>
    /// Base of pages that show count badges (the Dashboard's bell); the logger is the page's.
    /// </summary>
    public class BadgeToolbarItemPage : ContentPage
    {
        protected readonly ILogger _logger;

        public BadgeToolbarItemPage(ILogger logger)
        {
            _logger = logger;
        }
    }
}
