/*
 * Prepares the business meal expense page each time it appears. It builds the XAML tree and
 * re-registers the MessagingCenter handlers for the general, calendar and attached-document
 * modals. It refreshes the attachment and attendee labels, prefills the attendee entry when none
 * are listed, and may show validation errors. It then builds the help text from the latest dynamic
 * property set and the platform-specific instructions for attaching a document. App.SkipPinCheck
 * suppresses the validation alert for a single appearance and is cleared at the end.
 */
using System;
using System.Linq;
using DALVINOR.MAP.Data.Models.ExpenseModels;
using DALVINOR.MAP.Framework;
using DALVINOR.MAP.Views.ExpenseViews;
using Xamarin.Forms;

namespace DALVINOR.MAP.Pages.ExpensePages
{
    public partial class BusinessMealExpensePage : BaseCreateEditExpensePage
    {
        /// <summary>
        /// Being async void, the code after the first await runs after the framework has already
        /// returned from OnAppearing.
        /// </summary>
        protected override async void OnAppearing()
        {
            // This runs on every appearance, not only once, so the XAML-defined controls are
            // rebuilt each time the page shows.
            InitializeComponent();
            // Applying the size logic directly with null sender and args sizes the layout before
            // any SizeChanged event fires, so the handler must accept nulls.
            OnSizeChanged(null, null);
            SizeChanged += OnSizeChanged;

            // Unsubscribing before subscribing leaves a single handler per message for this page,
            // however many times it appears.
            MessagingCenter.Unsubscribe<ExpenseGeneralModalView>(this, "ExpenseGeneralModalCancel");
            MessagingCenter.Subscribe<ExpenseGeneralModalView>(
                this,
                "ExpenseGeneralModalCancel",
                sender => ActivityPopup.DismissPopup()
            );

            // The calendar's cancel just closes the popup; a picked date is stored by
            // CalendarModalView_SelectedDateChanged.
            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalCancel");
            MessagingCenter.Subscribe<CalendarModalView>(
                this,
                "ExpenseCalendarModalCancel",
                sender => ActivityPopup.DismissPopup()
            );

            // A picked date is routed to CalendarModalView_SelectedDateChanged, which stores it.
            MessagingCenter.Unsubscribe<CalendarModalView>(this, "ExpenseCalendarModalDateSelected");
            MessagingCenter.Subscribe<CalendarModalView>(
                this,
                "ExpenseCalendarModalDateSelected",
                CalendarModalView_SelectedDateChanged
            );

            // The two-type form only matches messages sent with the same sender and
            // DocumentTypes.Types argument types, so both generic arguments must agree with the
            // sender's Send call.
            MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(this, "ExpenseModalCancel");
            MessagingCenter.Subscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(
                this,
                "ExpenseModalCancel",
                ExpenseGeneralModalView_AttachedDocListClicked
            );

            MessagingCenter.Unsubscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(
                this,
                "ExpenseModalItemSelected"
            );
            // Selecting an item in the attached-document list passes its DocumentTypes.Types value
            // to ExpenseGeneralModalView_DocButtonClicked.
            MessagingCenter.Subscribe<ExpenseAttachedDocListModalView, DocumentTypes.Types>(
                this,
                "ExpenseModalItemSelected",
                ExpenseGeneralModalView_DocButtonClicked
            );

            // Counts are wrapped in parentheses for display, so three receipts give "(3)"; they
            // are recomputed on each appearance and reflect attachments added elsewhere.
            _viewModel.ReceiptCount = "(" + _viewModel.Receipts.Count + ")";
            _viewModel.PreapprovalImageCount = "(" + _viewModel.PreapprovalImages.Count + ")";
            _viewModel.AttachedDocCount = "(" + _viewModel.Docs.Count + ")";

            // The admin check completes before the attendee and validation steps below run.
            await _viewModel.CheckIsAdminAsync();

            // With no attendees, the entry is prefilled with the full name of the first stored
            // expense profile, if one exists, and the label omits a count.
            if (_viewModel.Attendees.Count < 1)
            {
                ExpenseProfile profile = (await App.ExpenseProfileRepo.AllAsync()).FirstOrDefault();
                if (profile != null)
                    _viewModel.AttendeeEntry = ExpenseProfile.GetFullName(profile);

                _viewModel.AttendeeLabel = "Attendees";
            }
            else
            {
                // For example, two attendees give "Attendees (2)".
                _viewModel.AttendeeLabel = $"Attendees ({_viewModel.Attendees.Count})";
            }

            // The alert needs all three conditions: the skip flag unset, validation errors
            // present, and the expense not saveable.
            if (!App.SkipPinCheck && _viewModel.HasValidationErrors && !_viewModel.CanSaveBusinessMealExpense())
                await DisplayAlert("ALERT", _viewModel.ValidationErrors, "OK");

            // This property set supplies the effective dates and the amount caps shown in the help
            // text below.
            DynamicProperty propertySet = App.GetLatestDynamicPropertySet();

            HelpStackLayout = new StackLayout
            {
                Children =
            {
                new Label
                {
                    // A StartDate on DateTime.MinValue's date means no effective range is known,
                    // so the offline wording is used. Otherwise both dates are shown as the full
                    // month name, day and year. In the later labels, :C formats currency for the
                    // current culture, and 0% multiplies by 100, so a TipMaxPercent of 0.15 shows
                    // as "15%".
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text =
                        "- " +
                        (
                            propertySet.StartDate.Date != DateTime.MinValue.Date
                            ? "Effective from " + propertySet.StartDate.ToString("MMMM d, yyyy") + " to " + propertySet.EndDate.ToString("MMMM d, yyyy")
                            : "Effective until the next time your device is online again."
                        )
                },
                new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text = "1. Receipts must accompany your expense including all items purchased and all attendees."
                },
                new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text = $"2. The current business meal expense amount cap is {propertySet.DinnerMaxAmount:C} per person plus {propertySet.TipMaxPercent:0%} gratuity per day."
                },
                new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text = $"3. Business meal expense amounts in excess of {propertySet.DinnerMaxAmount:C} per person plus {propertySet.TipMaxPercent:0%} gratuity per day require written prior approval by the Secretary Treasurer."
                },
                new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text = "4. Business meals must include a minimum of two participants."
                },
                new Label
                {
                    Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                    Text = $"5. Any individual participating in a business/group meal(s) on the same day as receiving DEA shall have that days DEA reduced by {propertySet.OverlapBMSubtractionAmount:C} unless the meal is provided by DALVINOR at meetings and/or functions."
                }
            }
            };

            // The Android text refers to 'Send file…', while other platforms use 'Open In' and
            // 'Copy to DALVINOR Expense'.
            if (App.IsAndroid)
                AttachedDocStackLayout = new StackLayout
                {
                    Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "Minimize the app – and go to the place on your device you have the pdf saved " +
                               "(email, folder, etc.).\n" +
                               "Open the PDF and select ‘Send file…’.\n" +
                               "You will see a popup that contains the places where you can send it.\n" +
                               "Select ‘DALVINOR Expense’, attach it to the claim you see in the list."
                    }
                }
                };
            else
                AttachedDocStackLayout = new StackLayout
                {
                    Children =
                {
                    new Label
                    {
                        Style = (Style)Application.Current.Resources["ExpenseHorizontalStartLabelStyle"],
                        Text = "Minimize the app and go to the place on your device you have the pdf saved " +
                               "(email, folder, etc).\n" +
                               "Open the PDF then select ‘Open In’.\n" +
                               " You will see a popup that contains the places where you can attach the displayed " +
                               "PDF.\n" +
                               "Slide the list until you see ‘Copy to DALVINOR Expense’, tap the icon, attach it to the " +
                               "claim you see in the list."
                    }
                }
                };

            // The flag is cleared last, so the validation alert is skipped for this appearance
            // only.
            App.SkipPinCheck = false;
        }
    }
}
