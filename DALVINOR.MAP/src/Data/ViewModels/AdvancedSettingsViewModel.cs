/*
 * Drives a two-step switch into beta testing. SwitchToBetaTesting blocks the switch while expense
 * drafts exist, and otherwise asks the user to confirm and reveals the passcode field.
 * ActivateBetaTesting sends the entered code to the expense service and branches on the integer it
 * returns. On a result of 1 it clears the logged-in account, settings, cookies, service tokens and
 * personal expense data, then requests navigation to the Setup page; every other result produces
 * an explanatory alert. IsBusy brackets the activation so a bound indicator can reflect it.
 */
using System;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class AdvancedSettingsViewModel : ViewModelBase
    {
        #region Fields
        private readonly INativeHelper _nativeHelper;
        private readonly ExpenseService _expenseService;
        /// <summary>
        /// Holds the activation code the user types; ActivateBetaTesting rejects it when null or
        /// empty.
        /// </summary>
        private string _passcodeFieldValue;
        private bool _isBusy;
        /// <summary>
        /// Becomes true only after the user accepts the warning in SwitchToBetaTesting, which
        /// exposes the code entry that feeds ActivateBetaTesting.
        /// </summary>
        private bool _showPasscodeField;
        #endregion

        #region Properties
        public string PasscodeFieldValue
        {
            get => _passcodeFieldValue;
            set
            {
                _passcodeFieldValue = value;
                OnPropertyChanged(nameof(PasscodeFieldValue));
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }

        public bool ShowPasscodeField
        {
            get => _showPasscodeField;
            set
            {
                _showPasscodeField = value;
                OnPropertyChanged(nameof(ShowPasscodeField));
            }
        }

        #endregion

        public Command SwitchToBetaTesting => new Command(async () =>
        {
            // Drafts are checked before any confirmation, so the user is sent back to the root
            // page without ever reaching the passcode step.
            if (App.HasExpenseDrafts)
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Expense Drafts Not Empty", "All Expense drafts must be submitted or deleted before switching to beta testing.", "Return to Dashboard");
                await Xamarin.Forms.Application.Current.MainPage.Navigation.PopToRootAsync();
            }
            else
            {
                var confirmAction = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Warning", "You are about to activate Beta Testing. This will reset the account that is currently logged in. All Expense drafts must be submitted or deleted before activating beta testing.", "Continue", "Cancel");
                if (confirmAction)
                {
                    ShowPasscodeField = true;
                }
            }
        });

        public Command ActivateBetaTesting => new Command(async () =>
        {
            try
            {
                // IsBusy is set before validation so that the finally block also clears it on the
                // early return for an empty code.
                IsBusy = true;

                if (string.IsNullOrEmpty(PasscodeFieldValue))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Seriously!!", "I cannot accept an empty activation code.", "Got it");
                    return;
                }

                // The integer result selects the branch below; only 1 activates beta testing, and
                // 0, 2, 3 and 4 each have their own message.
                var result = await _expenseService.VerifyBetaTest("DALVINOR Expense", PasscodeFieldValue);

                // These stay empty on the success path, so the message check after the switch
                // shows no alert when result is 1.
                string title = string.Empty;
                string message = string.Empty;
                string cancelMessage = string.Empty;

                switch (result)
                {
                    case 0:
                        title = "That did not work!";
                        message = "Looks like you do not have access to the beta testing system. Please request access before trying again.";
                        cancelMessage = "Will do";
                        break;
                    case 1:
                        // The flag is set first, then account rows, session values, settings,
                        // cookies and tokens are cleared, so the app starts from an
                        // unauthenticated state.
                        App.IsBetaTestingActive = true;
                        await App.GenericAccountRepo.ExecuteSafeAsync(async () => await App.GenericAccountRepo.DeleteAllAsync());
                        App.SkipPinCheck = false;
                        App.AccountId = -1;
                        App.LoggedIn = false;
                        App.PinCodeCreated = false;
                        App.EmployeeNumber = null;
                        App.SettingsInstance.RemoveAll();
                        _nativeHelper.DeleteAllCookies();
                        App.ResetCookieContainer();
                        await App.ResetServiceTokensAsync();
                        // Any failure while deleting personal expense data is swallowed, so the
                        // navigation message below is still sent.
                        try
                        {
                            await DataHelpers.DeletePersonalExpenseDataAsync();
                        }
                        catch (Exception)
                        {
                            // move on
                        }

                        // Navigation goes through MessagingCenter on the "Account" channel rather
                        // than directly, so a subscriber elsewhere must open the Setup page.
                        MessagingCenter.Send(new NavMessage() { Page = "Setup", ViewType = NavMessage.Type.NewNavigation }, "Account");
                        break;
                    case 2:
                        title = "Oops!! That did not work!";
                        message = "Either username or activation code is incorrect. Please try again and if the problem persist then contact IT-Helpdesk.";
                        cancelMessage = "Fine";
                        break;
                    case 3:
                        title = "Oh my, its been a while!!";
                        message = "Your access to the beta testing system has expired. Please request access before trying again.";
                        cancelMessage = "Will do";
                        break;
                    case 4:
                        title = "Are you lost?";
                        message = "This app is not registered with the beta testing system.";
                        cancelMessage = "Alright";
                        break;
                    default:
                        title = "Oh no!! Something went terribly wrong";
                        message = "An unknown error has been detected. It is on us, please use the feedback system to notify the mobile team so we can prepare a fix.";
                        cancelMessage = "Got it";
                        break;
                }

                if (!string.IsNullOrEmpty(message))
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(title, message, cancelMessage);
                }
            }
            finally
            {
                IsBusy = false;
            }
        });

        public AdvancedSettingsViewModel()
        {
            // Resolves the platform helper through DependencyService, which needs a registered
            // INativeHelper implementation; the expense service is created directly.
            _nativeHelper = DependencyService.Get<INativeHelper>();
            _expenseService = new ExpenseService();
        }
    }
}
