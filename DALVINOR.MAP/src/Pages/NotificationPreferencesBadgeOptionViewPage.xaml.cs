/*
 * Code-behind for a Xamarin.Forms page whose layout is XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPreferencesBadgeOptionViewPage : ContentPage
    {
		public NotificationPreferencesBadgeOptionViewPage()
		{
			// Builds the XAML-declared controls; they exist only after this call.
			InitializeComponent();
		}
	}
}
