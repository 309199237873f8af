namespace DALVINOR.MAP.Pages
{
    using DALVINOR.MAP.Data.ViewModels;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    ///<summary>
    ///This page displays <seealso cref="NotificationPreferencesDebugOptionsViewModel"/> properties that can be used for debugging.
    ///</summary>
    public partial class NotificationPreferencesDebugOptionsPage : ContentPage
    {
        public NotificationPreferencesDebugOptionsPage()
        {
            // Loads the XAML, which also creates the view model that every binding on this page
            // reads.
            this.InitializeComponent();
        }
    }
}
