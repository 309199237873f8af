/*
 * Shows a list for attaching the document at the given URI and lets the user pick an item. The
 * list is loaded each time the page appears. A confirmed tap passes the item to the view model's
 * command, then pops the page. Leaving clears the app-wide opened flag and deletes the URI.
 */
using DALVINOR.MAP.Data;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachedDocChooserPage : BaseContentPage
    {
        #region Fields

        private readonly AttachedDocChooserPageViewModel _viewModel;

        #endregion Fields

        #region Constructors

        public AttachedDocChooserPage(string attachedDocUri)
        {
            // The binding context is set before the XAML loads, so its bindings resolve against
            // this view model.
            BindingContext = _viewModel = new AttachedDocChooserPageViewModel(attachedDocUri);
            InitializeComponent();
        }
        #endregion Constructors

        #region Methods

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await _viewModel.GetExpenseClaimsAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            App.AttachedDocChoosePageOpened = false;
            // This runs on every disappearance, including the pop after a selection.
            _viewModel.DeleteDocUri(_viewModel.DocUri);
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var answer = await DisplayAlert("INFO", "Are you sure?", "Continue", "Cancel");

            if (!answer)
                return;

            _viewModel.ExpenseTypeSelectedCommand?.Execute(e.Item);
            // Clearing the selection lets the same row be tapped again.
            ExpenseList.SelectedItem = null;

            if (Navigation.NavigationStack.Count > 0)
                await Navigation.PopAsync();
        }

        #endregion Methods
    }
}
