/*
 * Code-behind for a general settings page whose fields bind to a GeneralSettingsViewModel. The
 * constructor builds, in code, a popup for the survey "remind me later" interval: a label and
 * stepper inside a framed panel, on a full-page translucent background that ActivityPopup shows
 * and dismisses. OnAppearing and OnDisappearing attach and detach the size handler and a
 * "TabbedPageSwitch" message handler, so they stay active only while the page is visible. Saving
 * snapshots the view model's original values first and compares them afterwards, so that only
 * changed controls are logged as tracking events. The two pickers write their selections straight
 * to App.SettingsInstance.
 */
using System;
using DALVINOR.MAP.Helpers;
using DALVINOR.MAP.Views;
using DALVINOR.MAP.Data.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DALVINOR.MAP.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GeneralSettingsPage : ContentPage
    {
        /// <summary>
        /// Set as BindingContext before InitializeComponent, so bindings declared in the XAML
        /// resolve against it as soon as their elements are created.
        /// </summary>
        private readonly GeneralSettingsViewModel _viewModel;
        /// <summary>
        /// Full-page overlay passed to ActivityPopup.ShowCustomPopup; tapping it closes the
        /// interval popup.
        /// </summary>
        private readonly ContentView _popupBackground;
        /// <summary>
        /// Holds the interval label and stepper; OnSizeChanged sets its width.
        /// </summary>
        private readonly StackLayout _answerStackLayout;
        /// <summary>
        /// Frame around the popup content; OnSizeChanged sets its height to half the page height.
        /// </summary>
        private readonly Frame _answerStackLayoutFrame;
        /// <summary>
        /// True while the interval popup is open, so OnSizeChanged can re-show it at the new size;
        /// the shared tap command clears it.
        /// </summary>
        private bool _showingAnswerPopup;

        public GeneralSettingsPage()
        {
            _viewModel = new GeneralSettingsViewModel();
            BindingContext = _viewModel;
            InitializeComponent();

            pinpadSizeSelector.ItemsSource = PinPadSize.GetPinPadSizeList();
            // Falls back to PinPadSize.Large when no value has been stored under "PinPadSize".
            pinpadSizeSelector.SelectedItem = App.SettingsInstance.GetValueOrDefault("PinPadSize", PinPadSize.Large);

            dashboardIconSizeSelector.ItemsSource = DashboardIconSize.GetDashboardIconSizeList();
            dashboardIconSizeSelector.SelectedItem = App.SettingsInstance.GetValueOrDefault("DashboardIconSize", DashboardIconSize.Medium);

            var remindMinutesLabel = new Label { HorizontalOptions = LayoutOptions.Center };
            // Bound to the same property the stepper edits, so the label always shows the current
            // minutes.
            remindMinutesLabel.SetBinding(Label.TextProperty, nameof(_viewModel.SurveyRemindLaterMinutesSetting));

            // Allows 5, 10, … 60 minutes, twelve values in all; the StyleId "Stepper_1" matches
            // the id logged for this setting in OnSaveClicked.
            var remindMinutesStepper = new Stepper() { Maximum = 60, Minimum = 5, Increment = 5, HorizontalOptions = LayoutOptions.Center, StyleId = "Stepper_1" };
            // TwoWay, so stepper changes write back to the view model and the bound label updates
            // with them.
            remindMinutesStepper.SetBinding(Stepper.ValueProperty, nameof(_viewModel.SurveyRemindLaterMinutesSetting), BindingMode.TwoWay);

            _answerStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new Label() { Text = "Remind Me Later Minutes Interval Setting" },
                    remindMinutesLabel,
                    remindMinutesStepper
                }
            };

            // The "X" text acts as the popup's close button; it is larger on non-phone devices.
            var minRemindIconLabel = new Label
            {
                Text = "X",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(App.IsPhone ? NamedSize.Medium : NamedSize.Large, typeof(Label))
            };

            var minRemindInternalIconFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = 3,
                BorderColor = Color.Black,
                BackgroundColor = Color.White
            };

            // Stacks a right-aligned close button, a separator and the interval content, with no
            // spacing between them.
            var answerStackLayoutInner = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,

                Children =
                {
                    new ContentView
                    {
                        Content = minRemindIconLabel,
                        HorizontalOptions = LayoutOptions.End,
                        Padding = new Thickness(3)
                    },
                    new BoxView {Style= (Style) Application.Current.Resources["BaseSeperatorStyle"]},
                    _answerStackLayout
                }
            };

            minRemindInternalIconFrame.Content = answerStackLayoutInner;
            _answerStackLayoutFrame = minRemindInternalIconFrame;


            _popupBackground = new ContentView()
            {
                BackgroundColor = ConstantColors.DarkTransparentBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = _answerStackLayoutFrame
            };

            // One recognizer is shared by the background and the "X" label, so both dismiss the
            // popup and reset the flag in the same way.
            TapGestureRecognizer ansPopupGesture = new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    ActivityPopup.DismissPopup();
                    _showingAnswerPopup = false;
                })
            };

            _popupBackground.GestureRecognizers.Add(ansPopupGesture);
            minRemindIconLabel.GestureRecognizers.Add(ansPopupGesture);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Sizes the popup parts from the current Width and Height before any resize event
            // arrives; the method ignores its arguments, so passing nulls is harmless.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;

            // Removing any earlier subscription first keeps repeated appearances from registering
            // the handler twice.
            MessagingCenter.Unsubscribe<GeneralSettingsViewModel, string>(this, "TabbedPageSwitch");
            MessagingCenter.Subscribe<GeneralSettingsViewModel, string>(this, "TabbedPageSwitch", (sender, tabName) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The message is ignored unless this page is hosted directly in an
                    // ApplicationSettingsTabbedPage.
                    ApplicationSettingsTabbedPage applicationSettingsTabbedPage = Parent as ApplicationSettingsTabbedPage;
                    if (applicationSettingsTabbedPage == null)
                    {
                        return;
                    }
                    ActivityPopup.DismissPopup();

                    // Lower-casing makes the match case-insensitive; any other tab name just
                    // closes the popup and changes nothing.
                    switch (tabName.ToLowerInvariant())
                    {
                        case "accountsettings":
                            applicationSettingsTabbedPage.ToAccountSettings();
                            break;
                        case "flightprofilelist":
                            applicationSettingsTabbedPage.ToFlightProfileList();
                            break;
                    }
                });
            });

            // Settings load after the handlers are attached; because the method is async void, the
            // page may appear before loading finishes.
            await _viewModel.GetGeneralSettingsAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Unsubscribe from all subscriptions
            SizeChanged -= OnSizeChanged;
            // Matches the subscription in OnAppearing, so a hidden page does not react to
            // tab-switch messages.
            MessagingCenter.Unsubscribe<GeneralSettingsViewModel, string>(this, "TabbedPageSwitch");

            Device.BeginInvokeOnMainThread(() =>
            {
                // Closes any popup left open, so it does not stay over the next page.
                ActivityPopup.DismissPopup();
            });

        }

        /// <summary>
        /// The panel takes 50% of the page height and 80% of the width on phones, otherwise 50%;
        /// for example, a 400-wide phone page gives a 320-wide stack.
        /// </summary>
        private void OnSizeChanged(object sender, EventArgs eventArgs)
        {
            _answerStackLayoutFrame.HeightRequest = Height * .5;
            _answerStackLayout.WidthRequest = Width * (App.IsPhone ? 0.8 : .5);

            // An open popup is dismissed and shown again with the new page size, so the overlay
            // keeps covering the whole page, e.g. after rotation.
            if (_showingAnswerPopup)
            {
                ActivityPopup.DismissPopup();

                ActivityPopup.ShowCustomPopup(
                    _popupBackground,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.Constant(Width),
                    Constraint.Constant(Height));
            }
        }

        private async void OnEmergencySettingTapped(object sender, EventArgs e)
        {
            // Informational only; no setting is changed.
            await DisplayAlert("INFO", "Emergency Notifications cannot be disabled.", "OK");
        }

        private async void OnResetIconOrderClicked(object sender, EventArgs e)
        {
            var result = await DisplayAlert("WARNING", "Are you sure you want to reset the Dashboard icon order back to the default?", "Yes", "No");
            // Nothing is tracked or reset unless the user confirms with "Yes".
            if (result)
            {
                var btn = (Button) sender;
                // Logs the tap under this page's type name, using the button's StyleId as the
                // control id.
                await TrackingEventHelper.SaveTrackingEventAsync(GetType().Name, btn.StyleId, ElementType.Button);

                await GeneralSettingsViewModel.ResetIconOrderAsync();
                // Broadcasts with an empty string as sender so that subscribers to
                // "DashboardIconSorting" can reload the order.
                MessagingCenter.Send(string.Empty,"DashboardIconSorting");
                await DisplayAlert("SUCCESS", "Icons reset successfully.", "OK");
            }
        }

        private async void OnPrivacyPolicyClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new PrivacyPolicyPage());
        }

        private async void OnSaveClicked(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.ShowIndicatorPopup();
            });

            // Disable the save button and cancel button until saving is complete
            var saveButton = (Button) sender;

            // Disabling both buttons stops a second save or a cancel from starting while the first
            // save runs.
            saveButton.IsEnabled=  false;
            CancelButton.IsEnabled = false;

            // Original values are read before SaveSettingsAsync runs, so the comparisons below use
            // the values as they were before the save.
            var originalLocationNotifSetting = _viewModel.OriginalLocationNotificationsSettingValue;
            var originalBrdcstNotifSetting = _viewModel.OriginalBroadcastNotificationsSettingValue;
            var originalShowBrdcstNotifOutOfAppSetting = _viewModel.OriginalShowBroadcastNotificationOutOfAppSettingValue;
            var originalWebcastNotifSetting = _viewModel.OriginalWebcastNotificationsSettingValue;
            var originalSortIconSetting = _viewModel.OriginalSortIconSettingValue;
            var originalEnableHotelSurveySetting = _viewModel.OriginalEnableHotelSurveySettingValue;
            var originalHotelSurveyRemindSetting = _viewModel.OriginalSurveyRemindLaterMinutesSettingValue;
            var originalFingerprintAuthSetting = _viewModel.OriginalFingerprintAuthSettingValue;

            bool saveResult = await _viewModel.SaveSettingsAsync();

            // Reenable the save button and cancel button once saving is complete
            saveButton.IsEnabled = true;
            CancelButton.IsEnabled = true;

            if (saveResult)
            {
                // Each entry pairs a control id with its new state; for example, turning broadcast
                // notifications from off to on adds {"Switch_1","SwitchOn"}.
                var trkngEvents = new System.Collections.Generic.List<string[]>();

                if (originalBrdcstNotifSetting != _viewModel.BroadcastNotificationsSetting)
                {
                    trkngEvents.Add(new[] { "Switch_1", _viewModel.BroadcastNotificationsSetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalShowBrdcstNotifOutOfAppSetting != _viewModel.ShowBroadcastNotificationOutOfAppSetting)
                {
                    trkngEvents.Add(new[] { "Switch_2", _viewModel.ShowBroadcastNotificationOutOfAppSetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalWebcastNotifSetting != _viewModel.WebcastNotificationsSetting)
                {
                    trkngEvents.Add(new[] { "Switch_3", _viewModel.WebcastNotificationsSetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalSortIconSetting != _viewModel.SortIconSetting)
                {
                    trkngEvents.Add(new[] { "Switch_4", _viewModel.SortIconSetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalEnableHotelSurveySetting != _viewModel.EnableHotelSurveySetting)
                {
                    trkngEvents.Add(new[] { "Switch_5", _viewModel.EnableHotelSurveySetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalLocationNotifSetting != _viewModel.LocationNotificationsSetting)
                {
                    trkngEvents.Add(new[] { "Switch_6", _viewModel.LocationNotificationsSetting ? "SwitchOn" : "SwitchOff" });
                }

                if (originalHotelSurveyRemindSetting != _viewModel.SurveyRemindLaterMinutesSetting)
                {
                    // The stepper entry records the element type rather than the new minutes
                    // value.
                    trkngEvents.Add(new[] { "Stepper_1", ElementType.Stepper.ToString() });
                }

                if (originalFingerprintAuthSetting != _viewModel.FingerprintAuthSetting)
                {
                    trkngEvents.Add(new[] { "Switch_7", _viewModel.FingerprintAuthSetting ? "SwitchOn" : "SwitchOff" });
                }

                // The tracking helper is called only when at least one setting changed.
                if (trkngEvents.Count > 0)
                {
                    await TrackingEventHelper.SaveTrackingEventsAsync(GetType().Name, trkngEvents);
                }

                await DisplayAlert("SUCCESS",
                    "General Settings saved.",
                    "OK");
            }

            // On success the indicator is dismissed only after the user closes the success alert;
            // on failure it is dismissed at once.
            Device.BeginInvokeOnMainThread(() =>
            {
                ActivityPopup.DismissPopup();
            });
        }

        private void OnRemindIntervalTapped(object sender, EventArgs e)
        {
            // The flag is set before showing the popup, so a resize while it is open re-shows it
            // at the new size.
            _showingAnswerPopup = true;

            ActivityPopup.ShowCustomPopup(
                    _popupBackground,
                    Constraint.Constant(0),
                    Constraint.Constant(0),
                    Constraint.Constant(Width),
                    Constraint.Constant(Height));
        }

        private async void OnCancel(object sender, EventArgs e)
        {
            // Leaves the page without saving; edits not yet saved through OnSaveClicked are not
            // persisted by this handler.
            await Navigation.PopAsync();
        }

        private void pinpadSizeSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;

            if (picker != null)
            {
                // Stores the selected item's string form under the same key the constructor reads
                // at startup.
                App.SettingsInstance.AddOrUpdateValue("PinPadSize", picker.SelectedItem.ToString());
            }
        }

        private void DashboardIconSizeSelector_OnSelectedIndexChanged(object sender, EventArgs e)
        {
            Picker picker = sender as Picker;

            if (picker != null)
            {
                // Persists under "DashboardIconSize", the same key the constructor uses to restore
                // the selection, defaulting to Medium.
                App.SettingsInstance.AddOrUpdateValue("DashboardIconSize", picker.SelectedItem.ToString());
            }
        }
    }
}
