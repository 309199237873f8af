using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Data.ViewModels.ExpenseViewModels;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Helpers.Controls;
using DALVINOR.MAP.Interfaces.Model_Interfaces;
using DALVINOR.MAP.Views;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages.ExpensePages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpenseClaimPage : BaseCreateEditExpensePage
    {
		private readonly ExpenseClaimViewModel _viewModel;

		private bool _skipAutoSave;
		private string _selectedDateType;
		private DateTime _selectedDate;
		private ExpenseProfile _profile;

		public ExpenseClaimPage() : this(null) {}

		public ExpenseClaimPage(ExpenseClaimDto claim = null)
		{
			_viewModel = new ExpenseClaimViewModel(claim) { ExpenseIsEdited = false };
			BindingContext = _viewModel;

			InitializeComponent();

			ActivityPopupItem = ActivityPopup;
			SaveInProgress = false;
			_profile = new ExpenseProfile();

			AssignModalActions();

			MessagingCenter.Unsubscribe<string>(this, "ExpenseClaimPageRefreshCollection");
			// Unsubscribe first so that building the page again does not leave duplicate handlers.
			// The refresh saves the claim and marks the submission as failed when the expense
			// types check reports true.
			MessagingCenter.Subscribe<string>(this, "ExpenseClaimPageRefreshCollection", async (pointlessString) =>
			{
				await _viewModel.RefreshObjectCollectionsAsync(true);
				await _viewModel.SaveExpenseClaimAsync();

				if (_viewModel.HasExpenseTypes())
				{
					_viewModel.OnClaimSubmissionProgressed(Outcomes.Failure);
				}

				// Rebinds the button text, because setting Text in code elsewhere may have
				// replaced the binding.
				SubmitClaimButton.SetBinding(Button.TextProperty, "SubmitClaimButtonText");
			});

			ToolbarItems.Add(new ToolbarItem
			{
				Text = "Save",
				Command = new Command(async () =>
				{
					if (await OnSaveClickedAsync())
					{
						App.SuccessToastConfig.Message = "Expense Claim saved.";
						UserDialogsInstance.Instance.Toast(App.SuccessToastConfig);
					}
				})
			});
		}

#if false // another version of OnAppearing: the one built is .4's; this one calls HasExpenseClaimNumber, which exists nowhere here (README, "Not built here")
		protected override async void OnAppearing()
		{
			if (_viewModel.ExpenseIsEdited)
			{
				await _viewModel.RefreshObjectCollectionsAsync(true);
				
				// Priority order: a claim number means approved; otherwise the expense types check
				// gives a warning; otherwise a pending submission (Cancel text) counts as success;
				// anything else is failure.
				_viewModel.OnClaimSubmissionProgressed(_viewModel.HasExpenseClaimNumber()
					? Outcomes.Approved
					: _viewModel.HasExpenseTypes()
						? Outcomes.Warn
						: _viewModel.SubmitClaimButtonText == "Cancel Expense Claim Submission"
							? Outcomes.Success
							: Outcomes.Failure);
			}
		}
#endif

		protected override async void OnDisappearing()
		{
			await HandleNavigationAsync(null, true);
		}

		/// <summary>
		/// Added: the overload OnDisappearing calls. With no item it saves the claim's pending edits,
		/// unless the page itself navigated away; an item is opened as by the overload in .2.
		/// </summary>
		private async Task HandleNavigationAsync(IExpenseType item, bool saveEdits)
		{
			if (saveEdits && !_skipAutoSave && _viewModel.ExpenseIsEdited)
			{
				await SaveClaimErrorsOrNotAsync(false);
			}

			if (item != null)
			{
				await HandleNavigationAsync(item);
			}
		}

		// OnSizeChanged
		// Implemented this way because can't set request width or height in xaml that way
		private void OnSizeChanged(object sender, EventArgs eventArgs)
		{
			// claim submit button
			SubmitClaimButton.WidthRequest = Width;

			// claim layout
			SubmitClaimAbsoluteLayout.HeightRequest = Height;
		}

		// OnEntrySizeChanged
		// Implemented this way because may not be able to know screen width in xaml
		private void OnEntrySizeChanged(object sender, EventArgs e)
		{
			// Caps entries at two thirds of the page width. For example, a width of 380 gives a
			// WidthRequest of (380 - 20) * .6666, about 240.
			if (sender is Entry entry && entry.Width > Width * .6666)
			{
				entry.WidthRequest = (Width - 20 /*Padding*/) * .6666;
			}
		}

		private async void OnCostCenterTapped(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowIndicatorPopup();
			});

			var success = await _viewModel.GetCostCentersAsync();
			if (!success)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});
				return;
			}
			CreateCommitteeDeptOtherModalAction?.Invoke();
			VisibleModalViewType = ModalViewType.CommitteeDeptOtherList;
			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.DismissPopup();
				ActivityPopup.ShowCustomPopup(
					CurrentCustomModalContentView,
					Constraint.Constant(0),
					Constraint.Constant(0),
					Constraint.Constant(Width),
					Constraint.Constant(Height));
			});
		}

		private async void OnDelete(object sender, EventArgs args)
		{
			// The menu item's BindingContext must be an IExpenseType, or the cast throws. An item
			// whose type does not match its DTO class returns before any indicator is shown.
			var item = (IExpenseType)((MenuItem)sender).BindingContext;
			switch (item.ExpenseType)
			{
				case (int) Data.Enumerations.ExpenseType.BusinessMeal:
					if (!(item is BusinessMealExpenseDto businessMealExpense)) return;

					Device.BeginInvokeOnMainThread(() =>
					{
						ActivityPopup.ShowIndicatorPopup();
					});

					await _viewModel.DeleteBusinessMealExpenseAsync(businessMealExpense);
					await _viewModel.GetBusinessMealExpensesAsync();

					break;

				case (int) Data.Enumerations.ExpenseType.Other:
					if (!(item is OtherExpenseDto otherExpense)) return;

					Device.BeginInvokeOnMainThread(() =>
					{
						ActivityPopup.ShowIndicatorPopup();
					});
					await _viewModel.DeleteOtherExpenseAsync(otherExpense);
					await _viewModel.GetOtherExpensesAsync();

					break;

				case (int) Data.Enumerations.ExpenseType.DailyAllowance:
					if (!(item is DailyAllowanceExpenseDto dailyAllowanceExpense)) return;

					Device.BeginInvokeOnMainThread(() =>
					{
						ActivityPopup.ShowIndicatorPopup();
					});
					await _viewModel.DeleteDailyAllowanceExpenseAsync(dailyAllowanceExpense);
					await _viewModel.GetDailyAllowanceExpensesAsync();

					break;
			}

			// Totals are refreshed after every delete, including expense types that no case
			// handles.
			await _viewModel.RefreshTotalValuesAsync(_viewModel.ExpenseClaimId);

			_viewModel.GroupedOtherExpenses.Remove(item);
			_viewModel.OnClaimSubmissionProgressed(_viewModel.HasExpenseTypes() ? Outcomes.Approved : Outcomes.Success);

			_viewModel.ExpenseIsEdited = true;

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.DismissPopup();
			});
		}
		
		private async void OnEdit(object sender, EventArgs args)
		{
			// Pending edits or errors are saved silently before leaving, so navigation is never
			// blocked by validation.
			if (_viewModel.ExpenseIsEdited || _viewModel.HasValidationErrors)
			{
				await OnSaveClickedAsync(false);
			}

			_skipAutoSave = true;

			await HandleNavigationAsync((IExpenseType)((MenuItem)sender).BindingContext);
		}

		private async void OnExpenseListViewItemTapped(object sender, ItemTappedEventArgs e)
		{
			if (_viewModel.ExpenseIsEdited || _viewModel.HasValidationErrors)
			{
				await OnSaveClickedAsync(false);
			}

			_skipAutoSave = true;

			// Tapping again after clearing SelectedItem raises the event with a null item. That
			// call has already saved and set _skipAutoSave.
			if (e.Item == null) return;
			((ListView)sender).SelectedItem = null;

			await HandleNavigationAsync((IExpenseType)e.Item);
		}

		private void OnSelectDateTapped(object sender, EventArgs e)
		{
			// StyleId of the tapped view chooses which period date the calendar edits. An unknown
			// id falls back to today.
			_selectedDateType = ((ContentView)sender).StyleId;
			_viewModel.ExpenseIsEdited = true;
			switch (_selectedDateType)
			{
				case "StartDateType":
					_selectedDate = _viewModel.PeriodOfExpenseStartDate ?? DateTime.Now;
					break;
				case "EndDateType":
					_selectedDate = _viewModel.PeriodOfExpenseEndDate ?? DateTime.Now;
					break;
				default:
					_selectedDate = DateTime.Today;
					break;
			}

			CreateCalendarModalAction?.Invoke();

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowCustomPopup(
					CurrentCustomModalContentView,
					Constraint.Constant(0),
					Constraint.Constant(0),
					Constraint.Constant(Width),
					Constraint.Constant(Height));
			});
			VisibleModalViewType = ModalViewType.Calendar;
		}

		private async void OnNewExpenseItem(object sender, EventArgs e)
		{
			// A claim has to exist in the database before expense items can be attached to it, so
			// it is saved first, without alerts.
			if (!_viewModel.ClaimInDb || _viewModel.ExpenseIsEdited)
			{
				await SaveClaimErrorsOrNotAsync(showAlerts: false);
			}

			CreateExpenseTypeSelectModalAction?.Invoke();

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowCustomPopup(
					CurrentCustomModalContentView,
					Constraint.Constant(0),
					Constraint.Constant(0),
					Constraint.Constant(Width),
					Constraint.Constant(Height));
			});
			VisibleModalViewType = ModalViewType.ExpenseTypeSelect;
		}

		// Overriding style-setting colors here because they are initially bound to the viewmodel, which is null at compile time.
		// This leaves the default, non-bound colors, regardless of settings like High Contrast Mode.
		private void OnTextCellBindingContextChanged(object sender, EventArgs e)
		{
			var textCell = (TextCell)sender;
			var attributeWarn = textCell.ClassId;
			if (!string.IsNullOrEmpty(attributeWarn))
			{
				// ClassId carries a "true"/"false" warn flag. Cells with an empty ClassId keep
				// their style colors.
				textCell.TextColor = attributeWarn.ToLowerInvariant() == "true"
					? ConstantColors.FailureColor
					: ConstantColors.PrimaryTextColor;
			}
		}

		private async Task<bool> OnSaveClickedAsync(bool showAlerts = true)
		{
			// Re-entrancy guard: a second save while one is running returns false.
			if (SaveInProgress)
			{
				if (showAlerts)
				{
					await DisplayAlert("ALERT", "The information is already in the process of being validated and saved.", "OK");
				}

				return false;
			}
			// Only silent saves (showAlerts false) of a claim not yet in the database, with no
			// date ever picked on this page, ask to confirm the period dates. Answering "No"
			// aborts the save.
			var goodToGo = !showAlerts && !_viewModel.ClaimInDb && string.IsNullOrEmpty(_selectedDateType);

			if (goodToGo)
			{
				goodToGo = !await DisplayAlert(
					"ALERT",
					"You did not change the Period Start or End Dates. Are these dates correct?",
					"Yes",
					"No");
			}

			if (goodToGo) return false;

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowIndicatorPopup();
			});

			// Set only after the confirmation prompt, so a prompt that is still open does not lock
			// out other saves. Every return after this point clears it again.
			SaveInProgress = true;
			if (_viewModel.CanSaveExpenseClaim())
			{
				if (!_viewModel.IsAdmin)
				{
					// Assumes PeriodOfExpenseStartDate has a value once CanSaveExpenseClaim
					// passes; Value throws if it is null. Admins skip the date warning check.
					var validationResults = _viewModel.DateValidationHelper.ValidateDateWarnings(_viewModel.PeriodOfExpenseStartDate.Value.Date);

					goodToGo = validationResults.Result == ValidationResultsEnum.Warn;
					if (goodToGo)
					{
						// goodToGo is reused with the opposite sense here: true means the user
						// cancelled on the warning, so the save is aborted.
						goodToGo = !await DisplayAlert("WARNING", validationResults.SuggestedMessage, "Continue", "Cancel");
					}

					if (goodToGo)
					{
						Device.BeginInvokeOnMainThread(() =>
						{
							ActivityPopup.DismissPopup();
						});

						SaveInProgress = false;
						return false;
					}
				}
				_viewModel.HasValidationErrors = false;
				await _viewModel.SaveExpenseClaimAsync();
				SaveInProgress = false;
				_viewModel.Profile = _profile;

				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return true;
			}

			SaveInProgress = false;

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.DismissPopup();
			});
			
			if (showAlerts)
			{
				await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
			}

			// A failed validation still returns true when alerts are off, so silent callers carry
			// on as if the save went through. Errors stay in ValidationErrors for a later visible
			// save.
			return !showAlerts;
		}

		private async void OnSubmitClaimClicked(object sender, EventArgs e)
		{
			var clickedButton = (Button) sender;

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowIndicatorPopup();
			});

			// The button text acts as a state flag. These literals must match the
			// SubmitClaimButtonText values the view model sets, or the submit flow takes the wrong
			// branch.
			if (clickedButton.Text == "Cancel Expense Claim Submission")
			{
				_viewModel.CancelTasks();
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return;
			}

			// "Submit Expense Claim" stops here without submitting. The full check chain below
			// only runs for any other button text.
			if (clickedButton.Text == "Submit Expense Claim")
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return;
			}

			var profiles = await App.ExpenseProfileRepo.AllAsync();
			_profile = profiles.FirstOrDefault();
			if (ExpenseProfile.ProfileIsNullOrIncomplete(_profile))
			{
				var navToProfile = await DisplayAlert("ERROR",
					"Your Expense Profile information appears to be missing or incomplete.",
					"To Expense Profile", "OK");
				if (navToProfile)
				{
					// Saves silently before pushing the settings page so edits are kept.
					// _skipAutoSave then keeps OnDisappearing from saving again.
					await SaveClaimErrorsOrNotAsync(false);

					// if they want to go to Profile settings
					// don't want to trigger the save or SaveInProgress or Modal.IsVisible on Disappear
					_skipAutoSave = true;

					var settingsPage = new ApplicationSettingsTabbedPage();
					await Navigation.PushAsync(settingsPage);
					settingsPage.ToExpenseProfileSettings();
				}
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});
				return;
			}

			var grantedPermission = false;

			// A permission check that throws is treated as denied. The helper is expected to show
			// its own error message.
			try
			{
				grantedPermission = await NetworkHelper.CheckRequestPermissionWithErrorMessageAsync<Permissions.StorageWrite>();
			}
			catch (Exception) { }

			if (!grantedPermission)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return;
			}

			// Saves with alerts on, so a validation failure is shown and submission stops before
			// the version check.
			var saveSuccess = await OnSaveClickedAsync();
			if (!saveSuccess)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return;
			}

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowIndicatorPopup();
			});

			// The version check is bounded by the network request timeout. Only a check that
			// reports no update needed refreshes AppVersionCheckTimestamp.
			var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout);
			var needsToUpdate = await ExpenseHelpers.CheckIfAppNeedsUpdate(cts.Token);
			if (needsToUpdate)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				var shouldGoToAppStore = await DisplayAlert("ERROR",
				$"The DALVINOR Expense app is out of date. Please update this app in order to submit your expenses.",
				$"To {(App.IsAndroid ? "Google Play Store" : "App Store")}", "Later");
				if (shouldGoToAppStore)
				{
					// Stops the PIN prompt from showing when the user comes back from the store.
					App.SkipPinCheck = true;
					if (!_viewModel.OpenAppStorePage())
					{
						await DisplayAlert("ERROR", ConstantMessages.AppStoreOpenError, "OK");
					}
				}

				// No popup dismissal here because it was already dismissed before the update
				// alert.
				return;
			}

			App.AppVersionCheckTimestamp = DateTime.UtcNow;

			if (!_viewModel.CheckSignatureImageExists())
			{
				var createSignature =
					await DisplayAlert("ERROR",
					"It seems that your signature has not yet been created. Please create one before submitting a claim.",
					"OK", "Later");
				if (createSignature)
				{
					await Navigation.PushAsync(new ExpenseSignaturePage(false));
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					ActivityPopup.DismissPopup();
				});

				return;
			}

			if (App.IsBetaTestingActive)
			{
				// In beta testing, only a purpose of "test" (case-insensitive) may be submitted. A
				// null purpose is also rejected.
				if (_viewModel?.Purpose?.ToLower() != "test")
				{
					await Application.Current.MainPage.DisplayAlert("Beta Testing Acknowledgement",
																"You have provided a purpose for submitting an expense claim in a testing environment. Please use the word \"test\" to submit any expense claim in the Beta Test environment. If your intention is to submit a real expense claim, then you must exit beta testing.",
																"Got it");

					Device.BeginInvokeOnMainThread(() =>
					{
						ActivityPopup.DismissPopup();
					});

					return;
				}
			}

			// Profile is handed to the view model only after every check has passed, just before
			// signing.
			_viewModel.Profile = _profile;

			Device.BeginInvokeOnMainThread(() =>
			{
				// Order is important here
				// Needs to create signature
				// Needs to open modal
				CreateSignatureModalAction?.Invoke();

				ActivityPopup.ShowCustomPopup(
					CurrentCustomModalContentView,
					Constraint.Constant(0),
					Constraint.Constant(0),
					Constraint.Constant(Width),
					Constraint.Constant(Height));
			});
			VisibleModalViewType = ModalViewType.Signature;
		}

		private async Task SaveClaimErrorsOrNotAsync(bool showAlerts)
		{
			if (showAlerts) Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.ShowIndicatorPopup();
			});

