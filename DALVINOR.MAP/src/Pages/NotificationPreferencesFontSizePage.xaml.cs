using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationPreferencesFontSizePage : ContentPage
    {
        NotificationPreferencesFontSizeViewModel notificationPreferencesFontSizeViewModel = new NotificationPreferencesFontSizeViewModel();
        public NotificationPreferencesFontSizePage()
        {
            // Must run before BindingContext is set so the XAML elements exist to receive
            // bindings.
            InitializeComponent();
            // The option rows are built in code (CreateOptionTemplate), replacing the preview
            // template in the XAML, so the options can be tapped.
            options.ItemTemplate = new DataTemplate(CreateOptionTemplate);
            // Bindings declared in the XAML resolve against this view model, so the page reads and
            // changes its preference.
            BindingContext = notificationPreferencesFontSizeViewModel;
        }
    }
}
