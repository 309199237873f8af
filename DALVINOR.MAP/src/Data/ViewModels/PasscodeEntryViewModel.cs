/*
 * Drives a four-digit passcode keypad: each key press appends a digit, and the fourth digit
 * triggers a check against the account's stored encrypted PIN. A correct code broadcasts
 * "PasscodeOk" and closes the passcode modal, while a wrong one clears the entry and counts an
 * attempt. The fifth attempt locks the keypad for a countdown, and its start time is saved in the
 * notification preferences so a new instance resumes the remaining time.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Data.Models.Inbox;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Pages;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class PasscodeEntryViewModel : ObservableObject
    {
        private readonly StringBuilder _passCode = new StringBuilder();
        private int _keyCount;
        private int _attemptCount;
        private int _lockdownTime;
        private bool _checkingPin;

        public Command<string> KeypadButtonCommand { get; }

        public PasscodeEntryViewModel()
        {
            // The can-execute test reads IsKeypadLocked, so the keypad is disabled while
            // AttemptCount exceeds four; the AttemptCount setter makes the command re-query it.
            KeypadButtonCommand = new Command<string>(OnKeypadButton, x => !IsKeypadLocked);
            //check the time diff
            var preferences = App.NotificationPreferencesRepo.Get();
            // If the stored start was 20 seconds ago, 59 - 20 = 39 > 4, so the countdown resumes
            // from 39; at 56 seconds ago only 3 remain and no lockdown starts.
            var time = 59 - (DateTime.Now - preferences.LockdownStartTime).TotalSeconds;
            
            if (time > 4)
            {
                AttemptCount = 5;
                // KeypadLockdown adds one more attempt, taking the count to 6, which keeps the
                // keypad locked until the countdown ends and the count is reset to 0.
                KeypadLockdown((int) time);
            }
        }
        public bool IsKeypadLocked => AttemptCount > 4;

        public int KeyCount
        {
            get => _keyCount;
            set => SetProperty(ref _keyCount, value);
        }
        public int AttemptCount
        {
            get => _attemptCount;
            set
            {
                SetProperty(ref _attemptCount, value);
                OnPropertyChanged("IsAttempCountVisible");
                OnPropertyChanged("IsKeypadLocked");
                KeypadButtonCommand.ChangeCanExecute();
            }
        }

        public int LockdownTime
        {
            get => _lockdownTime;
            set => SetProperty(ref _lockdownTime, value);
        }

        public bool IsAttempCountVisible => AttemptCount > 0;

        private async void OnKeypadButton(string digitKey)
        {
            // Add to the stringBuilder, passcode
            _passCode.Append(digitKey);
            KeyCount++;

            if (_passCode.Length == 4)
            {
                await Task.Delay(300);

                var isCorrect = await CheckPasscodeAsync(_passCode.ToString());

                if (isCorrect)
                {
                    MessagingCenter.Send(this, "PasscodeOk");

                    // Pops the top modal only when the current page of the last modal
                    // NavigationPage is a PasscodeEntryPage.
                    if (((NavigationPage)Application.Current.MainPage.Navigation.ModalStack.LastOrDefault()).CurrentPage.GetType().Equals(typeof(PasscodeEntryPage)))
                        await Application.Current.MainPage.Navigation.PopModalAsync();
                }
                else
                {
                    // Each wrong passcode clears the entry and counts one attempt; only the fifth
                    // in a row starts the 59-second countdown, whose start time is stored so that
                    // a reopen resumes it.
                    KeypadLockdown(59);
                    if (IsKeypadLocked)
                        UpdatNotificationPreferences();

                }   
            }
        }

        private async void KeypadLockdown(int lockdownTime)
        {
            _passCode.Clear();
            KeyCount = 0;

            // A zero argument still gives a 59-second lockdown.
            LockdownTime = lockdownTime == 0 ? 59 : lockdownTime; // Seconds in lockdown
            // The increment runs before the first await, so a caller that does not await this
            // async void method already sees the new IsKeypadLocked value when it returns.
            AttemptCount++;
            if (IsKeypadLocked)
            {
                while (LockdownTime > 0)
                {
                    await Task.Delay(1000);
                    LockdownTime -= 1;
                }
                AttemptCount = 0;
            }
        }

        private async void UpdatNotificationPreferences()
        {
            await App.NotificationPreferencesRepo.UpdateAsync(Preferences =>
            {
                Preferences.LockdownStartTime = DateTime.Now;
            });
        }

        //cancel passcodeentry command
        public Command CancelCommand => new Command(async () =>
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        });


        public Command BackspaceCommand => new Command(() =>
        {
            if (_passCode.Length > 0)
            {
                _passCode.Length -= 1;
                // The net effect of these two lines is one fewer key, e.g. a count of 3 becomes 2,
                // matching the removed digit.
                KeyCount -= 2;
                KeyCount++;
            }
        });

        public async Task<bool> CheckPasscodeAsync(string passcode)
        {
            // While _checkingPin is set, any further check returns false without reading the
            // account.
            if (_checkingPin)
            {
                return false;
            }

            _checkingPin = true;

            var account = await App.GenericAccountRepo.GetAsync(App.AccountId);
            if (string.IsNullOrEmpty(account?.EmployeeNumber) || account.PinCodeSalt == null)
            {
                return false;
            }

            // The entered code is encrypted with the employee number and stored salt, and the
            // resulting Property must equal the stored PinCode; a missing account, employee number
            // or salt yields false.
            EncryptedResult encResult = CryptoHelper.EncryptProp(passcode, account.EmployeeNumber, account.PinCodeSalt);
            if (string.IsNullOrEmpty(encResult?.Property))
            {
                return false;
            }

            if ((encResult.Property ?? string.Empty) == account.PinCode)
            {
                return true;
            }

            _checkingPin = false;

            return false;
        }
    }
}
