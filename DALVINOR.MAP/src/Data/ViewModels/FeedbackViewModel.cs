/*
 * Backs a feedback form where the user picks either a problem or a suggestion type, writes a
 * description and submits it to a feedback service. The type buttons set FeedbackType, and that
 * setter raises change notices for the computed button colors and the prompt flag. The same
 * buttons also enable and restyle the editor. The send command validates the input, appends any
 * extra text given at construction, builds a FeedbackRequest with client and platform details, and
 * awaits the service under a timeout. A private busy flag, re-checked through RefreshCanExecutes,
 * disables the type and send buttons while a send is in progress.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using DALVINOR.MAP.Data.Models;
using DALVINOR.MAP.Infrastructure.Services;
using DALVINOR.MAP.Interfaces.Renderer_Interfaces;
using DALVINOR.MAP.Interfaces.Service_Interfaces;
using DALVINOR.MAP.Pages;
using DALVINOR.MAP.RegistrationServices.Client;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DALVINOR.MAP.Data.ViewModels
{
    public class FeedbackViewModel : ViewModelBase
    {
        private readonly INativeHelper _nativeHelper;
        private readonly IFeedbackServices _feedbackServices;
        /// <summary>
        /// Not bound to the view; only the canExecute delegates read it, so every change must be
        /// followed by RefreshCanExecutes or the buttons keep their old enabled state.
        /// </summary>
        private bool _isBusy;
        private bool _editorIsEnabled;
        private FeedbackType _feedbackType;
        private string _editorHeadline;
        private string _editorPlaceholder;
        private string _feedbackText;
        /// <summary>
        /// Starts grey while no type is chosen; both type buttons switch it to white together with
        /// enabling the editor.
        /// </summary>
        private Color _editorColor = Color.LightGray;
        private bool _isRunning;
        /// <summary>
        /// These three are set only by the convenience constructor; with the injecting constructor
        /// they stay null, so no text is appended and Category and SubCategory are sent as null.
        /// </summary>
        private readonly string _additionalText;
        private readonly string _category;
        private readonly string _subCategory;
        public Command SendFeedbackCommand { get; private set; }
        public Command ProblembButtonCommand { get; private set; }
        public Command SuggestionButtonCommand { get; private set; }
        public Command SoundoffButtonCommand { get; private set; }

        // Ctor with IOC
        public FeedbackViewModel(string AdditionalText, string category = null, string subCategory = null) : this(DependencyService.Get<INativeHelper>(), new FeedbackServices())
        {
             _additionalText = AdditionalText;
            _category = category;
            _subCategory = subCategory;
        }
        public FeedbackViewModel(INativeHelper nativeHelper, IFeedbackServices feedbackServices)
        {
            _nativeHelper = nativeHelper;
            _feedbackServices = feedbackServices;
            initButtonCommands();
        }

        private void initButtonCommands()
        {
            // Created without a canExecute delegate, so ChangeCanExecute on it never disables it,
            // even while a send is running.
            SoundoffButtonCommand = new Command(() => { onSoundoffButtonCommand(); });
            SendFeedbackCommand = new Command(async () =>
            {
                // Set before the first await so a second tap cannot start a parallel send while
                // the alerts or request are pending.
                _isBusy = true;
                RefreshCanExecutes();

                #region Input Validation
                // Rejects null, whitespace-only and texts shorter than three characters: "ok"
                // (length 2) fails, while "  a " (length 4, not all whitespace) passes.
                if (string.IsNullOrWhiteSpace(FeedbackText) || FeedbackText?.Length < 3)
                {
                    await Application.Current.MainPage.DisplayAlert("Invalid Feedback", "Please enter a valid description before submitting your feedback", "OK");
                    // Each early return must clear the busy flag and refresh the buttons,
                    // otherwise the form stays locked after an alert.
                    _isBusy = false;
                    RefreshCanExecutes();
                    return;
                }

                if (FeedbackType == FeedbackType.NotSpecified)
                {
                    await Application.Current.MainPage.DisplayAlert("Feedback type is not selected", "Please select the type of feedback before submitting.", "OK");
                    _isBusy = false;
                    RefreshCanExecutes();
                    return;
                }
                #endregion

                #region Send Feedback
                IsRunning = true;
                // The extra text is appended to the bound FeedbackText itself, so the editor also
                // shows the joined text, e.g. "Map froze" becomes "Map froze", a newline, then the
                // extra text.
                if (!string.IsNullOrEmpty(_additionalText))
                {
                    FeedbackText = string.Concat(FeedbackText, Environment.NewLine, _additionalText);
                }
                var model = new FeedbackRequest
                {
                    FeedbackType = FeedbackType,
                    FeedbackContent = FeedbackText,
                    ClientInfo = new ClientInformation
                    {
                        AppVersion = _nativeHelper.GetBuildNumber(),
                        Platform = DeviceInfo.Platform == DevicePlatform.Android ? PlatformType.Android : PlatformType.Ios,
                        PlatformVersion = DeviceInfo.VersionString,
                        Category = _category,
                        SubCategory = _subCategory
                    }
                };
                // The token cancels the request once ConstantNetworkSettings.RequestTimeout
                // elapses; disposing the source at the end of the block releases its timer.
                using (var cts = new CancellationTokenSource(ConstantNetworkSettings.RequestTimeout))
                {
                    var result = await _feedbackServices.SendFeedbackAsync(model, cts.Token);
                    // Cleared before either alert so the activity indicator is hidden while the
                    // user reads the outcome.
                    IsRunning = false;
                    if (result.Result)
                    {
                        await Application.Current.MainPage.DisplayAlert("Thank you!", "We value every piece of feedback we receive and will use it to improve your experience", "OK");
                        // On success the feedback page is popped off the navigation stack; on
                        // failure the page stays so the user can retry.
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Error", "Failed to submit your feedback at this time. Please try again later", "OK");
                    }
                }
                #endregion
                _isBusy = false;
                RefreshCanExecutes();
            }, () => { return !_isBusy; });

            ProblembButtonCommand = new Command(() =>
            {
                // Picking a type also enables and whitens the editor and sets its headline and
                // placeholder, so the editor is usable only after a type is chosen.
                FeedbackType = FeedbackType.Problem;
                EditorHeadline = "Issue Description";
                EditorPlaceholder = "How can we help...";
                EditorIsEnabled = true;
                EditorColor = Color.White;
            }, () => { return !_isBusy; });

            SuggestionButtonCommand = new Command(() =>
            {
                FeedbackType = FeedbackType.Suggestion;
                EditorHeadline = "Suggestion Details";
                EditorPlaceholder = "What is your awesome idea...";
                EditorIsEnabled = true;
                EditorColor = Color.White;
            }, () => { return !_isBusy; });
        }
        private async void onSoundoffButtonCommand()
        {
            await Application.Current.MainPage.Navigation.PushAsync(new SoundOffPage());
        }
        private void RefreshCanExecutes()
        {
            SendFeedbackCommand.ChangeCanExecute();
            ProblembButtonCommand.ChangeCanExecute();
            SuggestionButtonCommand.ChangeCanExecute();
            SoundoffButtonCommand.ChangeCanExecute();
            // Also raises a change notice for EditorIsEnabled so bound views re-read it along with
            // the command states.
            OnPropertyChanged("EditorIsEnabled");
        }
        public bool EditorIsEnabled
        {
            get { return _editorIsEnabled; }
            set
            {
                _editorIsEnabled = value;
                OnPropertyChanged("EditorIsEnabled");
            }
        }
        public Color EditorColor
        {
            get { return _editorColor; }
            set
            {
                _editorColor = value;
                OnPropertyChanged("EditorColor");
            }
        }
        public FeedbackType FeedbackType
        {
            get { return _feedbackType; }
            set
            {
                // The color getters and AskToSelectType below have no backing fields and derive
                // from this value, so this setter has to raise their change notices by name.
                _feedbackType = value;
                OnPropertyChanged("FeedbackType");
                OnPropertyChanged("SuggestionButtonBGC");
                OnPropertyChanged("SuggestionButtonFGC");
                OnPropertyChanged("ProblemButtonBGC");
                OnPropertyChanged("ProblemButtonFGC");
                OnPropertyChanged("AskToSelectType");
            }
        }
        public string EditorHeadline
        {
            get { return _editorHeadline; }
            set
            {
                _editorHeadline = value;
                OnPropertyChanged("EditorHeadline");
            }
        }
        public string EditorPlaceholder
        {
            get { return _editorPlaceholder; }
            set
            {
                _editorPlaceholder = value;
                OnPropertyChanged("EditorPlaceholder");
            }
        }
        public bool IsRunning
        {
            get
            {
                return _isRunning;
            }
            set
            {
                _isRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }
        public bool AskToSelectType
        {
            // True until a type button is pressed, because no code here sets NotSpecified again
            // after that.
            get { return FeedbackType == FeedbackType.NotSpecified; }
        }
        public Color SuggestionButtonBGC
        {
            // The chosen type's button gets a fixed hex highlight with white text, and the other
            // button gets light grey with black text.
            get { return FeedbackType == FeedbackType.Suggestion ? Color.FromHex("2699fb") : Color.LightGray; }
        }
        public Color SuggestionButtonFGC
        {
            get { return FeedbackType == FeedbackType.Suggestion ? Color.White : Color.Black; }
        }
        public Color ProblemButtonBGC
        {
            get { return FeedbackType == FeedbackType.Problem ? Color.FromHex("2699fb") : Color.LightGray; }
        }
        public Color ProblemButtonFGC
        {
            get { return FeedbackType == FeedbackType.Problem ? Color.White : Color.Black; }
        }
        public string FeedbackText
        {
            get { return _feedbackText; }
            set
            {
                _feedbackText = value;
                OnPropertyChanged("FeedbackText");
            }
        }
    }
}
