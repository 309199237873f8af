/*
 * Backs the PIN creation screen. CanSavePin validates PinCode and ConfirmPinCode and fills
 * ValidationErrors. SavePinCodeAsync encrypts the pin with the account's employee number and
 * stores the encrypted value, its salt and the timeout choice on the current account.
 */
using DALVINOR.MAP.Helpers;
using System;
using System.Threading.Tasks;


namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Contains pin code creation properties.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class AccountCreatePinCodeViewModel : ViewModelBase
    {
        bool _pinCodeTimeout;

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
        public string ValidationErrors { get; private set; }
        /// <summary>
        /// Each read rebuilds ValidationErrors, joining messages with newlines. For PinCode "12a"
        /// and an empty ConfirmPinCode it lists the numbers-only, four-characters and confirm
        /// messages. The mismatch test runs only when no other error exists, and its message then
        /// stands alone.
        /// </summary>
        public bool CanSavePin
        {
            get
            {
                ValidationErrors = string.Empty;

                if (string.IsNullOrEmpty(PinCode))
                {
                    ValidationErrors = $"Please enter a new pin code.";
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

                if (string.IsNullOrEmpty(ValidationErrors) && string.Compare(PinCode, ConfirmPinCode, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    ValidationErrors = $"Your new pin code inputs do not match.";
                }

                return string.IsNullOrEmpty(ValidationErrors);
            }
        }

        #region Constructors

        public AccountCreatePinCodeViewModel()
        {
            PinCode = string.Empty;
            ConfirmPinCode = string.Empty;
        }

        #endregion Constructors

        /// <summary>
        /// Saves the new Pin code.
        /// </summary>
        public async Task SavePinCodeAsync()
        {
            var account = await App.GenericAccountRepo.GetAsync(App.AccountId);

            // No salt is passed in, and the salt returned with the encrypted pin is stored so that
            // AccountCheckPinCodeViewModel can encrypt later input the same way.
            var encryptedPin = CryptoHelper.EncryptProp(PinCode, account.EmployeeNumber, null);
            account.PinCode = encryptedPin.Property;
            account.PinCodeSalt = encryptedPin.Salt;
            // The timeout choice is saved on the account as EnablePinCodeDelay.
            account.EnablePinCodeDelay = _pinCodeTimeout;

            await App.GenericAccountRepo.UpdateAsync(account);
        }

        /// <summary>
        /// True when at least one profile row exists locally.
        /// </summary>
        public async Task<bool> HasCreatedProfileAsync()
        {
            return (await App.ProfileRepo.AllAsync()).Count > 0;
        }
    }
}
