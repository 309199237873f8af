/*
 * Shows a settings page bound to a view model built for the given employee number, hides its
 * developer section when that view model disables debug options, and passes each appearance on to
 * the view model.
 */
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationPreferencesPage : ContentPage
	{
        NotificationPreferencesViewModel notificationPreferencesViewModel;
        public NotificationPreferencesPage(string employeeNumber)
		{
			InitializeComponent();

			BindingContext = notificationPreferencesViewModel = new NotificationPreferencesViewModel(employeeNumber);

            // This check runs only once, during construction, so the section stays removed for
            // this page instance.
            if (!notificationPreferencesViewModel.ShowDebugOptions)
            {
                tableView.Root.Remove(developerSection);
            }
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            notificationPreferencesViewModel.OnAppearing();
        }
    }
}
