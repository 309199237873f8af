/*
 * A modal content view for entering submitter profile details: it creates its own view model as
 * the binding context and sizes its root frame from the constructor arguments. Cancel and Save
 * only broadcast MessagingCenter messages for subscribers to act on, and Clear empties the bound
 * fields.
 */
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Views.ExpenseViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SubmitterInfoModalView : ContentView
	{
        private readonly ExpenseSubmitterProfileSettingsViewModel _viewModel;
		
        public SubmitterInfoModalView(double widthRequest, double heightRequest)
		{
            // The same instance is kept in the field so that the Clear handler resets the values
            // the bindings show.
            BindingContext = _viewModel = new ExpenseSubmitterProfileSettingsViewModel();
			InitializeComponent ();
            // RootFrame exists only after InitializeComponent, so this sizing must follow it.
            RootFrame.WidthRequest = widthRequest;
            RootFrame.HeightRequest = heightRequest;
        }

        private void OnEmpNumTextChanged(object sender, TextChangedEventArgs e)
        {
            if ((e.NewTextValue.Length > 0) && (EmployeeNumber != null))
            {
                // Focus moves on at exactly six characters: "12345" stays, and "123456" jumps to
                // FirstName.
                if (e.NewTextValue.Length == 6)
                {
                    FirstName.Focus();
                }
            }
        }
        private void OnCancelClicked(object sender, EventArgs e)
        {
            //Send a Message to the Footer Button Presenter Modal to signal a Cancel
            MessagingCenter.Send(this, "ExpenseSubmitterInfoModalCancel");
        }
        private async void OnSaveClicked(object sender, EventArgs e)
        {
            //Send a Message to the Footer Button Presenter Modal to signal a Save
            MessagingCenter.Send(this, "ExpenseSubmitterInfoModalSave");
        }

        private void OnClearClicked(object sender, EventArgs e)
        {
            //Clear Out all of the Fields
            _viewModel.EmployeeNumber = String.Empty;
            _viewModel.FirstName = String.Empty;
            _viewModel.MiddleInitial = String.Empty;
            _viewModel.LastName = String.Empty;
            _viewModel.Address = String.Empty;
            _viewModel.City = String.Empty;
            _viewModel.State = String.Empty;
            _viewModel.ZipCode = String.Empty;
            _viewModel.Email = String.Empty;
            _viewModel.BidStatus = String.Empty;

            EmployeeNumber?.Focus();
        }
    }
}
