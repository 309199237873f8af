/*
 * Binds a new view model to the page and notifies it each time the page appears.
 */
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages
{
    public partial class NotificationHelpPage : ContentPage
    {
        readonly NotificationHelpViewModel _vm;

        public NotificationHelpPage()
        {
            InitializeComponent();
            // One instance serves as field and binding context, so OnAppearing reaches the bound
            // object.
            BindingContext = _vm = new NotificationHelpViewModel();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _vm.OnAppearing();
        }
    }
}
