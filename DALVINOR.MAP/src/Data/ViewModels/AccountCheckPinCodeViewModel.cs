/*
 * Drives the PIN entry screen and the account wipe that goes with it. Digits arrive through
 * AddCharCommand, which appends to InputString. The InputString setter mirrors the value into
 * DisplayText and re-evaluates the command, so entry stops at four characters.
 * CheckEnteredPasscodeAsync encrypts the entered digits with the account's employee number and
 * stored salt, compares the result with the stored pin code, and reports failures through a
 * caller-supplied callback. ResetAccountAsync clears the account's local stores, files, settings,
 * cookies and scheduled notifications and returns the App flags to a logged-out state. Layout
 * values are fixed once in the constructor from the screen size and the saved pin pad size.
 */
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Repository_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Linq;
using DALVINOR.MAP.Logging;
using DALVINOR.MAP.Data.Models.HotelSurvey;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Infrastructure.Repositories;

namespace DALVINOR.MAP.Data.ViewModels
{
    /// <summary>
    /// Contains the Pin check properties.
    /// </summary>
    /// <seealso cref="ViewModelBase" />
    public class AccountCheckPinCodeViewModel : ViewModelBase
    {

        #region Private Dependencies
        readonly INotificationServices _notificationServices;
        readonly INotificationHelper _notificationHelper;
        readonly IFileHelper _fileHelper;
        readonly IWebHelper _webHelper;
        #endregion

