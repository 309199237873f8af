/*
 * Displays a version-information page bound to one view model created in the constructor, and
 * tells that view model each time the page appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DALVINOR.MAP.Data.ViewModels;

namespace DALVINOR.MAP.Pages
{
    public partial class VersionInformation : ContentPage
    {
        VersionInformationViewModel versionInformationViewModel;
        public VersionInformation()
        {
            InitializeComponent();
            // The field keeps the same instance as BindingContext, so OnAppearing reaches it
            // without a cast.
            BindingContext = versionInformationViewModel = new VersionInformationViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            versionInformationViewModel.OnAppearing();
        }
    }
}