#if false // another app's validator, claimant and user settings (README, "Not built here")
			// Both local and API validation collect messages into validationErrors. A non-empty
			// message string counts as a failure even when IsValid passes.
			var isValid = ExpenseClaimValidator.IsValid(_viewModel.ExpenseClaim,
				out var validationErrors,
				Profile);

			if (isValid)
			{
				var success = await ExpenseClaimValidator.IsValidAgainstApiAsync(_viewModel.ExpenseClaim,
					showAlerts ? DisplayAlert : (Func<string, string, string, Task<bool>>) null,
					validationErrors,
					false,
					DateValidationHelper,
					Profile);

				// A missing account owner (empty Guid) is filled with the claimant's user id
				// before saving.
				if (success && _viewModel.ExpenseClaim.AccountOwner.Id == default(Guid))
				{
					var user = await App.UserSettingsRepo.GetAsync(_viewModel.ClaimantId);
					_viewModel.ExpenseClaim.AccountOwner = new IdentifierDto(user.UserId);
				}
			}

			if (!isValid || !validationErrors.Equals(string.Empty))
			{
				_viewModel.HasValidationErrors = true;
				_viewModel.ValidationErrors = validationErrors;
				_viewModel.OnClaimSubmissionProgressed(Outcomes.Failure);
				if (showAlerts)
				{
					await DisplayAlert("ERROR", validationErrors, "OK");
				}
			}
			else
			{
				await _viewModel.SaveExpenseClaimAsync();
			}
#else
			// The claim is saved whether or not it is valid, so its expenses can be attached; the
			// check only marks it and reports the errors.
			var isValid = _viewModel.CanSaveExpenseClaim();
			_viewModel.HasValidationErrors = !isValid;
			await _viewModel.SaveExpenseClaimAsync();

			if (!isValid)
			{
				_viewModel.OnClaimSubmissionProgressed(Outcomes.Failure);
				if (showAlerts)
				{
					await DisplayAlert("ERROR", _viewModel.ValidationErrors, "OK");
				}
			}
#endif

			Device.BeginInvokeOnMainThread(() =>
			{
				ActivityPopup.DismissPopup();
			});
		}
	}
}
