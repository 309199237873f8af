/*
 * Backs the account settings screen, which holds the employee number, the DALVINOR, DEC and RES
 * passwords and the pin code. GetAccountInfoAsync loads the current account into the editable
 * properties, and CanSaveAccountSettings checks the local input. ValidateLoginInfoAsync checks the
 * passwords with the auth service, and SaveAccountAsync writes an updated Account and clears
 * cookies and service tokens. IsDalvinorAccountValid, IsSabreAccountValid and IsResAccountValid
 * each hold a per-credential state: 0 after a password change or when not checked, 1 while a check
 * is pending, 2 on failure and 3 on success.
 */
using DALVINOR.MAP.Infrastructure.Services;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Microsoft.AppCenter.Crashes;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Logging;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Contains account settings properties.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class AccountSettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// The account
        /// </summary>
        public Models.Account Account;

        string _dalvinorPassword;
        string _decPassword;
        string _resPassword;
        bool _pinCodeTimeout;
        string _appVersion;
        bool _hasResAccount;
        int _isDalvinorAccountValid;
        int _isSabreAccountValid;
        int _isResAccountValid;

        #region Private Dependencies
        readonly IWebHelper _webHelper;
        readonly IAuthServices _authService;
        readonly ILogger _logger;
        #endregion


        /// <summary>
        /// Gets or sets the employee number.
        /// </summary>
        /// <value>
        /// The employee number.
        /// </value>
        public string EmployeeNumber { get; set; }

        /// <summary>
        /// Gets or sets the dalvinor password.
        /// </summary>
        /// <value>
        /// The dalvinor password.
        /// </value>
        public string DalvinorPassword
        {
            get
            {
                return _dalvinorPassword;
            }
            // Any edit resets the DALVINOR state to 0, so an earlier result is not shown for the
            // new value; the password itself raises no change notification.
            set
            {
                IsDalvinorAccountValid = 0;
                _dalvinorPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets the dec password.
        /// </summary>
        /// <value>
        /// The dec password.
        /// </value>
        public string DecPassword
        {
            get
            {
                return _decPassword;
            }
            // Editing the DEC password resets IsSabreAccountValid to 0, in the same way as the
            // DALVINOR password.
            set
            {
                IsSabreAccountValid = 0;
                _decPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets the res password.
        /// </summary>
        /// <value>
        /// The res password.
        /// </value>
        public string ResPassword
        {
            get
            {
                return _resPassword;
            }
            // Editing the RES password resets IsResAccountValid to 0.
            set
            {
                IsResAccountValid = 0;
                _resPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets the pin code.
        /// </summary>
        /// <value>
        /// The pin code.
        /// </value>
        public string PinCode { get; set; }

        public string ConfirmPinCode { get; set; }
        public bool PinCodeTimeout
        {
            get
            {
                return _pinCodeTimeout;
            }
            set
            {
                if (_pinCodeTimeout != value)
                {
                    _pinCodeTimeout = value;
                    OnPropertyChanged(nameof(PinCodeTimeout));
                }
            }
        }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        /// <value>
        /// The application version.
        /// </value>
        public string AppVersion
        {
            get
            {
                return _appVersion;
            }
            set
            {
                if (_appVersion != value)
                {
                    _appVersion = value;
                    OnPropertyChanged(nameof(AppVersion));
                }
            }
        }

        /// <summary>
        /// Gets the validation errors.
        /// </summary>
        /// <value>
        /// The validation errors.
        /// </value>
        public string ValidationErrors { get; private set; }

        /// <summary>
        /// Reading this getter has side effects: it sets IsDalvinorAccountValid to 1, or to 2 when
        /// the password is empty, and rebuilds ValidationErrors. For an empty EmployeeNumber and
        /// PinCode "12345", the text holds the employee-number and four-character messages on
        /// separate lines.
        /// </summary>
        public bool CanSaveAccountSettings
        {
            get
            {
                IsDalvinorAccountValid = 1;
                ValidationErrors = string.Empty;

                if (string.IsNullOrEmpty(EmployeeNumber))
                {
                    ValidationErrors = $"Please enter your Employee Number.";
                }

                if (string.IsNullOrEmpty(DalvinorPassword))
                {
                    IsDalvinorAccountValid = 2;
                    ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Please enter your DALVINOR Password.";
                }

                if (string.IsNullOrEmpty(PinCode))
                {
                    ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Please enter a new pin code.";
                }
                else
                {
                    if (!int.TryParse(PinCode, out int _))
                    {
                        ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Your pin code must be numbers only.";
                    }

                    if (PinCode.Length != 4)
                    {
                        ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Your new pin code must be 4 characters long.";
                    }
                }

                if (string.IsNullOrEmpty(ConfirmPinCode))
                {
                    ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Please confirm your new pin code.";
                }

                // The pin comparison runs only when no other error was found, and its message then
                // stands alone.
                if (string.IsNullOrEmpty(ValidationErrors) && string.Compare(PinCode, ConfirmPinCode, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    ValidationErrors = $"Your new pin code inputs do not match.";
                }

                return string.IsNullOrEmpty(ValidationErrors);
            }
        }

        /// <summary>
        /// Together with ResPassword, this decides whether RES is marked pending at the start of
        /// ValidateLoginInfoAsync.
        /// </summary>
        public bool HasResAccount
        {
            get
            {
                return _hasResAccount;
            }
            set
            {
                if (_hasResAccount != value)
                {
                    _hasResAccount = value;
                    OnPropertyChanged(nameof(HasResAccount));
                }
            }
        }

        public int IsDalvinorAccountValid
        {
            get
            {
                return _isDalvinorAccountValid;
            }
            set
            {
                if (_isDalvinorAccountValid != value)
                {
                    _isDalvinorAccountValid = value;
                    OnPropertyChanged(nameof(IsDalvinorAccountValid));
                }
            }
        }

        public int IsSabreAccountValid
        {
            get
            {
                return _isSabreAccountValid;
            }
            set
            {
                if (_isSabreAccountValid != value)
                {
                    _isSabreAccountValid = value;
                    OnPropertyChanged(nameof(IsSabreAccountValid));
                }
            }
        }

        public int IsResAccountValid
        {
            get
            {
                return _isResAccountValid;
            }
            set
            {
                if (_isResAccountValid != value)
                {
                    _isResAccountValid = value;
                    OnPropertyChanged(nameof(IsResAccountValid));
                }
            }
        }

        /// <summary>
        /// A new Command is created on every read of this property.
        /// </summary>
        public Command AddResAccountCommand => new Command(ShowAddResAccountAlert);

        /// <summary>
        /// Initializes a new instance of the <see cref="AccountSettingsViewModel"/> class.
        /// </summary>
        public AccountSettingsViewModel()
            : this(DependencyService.Get<INativeHelper>(),
                  DependencyService.Get<IWebHelper>(),
                  new AuthServices(),
                  Logger.Instance)
        {
        }

        #region Constructors

        /// <summary>
        /// The dependencies are stored before the build number is read; if the native helper
        /// throws, the error is reported and AppVersion stays unset.
        /// </summary>
        public AccountSettingsViewModel(INativeHelper nativeHelper, IWebHelper webHelper, IAuthServices authService, ILogger logger)
        {
            _webHelper = webHelper;
            _authService = authService;
            _logger = logger;

            try
            {
                string build = nativeHelper.GetBuildNumber();
                // Strips "Beta ", so build "Beta 123" shows as "Version: Pilot GA 123 "; an empty
                // build gives an empty string.
                AppVersion = string.IsNullOrEmpty(build) ? string.Empty : $"Version: Pilot GA {build.Replace("Beta ", string.Empty)} ";
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        #endregion Constructors

        /// <summary>
        /// Gets the account information.
        /// </summary>
        public async Task GetAccountInfoAsync()
        {
            Account = await App.AccountRepo.GetAsync(App.AccountId);

            // The passwords are assigned through their setters, which resets every credential
            // state to 0. ConfirmPinCode is filled with the stored pin, so CanSaveAccountSettings
            // sees matching inputs.
            EmployeeNumber = Account.EmployeeNumber;
            DalvinorPassword = Account.DalvinorPassword;
            DecPassword = Account.DecPassword;
            ResPassword = Account.ResPassword;
            PinCode = Account.PinCode;
            ConfirmPinCode = Account.PinCode;
            PinCodeTimeout = Account.EnablePinCodeDelay;
        }

        /// <summary>
        /// Saves the account.
        /// </summary>
        public async Task SaveAccountAsync()
        {
            // Existing cookies and service tokens are dropped before the credentials change, and
            // notification registration is requested again.
            _webHelper.DeleteAllCookies();
            App.ResetCookieContainer();
            await App.ResetServiceTokensAsync();
            App.SettingsInstance.AddOrUpdateValue("ShouldRegisterForNotifications", true);

            // Builds a fresh Account from the edited properties, keyed by the current account id.
            Models.Account updatedAccount = new Models.Account
            {
                Id = App.AccountId,
                EmployeeNumber = EmployeeNumber,
                DalvinorPassword = DalvinorPassword,
                DecPassword = DecPassword,
                ResPassword = ResPassword,
                PinCode = PinCode,
                EnablePinCodeDelay = _pinCodeTimeout
            };

            await App.AccountRepo.UpdateAsync(updatedAccount);
            // Reloads Account so the field reflects what the repository now holds.
            Account = await App.AccountRepo.GetAsync(App.AccountId);
            await DiagnosticHelper.SetUserIdToLog(true);
        }

        /// <summary>
        /// Validates the login information.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> ValidateLoginInfoAsync()
        {
            // One token source with ConstantNetworkSettings.RequestTimeout covers all three
            // service calls, so their combined time is bounded by that timeout.
            using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
            {
                _logger.Debug(() => { return "Validating user credentials..."; });

                bool isValid = false;

                // Credentials that will be checked are marked 1 up front: DEC when its password is
                // set, and RES when its password is set or HasResAccount is true.
                this.IsSabreAccountValid = this.DecPassword.IsNullOrEmpty() ? 0 : 1;
                this.IsResAccountValid = !this.HasResAccount && this.ResPassword.IsNullOrEmpty() ? 0 : 1;

                try
                {
                    // DALVINOR is always checked first. An empty error string means valid (3);
                    // otherwise the text becomes ValidationErrors and the method returns false.
                    string validationErrors = await _authService.IsDalvinorAccountValidAsync(cts.Token, this.EmployeeNumber, this.DalvinorPassword);
                    isValid = string.IsNullOrEmpty(validationErrors);
                    this.IsDalvinorAccountValid = isValid ? 3 : 2;

                    if (!isValid)
                    {
                        this.ValidationErrors = validationErrors;
                        return false;
                    }

                    // DEC and RES are checked only when their passwords are set, each stopping at
                    // the first failure, and set to 0 when skipped.
                    if (this.DecPassword.IsNotNullOrEmpty())
                    {
                        validationErrors = await _authService.IsSabreAccountValidAsync(cts.Token, this.EmployeeNumber, this.DalvinorPassword, this.DecPassword);
                        isValid = string.IsNullOrEmpty(validationErrors);
                        this.IsSabreAccountValid = isValid ? 3 : 2;

                        if (!isValid)
                        {
                            this.ValidationErrors = validationErrors;
                            return false;
                        }
                    }
                    else
                    {
                        this.IsSabreAccountValid = 0;
                    }

                    if (this.ResPassword.IsNotNullOrEmpty())
                    {
                        validationErrors = await _authService.IsResAccountValidAsync(cts.Token, this.EmployeeNumber, this.DalvinorPassword, this.ResPassword);
                        isValid = string.IsNullOrEmpty(validationErrors);
                        this.IsResAccountValid = isValid ? 3 : 2;

                        if (!isValid)
                        {
                            this.ValidationErrors = validationErrors;
                            return false;
                        }
                    }
                    else
                    {
                        this.IsResAccountValid = 0;
                    }

                    return isValid;
                }
                finally
                {
                    // Any state still at 1 here was never checked, because of an early return or
                    // an exception, and drops back to 0. For example, a DALVINOR failure leaves a
                    // pending DEC state, which becomes 0.
                    _logger.Debug(() => { return $"User credentials validated: {isValid}"; });

                    if (this.IsResAccountValid == 1)
                    {
                        this.IsResAccountValid = 0;
                    }

                    if (this.IsSabreAccountValid == 1)
                    {
                        this.IsSabreAccountValid = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Sets HasResAccount only when the user picks Add; Cancel leaves it unchanged.
        /// </summary>
        private async void ShowAddResAccountAlert()
        {
            if (await Application.Current.MainPage.DisplayAlert("Attention", "Make sure you have access to a RES account before continuing. \n\n Do you want to add your RES account now?", "Add", "Cancel"))
            {
                HasResAccount = true;
            }
        }
    }
}
