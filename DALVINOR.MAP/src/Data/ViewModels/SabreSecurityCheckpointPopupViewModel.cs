/*
 * Backs a popup that shows the user's decrypted password and checks the saved login details.
 * ShowPasswordCommand loads account information through an AccountSettingsViewModel and reveals
 * the password, and the verify and update commands do nothing until that has happened.
 * Verification reports the outcome in an alert and, on failure, opens the application settings on
 * the account settings tab.
 */
using System;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class SabreSecurityCheckpointPopupViewModel : ObservableObject
    {
        /// <summary>
        /// Supplies both the decrypted password and the login validation, so all three commands
        /// share the state it loads.
        /// </summary>
        private readonly AccountSettingsViewModel _accountSettingsViewModel;
        private readonly IAuthServices _authService;

        private bool _showPassword = false;
        private string _sabrePassword;
        private bool _isBusy;

        public SabreSecurityCheckpointPopupViewModel()
        {
            _accountSettingsViewModel = new AccountSettingsViewModel();
            _authService = new Infrastructure.Services.AuthServices();
        }

        public bool ShowPassword
        {
            get { return _showPassword; }
            set { SetProperty(ref _showPassword, value); }
        }

        public string SabrePassword
        {
            get { return _sabrePassword; }
            set { SetProperty(ref _sabrePassword, value); }
        }

        public bool IsBusy
        {
            get { return _isBusy; }
            set { SetProperty(ref _isBusy, value); }
        }

        /// <summary>
        /// Each read of these command properties builds a new Command instance.
        /// </summary>
        public Command ShowPasswordCommand => new Command(async () =>
        {
            await _accountSettingsViewModel.GetAccountInfoAsync();

            SabrePassword = _accountSettingsViewModel.DecPassword;

            ShowPassword = true;
        });

        public Command VerifyCommand => new Command(async () =>
        {
            if (!ShowPassword)
                return;

            IsBusy = true;
            try
            {
                if (await _accountSettingsViewModel.ValidateLoginInfoAsync())
                {
                    // Both outcomes close every open popup before the alert is shown.
                    await PopupNavigation.Instance.PopAllAsync();
                    await Application.Current.MainPage.DisplayAlert("SUCCESS", "Your credentials are valid", "OK");
                }
                else
                {
                    await PopupNavigation.Instance.PopAllAsync();

                    await Application.Current.MainPage.DisplayAlert("ERROR", _accountSettingsViewModel.ValidationErrors, "To Account Settings");

                    var applicationSettingPage = new ApplicationSettingsTabbedPage();
                    await Application.Current.MainPage.Navigation.PushAsync(applicationSettingPage);
                    // Waits 300 ms after pushing the tabbed page before switching it to the
                    // account settings tab.
                    await Task.Delay(300);
                    applicationSettingPage.ToAccountSettings();
                }
            }
            catch
            {
            }

            // Any exception inside the try is caught and ignored, so execution always reaches this
            // line and clears IsBusy.
            IsBusy = false;
        });

        public Command NeedToUpdateCommand => new Command(async () =>
        {
            if (!ShowPassword)
                return;

            // Unlike the verify path, this pops only the top popup, with animation.
            await PopupNavigation.Instance.PopAsync(true);

            var applicationSettingPage = new ApplicationSettingsTabbedPage();
            await Application.Current.MainPage.Navigation.PushAsync(applicationSettingPage);
            await Task.Delay(300);
            applicationSettingPage.ToAccountSettings();
        });
    }
}
