using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Pages;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// The first sign-in: employee number and DALVINOR password (required) and DEC password
    /// (optional), checked with the union's services before the account is stored. The validity
    /// properties follow AccountSettingsViewModel: 0 unchecked, 1 checking, 2 invalid, 3 valid.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class AccountSetupViewModel : ViewModelBase
    {
        string _dalvinorPassword;
        string _decPassword;
        int _isDalvinorAccountValid;
        int _isSabreAccountValid;

        readonly IAuthServices _authService;

        public AccountSetupViewModel() : this(new AuthServices())
        {
        }

        public AccountSetupViewModel(IAuthServices authService)
        {
            _authService = authService;
        }

        public string EmployeeNumber { get; set; }

        /// <summary>
        /// The version row, built as AccountSettingsViewModel builds it; its tap shows the release notes.
        /// </summary>
        public string AppVersion
        {
            get
            {
                string build = DependencyService.Get<INativeHelper>().GetBuildNumber();
                return string.IsNullOrEmpty(build) ? string.Empty : $"Version: Pilot GA {build.Replace("Beta ", string.Empty)} ";
            }
        }

        public bool IsBetaLabelVisible => false;
        public string BetaLabelText => string.Empty;

        public Command OnVersionInfo => new Command(async () => await Application.Current.MainPage.Navigation.PushAsync(new VersionInformation()));

        public string DalvinorPassword
        {
            get => _dalvinorPassword;
            set
            {
                IsDalvinorAccountValid = 0;
                _dalvinorPassword = value;
            }
        }

        public string DecPassword
        {
            get => _decPassword;
            set
            {
                IsSabreAccountValid = 0;
                _decPassword = value;
            }
        }

        public int IsDalvinorAccountValid
        {
            get => _isDalvinorAccountValid;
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
            get => _isSabreAccountValid;
            set
            {
                if (_isSabreAccountValid != value)
                {
                    _isSabreAccountValid = value;
                    OnPropertyChanged(nameof(IsSabreAccountValid));
                }
            }
        }

        public string ValidationErrors { get; private set; }

        public bool CanLogin
        {
            get
            {
                ValidationErrors = string.Empty;

                if (string.IsNullOrEmpty(EmployeeNumber))
                {
                    ValidationErrors = "Please enter your Employee Number.";
                }

                if (string.IsNullOrEmpty(DalvinorPassword))
                {
                    IsDalvinorAccountValid = 2;
                    ValidationErrors = $"{(string.IsNullOrEmpty(ValidationErrors) ? string.Empty : ValidationErrors + "\n")}Please enter your DALVINOR Password.";
                }

                return string.IsNullOrEmpty(ValidationErrors);
            }
        }

        public Command HowToSetupResAccountCommand => new Command(async () =>
            await Application.Current.MainPage.DisplayAlert("INFO", "A RES account is added after the setup, in Settings > Account.", "OK"));

        /// <summary>
        /// Checks the DALVINOR credentials, then the DEC password if one was entered; the first
        /// failure's message goes to ValidationErrors.
        /// </summary>
        public async Task<bool> ValidateLoginInfoAsync()
        {
            using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
            {
                IsDalvinorAccountValid = 1;
                IsSabreAccountValid = DecPassword.IsNullOrEmpty() ? 0 : 1;

                string validationErrors = await _authService.IsDalvinorAccountValidAsync(cts.Token, EmployeeNumber, DalvinorPassword);
                IsDalvinorAccountValid = string.IsNullOrEmpty(validationErrors) ? 3 : 2;

                if (string.IsNullOrEmpty(validationErrors) && DecPassword.IsNotNullOrEmpty())
                {
                    validationErrors = await _authService.IsSabreAccountValidAsync(cts.Token, EmployeeNumber, DalvinorPassword, DecPassword);
                    IsSabreAccountValid = string.IsNullOrEmpty(validationErrors) ? 3 : 2;
                }

                ValidationErrors = validationErrors;
                return string.IsNullOrEmpty(validationErrors);
            }
        }

        /// <summary>
        /// Stores the credentials as the app's one account (replacing an incomplete one) and makes
        /// it the current account.
        /// </summary>
        public async Task SaveLoginAsync()
        {
            var account = (await App.AccountRepo.AllAsync()).FirstOrDefault() ?? new Account();
            account.EmployeeNumber = EmployeeNumber;
            account.DalvinorPassword = DalvinorPassword;
            account.DecPassword = DecPassword;

            if (account.Id == 0)
            {
                await App.AccountRepo.InsertAsync(account);
            }
            else
            {
                await App.AccountRepo.UpdateAsync(account);
            }

            App.AccountId = (await App.AccountRepo.GetAsync(a => a.EmployeeNumber == EmployeeNumber)).Id;
            App.SettingsInstance.AddOrUpdateValue("ShouldRegisterForNotifications", true);
        }
    }
}
