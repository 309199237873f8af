#pragma warning disable 1591

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationPreferencesThemeModePage : global::Xamarin.Forms.ContentPage
    {
        public NotificationPreferencesThemeModePage()
        {
            // Builds the XAML layout, so named elements exist only after this call.
            InitializeComponent();
        }

        private void CheckBox_CheckedChanged(object sender, global::Xamarin.Forms.CheckedChangedEventArgs e)
        {

        }
    }
}
