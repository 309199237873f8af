/*
 * Button handler for the submitter info modal. When the view model reports the profile as savable,
 * it broadcasts a SubmitterProfile built from the view model's fields and shows a success toast.
 * Otherwise it shows the view model's validation errors in an alert. The clicked button and
 * ClearButton are disabled while the handler runs and are re-enabled on both paths.
 */
namespace DALVINOR.MAP.Views.ExpenseViews	
{	
	using System;	
	using Xamarin.Forms;	
	using Xamarin.Forms.Xaml;	
	using DALVINOR.MAP.Data.Models.ExpenseModels;	
	using DALVINOR.MAP.Helpers;	

	/// <summary> 	
	/// The submitter info modal view.	
	/// </summary>	
	public partial class SubmitterInfoModalView : ContentView
	{
		/// <summary>
		/// Saves the submitter profile when it is valid, otherwise shows the validation errors
		/// </summary>
		/// <param name="sender">the button that was clicked</param>
		/// <param name="e">event arguments</param>
		private async void Clear(object sender, EventArgs e)
		{
			SubmitterInfoModalView page = this;
			(sender as Button).IsEnabled = false;
			page.ClearButton.IsEnabled = false;
			if (page._viewModel.CanSaveExpenseSubmitterProfileSettings)
			{
				// Subscribers to this message name receive this view as sender along with the new
				// profile, and nothing is stored by this handler itself.
				MessagingCenter.Send(
					this,
					"ExpenseSubmitterInfoModalFilled",
					new SubmitterProfile
					{
						EmployeeNumber = this._viewModel.EmployeeNumber,
						FirstName = this._viewModel.FirstName,
						MiddleInitial = this._viewModel.MiddleInitial,
						LastName = this._viewModel.LastName,
						Address = this._viewModel.Address,
						City = this._viewModel.City,
						State = this._viewModel.State,
						ZipCode = this._viewModel.ZipCode,
						EmailAddress = this._viewModel.Email,
						BidStatus = this._viewModel.BidStatus
					});
				(sender as Button).IsEnabled = true;
				page.ClearButton.IsEnabled = true;
				// The shared App.SuccessToastConfig is changed in place, so its Message stays set
				// for any later toast that uses it.
				App.SuccessToastConfig.Message = "The Profile have been saved successfully.";
				UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
			}
			else
			{
				(sender as Button).IsEnabled = true;
				page.ClearButton.IsEnabled = true;
				await Application.Current.MainPage.DisplayAlert("ERROR", page._viewModel.ValidationErrors, "OK");
			}		
		}
	}
}
