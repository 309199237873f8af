/*
 * Builds the page from its compiled XAML, then keeps its content inside the iOS safe area.
 */
using DALVINOR.MAP.Data.Enums;
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreferencesFontSizePage : ContentPage
    {
        public NotificationPreferencesFontSizePage()
        {
            InitializeComponent();
            // Pads content away from the iOS notch and status bar; other platforms ignore this
            // setting.
            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
        }
    }
}
