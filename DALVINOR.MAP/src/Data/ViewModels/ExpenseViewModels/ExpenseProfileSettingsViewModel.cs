using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DALVINOR.MAP.Data.ViewModels.ExpenseViewModels
{
    /// <summary>
    /// The member's expense profile (name, address, e-mail) as stored in ExpenseProfileRepo, and
    /// the member's user info from the member services.
    /// </summary>
    public class ExpenseProfileSettingsViewModel : ViewModelExpenseBase
    {
        private readonly IDynamicService _dynamicService;
        private ExpenseProfile _profile;
        private ExpenseProfile _newProfile;
        private string _firstName, _middleInitial, _lastName, _address, _city, _state, _zipCode, _email;

        public ExpenseProfileSettingsViewModel() : this(new DynamicService(), new AlertService()) { }

        public ExpenseProfileSettingsViewModel(IDynamicService dynamicService, IAlertService alertService) : base(alertService)
        {
            _dynamicService = dynamicService;
        }

        public string FirstName { get => _firstName; set { _firstName = value; OnPropertyChanged(); } }
        public string MiddleInitial { get => _middleInitial; set { _middleInitial = value; OnPropertyChanged(); } }
        public string LastName { get => _lastName; set { _lastName = value; OnPropertyChanged(); } }
        public string Address { get => _address; set { _address = value; OnPropertyChanged(); } }
        public string City { get => _city; set { _city = value; OnPropertyChanged(); } }
        public string State { get => _state; set { _state = value; OnPropertyChanged(); } }
        public string ZipCode { get => _zipCode; set { _zipCode = value; OnPropertyChanged(); } }
        public string Email { get => _email; set { _email = value; OnPropertyChanged(); } }

        public bool IsInProgress { get; private set; }
        public string ValidationErrors { get; protected set; }
        public string ServiceErrors { get; private set; }

        /// <summary>
        /// Checks the fields; ValidationErrors lists what is missing.
        /// </summary>
        public bool CanSaveExpenseProfileSettings => Validate(new List<string>());

        protected bool Validate(List<string> errors)
        {
            AddIfBlank(errors, FirstName, "First Name");
            AddIfBlank(errors, LastName, "Last Name");
            AddIfBlank(errors, Address, "Address");
            AddIfBlank(errors, City, "City");
            AddIfBlank(errors, State, "State");
            if (string.IsNullOrWhiteSpace(ZipCode) || ZipCode.Trim().Length < 5)
                errors.Add("Zip Code must have at least 5 characters.");
            if (string.IsNullOrWhiteSpace(Email) || !Email.Contains("@"))
                errors.Add("Email must be a valid email address.");

            ValidationErrors = string.Join("\n", errors);
            return errors.Count == 0;
        }

        private static void AddIfBlank(List<string> errors, string value, string name)
        {
            if (string.IsNullOrWhiteSpace(value))
                errors.Add($"{name} is required.");
        }

        /// <summary>
        /// Fills the fields from the stored profile.
        /// </summary>
        public async Task GetExpenseProfileSettingsAsync()
        {
            IsInProgress = true;
            _profile = (await App.ExpenseProfileRepo.AllAsync()).FirstOrDefault();
            if (_profile != null)
            {
                App.ExpenseProfileId = _profile.Id;
                Fill(_profile);
            }
            IsInProgress = false;
        }

        protected virtual void Fill(ExpenseProfile profile)
        {
            FirstName = profile.FirstName;
            MiddleInitial = profile.MiddleInitial;
            LastName = profile.LastName;
            Address = profile.Address;
            City = profile.City;
            State = profile.State;
            ZipCode = profile.ZipCode;
            Email = profile.EmailAddress;
        }

        /// <summary>
        /// Asks the member services for the member's user info and keeps it in App.CachedUserProfile;
        /// ServiceErrors says why when it could not be had.
        /// </summary>
        public async Task<bool> GetUserInfoAsync()
        {
            var result = await _dynamicService.GetDynamicItemAsync(ServiceResult.DynamicEnum.UserInfo, new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
            if (!result.Result)
            {
                ServiceErrors = result.ValidationErrors;
                return false;
            }

            if (string.IsNullOrEmpty(result.JsonResponse))
            {
                ServiceErrors = "The retrieved user info appears to be empty.";
                return false;
            }

            App.CachedUserProfile = JsonConvert.DeserializeObject<UserProfile>(result.JsonResponse);
            _newProfile = ExpenseProfile.TransformExpenseProfileUserInfo(App.CachedUserProfile, _profile);
            return true;
        }

        /// <summary>
        /// The member's user info (roles included), fetched once and then kept.
        /// </summary>
        public async Task<UserProfile> GetExpenseProfileUserInfoAsync()
        {
            if (App.CachedUserProfile == null && App.IsConnected)
            {
                await GetUserInfoAsync();
            }
            return App.CachedUserProfile;
        }

        /// <summary>
        /// True when the user info gives the same name, address and e-mail as the fields show.
        /// </summary>
        public bool CompareNewProfilesInfo()
        {
            return _newProfile == null
                || (_newProfile.FirstName == FirstName && _newProfile.MiddleInitial == MiddleInitial && _newProfile.LastName == LastName
                    && _newProfile.Address == Address && _newProfile.City == City && _newProfile.State == State
                    && _newProfile.ZipCode == ZipCode && _newProfile.EmailAddress == Email);
        }

        /// <summary>
        /// Takes the user info's name, address and e-mail and stores them.
        /// </summary>
        public async Task ApplyNewPropertiesAsync()
        {
            if (_newProfile == null)
                return;
            Fill(_newProfile);
            await SaveExpenseProfileSettingsAsync();
        }

        public async Task SaveExpenseProfileSettingsAsync()
        {
            var profile = _profile ?? new ExpenseProfile { BidStatus = _newProfile?.BidStatus ?? App.CachedUserProfile?.BidStatus ?? "///" };
            // A changed address goes to the expense services with the next claim.
            profile.NewAddress = profile.NewAddress || profile.Address != Address || profile.City != City || profile.State != State || profile.ZipCode != ZipCode;
            profile.FirstName = FirstName;
            profile.MiddleInitial = MiddleInitial;
            profile.LastName = LastName;
            profile.Address = Address;
            profile.City = City;
            profile.State = State;
            profile.ZipCode = ZipCode;
            profile.EmailAddress = Email;

            await App.ExpenseProfileRepo.ExecuteSafeAsync(async () =>
                profile.Id > 0 ? await App.ExpenseProfileRepo.UpdateAsync(profile) : await App.ExpenseProfileRepo.InsertAsync(profile), nameof(SaveExpenseProfileSettingsAsync));

            _profile = profile;
            App.ExpenseProfileId = profile.Id;
        }
    }
}