        /// <summary>
        /// Re-entry guard for CheckEnteredPasscodeAsync; while it is set, further calls return
        /// false at once without touching the repository.
        /// </summary>
        bool _checkingPin;
        /// <summary>
        /// Holds the digits typed so far; through AddCharCommand it never grows past four
        /// characters, because the command's can-execute check blocks further input.
        /// </summary>
        string _inputString = string.Empty;
        string _displayText = string.Empty;
        bool _fingerprintIsEnabled;
        /// <summary>
        /// Gets or sets the display text.
        /// </summary>
        /// <value>
        /// The display text.
        /// </value>
        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                if (_displayText != value)
                {
                    _displayText = value;
                    OnPropertyChanged(nameof(DisplayText));
                }
            }
        }

        /// <summary>
        /// Gets or sets the input string.
        /// </summary>
        /// <value>
        /// The input string.
        /// </value>
        public string InputString
        {
            get
            {
                return _inputString;
            }
            protected set
            {
                if (_inputString != value)
                {
                    _inputString = value;
                    OnPropertyChanged(nameof(InputString));
                    // Mirroring keeps DisplayText in step with every change, including
                    // ClearEnteredPinCode, and the following ChangeCanExecute makes the keypad
                    // re-query its four-character limit after each change.
                    DisplayText = value;
                    ((Command)AddCharCommand).ChangeCanExecute();
                }
            }
        }

        public bool FingerprintIsEnabled
        {
            get
            {
                return _fingerprintIsEnabled;
            }
            set
            {
                if (_fingerprintIsEnabled != value)
                {
                    _fingerprintIsEnabled = value;
                    OnPropertyChanged(nameof(FingerprintIsEnabled));
                }
            }
        }

        /// <summary>
        /// The defaults equal the Large pin pad values; the constructor overwrites them before any
        /// binding reads the Thickness properties below.
        /// </summary>
        int _gridPadding = -15;
        int _buttonMargin = 15;
        int _maingridMargin = 50;
        int _buttonFontSize = 50;
        /// <summary>
        /// Each Thickness is built from the fields on every read; no change notification is needed
        /// because the fields are only assigned in the constructor.
        /// </summary>
        public Thickness ButtonMargin => new Thickness(_buttonMargin);

        public Thickness MainGridPadding => new Thickness(_gridPadding);
        public Thickness MainGridMargin => new Thickness(_maingridMargin);
        public Thickness DigitsStackLayoutMargin => new Thickness(_buttonMargin, 0, _buttonMargin, 20);

        public int ButtonFontSize => _buttonFontSize;

        #region Constructors
        /// <summary>
        /// The parameterless constructor resolves the helpers from DependencyService and creates a
        /// new NotificationServices.
        /// </summary>
        public AccountCheckPinCodeViewModel() : this(new NotificationServices(), DependencyService.Get<INotificationHelper>(), DependencyService.Get<IFileHelper>(), DependencyService.Get<IWebHelper>())
        {
        }

        public AccountCheckPinCodeViewModel(INotificationServices notificationServices, INotificationHelper notificationHelper, IFileHelper fileHelper, IWebHelper webHelper)
        {
            // Reads the saved pin pad size, falling back to PinPadSize.Large; it only selects the
            // button margin and grid padding in the switch below.
            string size = App.SettingsInstance.GetValueOrDefault(nameof(PinPadSize), PinPadSize.Large);
            var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
            double screenWith = 0;

            // Uses Width in portrait and Height otherwise, so the same screen edge drives sizing
            // in either orientation.
            if (DisplayHelper.IsPortrait(null))
            {
                screenWith = mainDisplayInfo.Width;

            }
            else
            {
                screenWith = mainDisplayInfo.Height;
            }

            // Smaller screens get tighter margins and smaller digits: a 1080-wide screen gets
            // margin 10 and font 30, a 1200-wide one gets margin 30 and font 40, and anything
            // above 1500 gets margin 50 and keeps font 50.
            if (screenWith <= 1500)
            {
                if (screenWith < 1100)
                {
                    _maingridMargin = 10;
                    _buttonFontSize = 30;
                }
                else if (screenWith >= 1100)
                {
                    _maingridMargin = 30;
                    _buttonFontSize = 40;
                }
            }
            else if (screenWith > 2000)
            {
                _maingridMargin = 50;
            }
            else
            {
                _maingridMargin = 50;
            }

            // Unrecognised values fall into default and get the Large values, 15 and -15.
            switch (size)
            {
                case "Small":
                    _buttonMargin = 5;
                    _gridPadding = 5;
                    break;
                case "Medium":
                    _buttonMargin = 10;
                    _gridPadding = 10;
                    break;
                case "Large":
                    _buttonMargin = 15;
                    _gridPadding = -15;
                    break;
                default:
                    _buttonMargin = 15;
                    _gridPadding = -15;
                    break;
            }

            _notificationServices = notificationServices;
            _notificationHelper = notificationHelper;
            _fileHelper = fileHelper;
            _webHelper = webHelper;
            DisplayText = string.Empty;
            // This works because _inputString already starts empty: the setter's change branch is
            // skipped, so the cast of AddCharCommand, which is not yet assigned here, is never
            // reached. A non-empty value here would reach that cast first.
            InputString = string.Empty;

            // Appends the pressed key, and can-execute is true only while fewer than four
            // characters are entered. For example, after "123" one more key gives "1234", and the
            // setter then disables the command.
            AddCharCommand = new Command<string>((key) =>
            {
                InputString += key;
            }, nothing => InputString.Length < 4);
        }

        #endregion Constructors

        public ICommand AddCharCommand { get; }


        /// <summary>
        /// Clears the entered Pin code.
        /// </summary>
        public void ClearEnteredPinCode()
        {
            // Goes through the setter, so DisplayText is cleared and the keypad is enabled again.
            InputString = string.Empty;
        }

        /// <summary>
        /// Resets the user account.
        /// </summary>
        public async Task ResetAccountAsync()
        {
            // Installations are unregistered with the stored registrations before those rows are
            // deleted, because the unregister call needs them. The token source cancels that
            // request after ConstantNetworkSettings.RequestTimeout.
            if (await App.AzureNotificationRegistrationRepo.AnyAsync())
            {
                IEnumerable<AzureNotificationRegistration> registrations = await App.AzureNotificationRegistrationRepo.AllAsync();

                await _notificationServices.UnregisterNotificationInstallAsync(registrations, null, new System.Threading.CancellationTokenSource(ConstantNetworkSettings.RequestTimeout).Token);
                await App.AzureNotificationRegistrationRepo.DeleteAllAsync();
            }

            // Account rows are removed through ExecuteSafeAsync, with this method's name passed
            // in.
            await App.GenericAccountRepo.ExecuteSafeAsync(async () =>
            {
                return await App.GenericAccountRepo.DeleteAllAsync();
            }, nameof(ResetAccountAsync));

            // Geolocation shutdown is best effort: any error is reported to App Center and the
            // reset continues.
            try
            {
                var locator = CrossGeolocator.Current;

                if (locator.IsListening)
                {
                    await locator.StopListeningAsync();
                }

                // Detaching the handler stops position updates from reaching ServiceHelpers once
                // the account is gone.
                locator.PositionChanged -= ServiceHelpers.Geolocator_PositionChanged;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            // Clears all settings; ShouldRegisterForNotifications is written back at the very end,
            // so it survives this wipe.
            App.SettingsInstance.RemoveAll();

            try
            {
                // Surveys are read here, before HotelTransAnsweredSurveyRepo is emptied further
                // down, because their ids are needed to cancel the scheduled "Hotel"
                // notifications.
                var hotelTransAnsweredSurveys = await App.HotelTransAnsweredSurveyRepo.AllAsync();
                List<HotelTransportAnsweredSurvey> surveys = hotelTransAnsweredSurveys;

                // On iOS the cancellations are queued on the main thread and the method carries on
                // without waiting for them; other platforms cancel inline.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        foreach (HotelTransportAnsweredSurvey survey in surveys)
                        {
                            _notificationHelper.CancelScheduledNotification("Hotel", survey.Id);
                        }
                    });
                }
                else
                {
                    foreach (HotelTransportAnsweredSurvey survey in surveys)
                    {
                        _notificationHelper.CancelScheduledNotification("Hotel", survey.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            await App.FlightDataRepo.DeleteAllAsync();

            try
            {
                // The logbook file is deleted only from inside the Exists callback, when it
                // reports true. A failed delete is tracked separately from a failed existence
                // check.
                _fileHelper.Exists("logbook.pdf", doesExist =>
                {
                    if (doesExist)
                    {
                        try
                        {
                            _fileHelper.DeleteFile("logbook.pdf", null, FileType.Logbook);
                        }
                        catch (Exception dex)
                        {
                            Crashes.TrackError(dex);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }


            // Each file table is handled the same way. Its rows are read first to get the file
            // names, and every file is deleted in its own try so one failure does not stop the
            // rest. Only then are the rows removed.
            var files = await App.FlightlineRepo.AllAsync();
            foreach (var file in files)
            {
                try
                {
                    _fileHelper.DeleteFile(file.Name, null, FileType.Flightline);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            await App.FlightlineRepo.DeleteAllAsync();

            var contractFiles = await App.ContractFileRepo.AllAsync();
            foreach (var file in contractFiles)
            {
                try
                {
                    _fileHelper.DeleteFile(file.FileName, null, FileType.ContractFile);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            await App.ContractFileRepo.DeleteAllAsync();

            var commuterFiles = await App.CommuterInfoFileRepo.AllAsync();
            foreach (var file in commuterFiles)
            {
                try
                {
                    _fileHelper.DeleteFile(file.Name, null, FileType.CommuterInfoFile);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }
            await App.CommuterInfoFileRepo.DeleteAllAsync();

            var integrationFiles = await App.SeniorityIntFileRepo.AllAsync();
            foreach (var file in integrationFiles)
            {
                try
                {
                    _fileHelper.DeleteFile(file.FileName, null, FileType.SeniorityIntegration);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }


            // The remaining stores are emptied or reset one after another. These awaits are not
            // wrapped, so an exception from any of them ends the reset at that point.
            await AccessTokenRepository.Instance.DeleteAllAsync();
            await App.ContactRepo.DeleteAllAsync();
            await App.SeniorityIntFileRepo.DeleteAllAsync();
            await App.GeneralSettingsRepo.ResetAsync();
            await App.NotificationPreferencesRepo.ResetAsync();
            await App.NotificationSettingsRepo.ResetAsync();
            await App.RemoteNotificationRepo.DeleteAllAsync();
            await App.AzureNotificationRegistrationRepo.DeleteAllAsync();
            await App.TrackingEventRepo.DeleteAllAsync();
            await App.HotelTransAnsweredSurveyRepo.DeleteAllAsync();
            await App.HotelTransSurveyQuestionsAndAnswersRepo.DeleteAllAsync();
            await App.HotelTransAnsweredDtoSurveyRepo.DeleteAllAsync();
            await App.HotelTransSurveyCanceledNotifRepo.DeleteAllAsync();
            await App.HotelTransFinishedSurveyRepo.DeleteAllAsync();
            await App.ProfileRepo.DeleteAllAsync();

            // Cookies, the cookie container and the service tokens are cleared, so no session from
            // the removed account is reused.
            _webHelper.DeleteAllCookies();
            App.ResetCookieContainer();
            await App.ResetServiceTokensAsync();

            // The App-wide flags return to a logged-out state with no account id (-1), and
            // notification registration is requested again.
            App.SkipPinCheck = false;
            App.AccountId = -1;
            App.LoggedIn = false;
            App.PinCodeCreated = false;
            App.AppResumed = true;
            App.SettingsInstance.AddOrUpdateValue("ShouldRegisterForNotifications", true);
        }

        /// <summary>
        /// Checks the entered passcode against the one previously saved.
        /// </summary>
        /// <param name="onFailedPinCheck">Action: Called if check fails</param>
        /// <returns></returns>
        public async Task<bool> CheckEnteredPasscodeAsync(Action<string> onFailedPinCheck)
        {
            // A second call while a check is running returns false without calling
            // onFailedPinCheck.
            if (_checkingPin)
            {
                return false;
            }

            _checkingPin = true;
            Account account = await App.GenericAccountRepo.GetAsync(App.AccountId);

            // Without an employee number or salt the stored pin cannot be reproduced, so the check
            // fails with a message.
            if (string.IsNullOrEmpty(account?.EmployeeNumber) || account.PinCodeSalt == null)
            {
                onFailedPinCheck("Your account information appears to be incomplete. Please try restarting the app. Contact the IT Help Desk if the problem persists.");
                return false;
            }

            // Uses the backing field, which holds the same value as InputString. Encrypting with
            // the employee number and stored salt makes the result comparable with
            // account.PinCode.
            var encryptedPin = CryptoHelper.EncryptProp(_inputString, account.EmployeeNumber, account.PinCodeSalt);

            if (string.IsNullOrEmpty(encryptedPin?.Property))
            {
                onFailedPinCheck("Verifying the entered pin code failed. Please try restarting the app. Contact the IT Help Desk if the problem persists.");
                return false;
            }

            // Equal encrypted values mean the entered digits match the saved pin.
            if ((encryptedPin.Property ?? string.Empty) == account.PinCode)
            {
                return true;
            }

            // On a mismatch the guard is released and the digits are cleared, so the user can try
            // again.
            _checkingPin = false;
            ClearEnteredPinCode();
            onFailedPinCheck("The Pin Code you entered is incorrect.");
            return false;
        }
    }
}
